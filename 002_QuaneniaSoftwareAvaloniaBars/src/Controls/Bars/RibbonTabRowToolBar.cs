namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Automation.Peers;

using QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Represents a <see cref="ToolBar"/> control that is placed in-line with ribbon tabs within a ribbon tab header row.
/// </summary>
public class RibbonTabRowToolBar : ItemsControl {

	/// <summary>
	/// Clears the container for item override.
	/// </summary>
	/// <param name="container">The container element.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		// This removes the bindings added in PrepareContainerForItemOverride, so a recycled
		// container is not left bound to this toolbar.
		BarsHelper.ClearCommonParentElementPropertyBindings(container);
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Creates or identifies the element that is used to display the given item.
	/// </summary>
	/// <param name="item">If NeedsContainerOverride(Object) returns false, this is set to null and must not be used.</param>
	/// <param name="index">
	/// The index of the item if the ItemCount is non-negative and retrieval of the index is not disabled via
	/// DisableContainerIndexRetrieval(Int32). Otherwise, -1.
	/// </param>
	/// <param name="recycleKey">If NeedsContainerOverride(Object) returns true, this is set to the recycle key to use for the item.</param>
	/// <returns>The element that is used to display the given item.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		// If a selector is set but produces no container, or no selector is set, the base
		// ItemsControl container is used.
		var itemContainerTemplateSelector = BarControlService.GetItemContainerTemplateSelector(this);
		return
			(itemContainerTemplateSelector is not null ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null)
			?? base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	/// <summary>
	/// Determines whether the specified item is (or is eligible to be) its own container.
	/// </summary>
	/// <param name="item">The item to check.</param>
	/// <param name="index">The index to check.</param>
	/// <param name="recycleKey">An output recycle key for the container.</param>
	/// <returns>true if the item is (or is eligible to be) its own container.</returns>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Visual items are hosted directly and are never recycled. Every other item gets a
		// generated container that uses the default recycle key.
		if (item is Visual) {
			recycleKey = null;
			return false;
		}

		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> instances for Avalonia's automation peer infrastructure.
	/// </summary>
	/// <returns>A class-specific <see cref="AutomationPeer"/> subclass that will be used with Avalonia's automation peer infrastructure.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.RibbonTabRowToolBarAutomationPeer(this);

	/// <summary>
	/// Prepares the container for item override.
	/// </summary>
	/// <param name="container">The container element.</param>
	/// <param name="item">The item.</param>
	/// <param name="index">The index of the item.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// The bindings from the parent element are set up before base preparation and are cleared
		// in ClearContainerForItemOverride.
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this);
		base.PrepareContainerForItemOverride(container, item, index);
	}

}
