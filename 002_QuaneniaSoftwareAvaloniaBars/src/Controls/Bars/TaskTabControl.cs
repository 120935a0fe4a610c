/*
 * Hosts a tab control whose cells all share one content area, shown by the template presenter
 * named PART_SelectedContentHost. After the template is applied, that presenter is looked up,
 * stored and marked as a key tip boundary. Items get a TaskTabItem container unless an attached
 * template selector supplies one. Common parent properties are bound to each container before base
 * preparation and unbound before base clearing.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Presenters;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Styling;
using QuaneniaSoftware.Properties.Bars;

/// <summary>Represents a bar with tab-style cells where all cells share the same content area.</summary>
[TemplatePart(Name = @"PART_SelectedContentHost", Type = typeof(ContentPresenter))]
public class TaskTabControl : TabControl
{
	private ContentPresenter? selectedContentPresenter;

	/// <summary>Initializes a new instance of the <see cref="TaskTabControl"/> class.</summary>
	public TaskTabControl()
	{
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	internal ContentPresenter? SelectedContentPresenter
	{
		get => this.selectedContentPresenter;
		set
		{
			// Skipping an unchanged presenter avoids marking it again when the template is
			// reapplied.
			if (this.selectedContentPresenter == value)
			{
				return;
			}

			this.selectedContentPresenter = value;

			if (this.selectedContentPresenter != null)
			{
				// TaskTabItem key tips point their target scope at this presenter, so key tips for
				// the selected content stay inside it.
				KeyTipService.SetIsKeyTipBoundary(this.selectedContentPresenter, true);
			}
		}
	}

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control element)
	{
		BarsHelper.ClearCommonParentElementPropertyBindings(element);
		base.ClearContainerForItemOverride(element);
	}

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(Object? item, Int32 index, Object? recycleKey) => 
		BarControlService.GetItemContainerTemplateSelector(this)?.CreateItemsControlContainer(this, item) ?? 
		new TaskTabItem();

	/// <inheritdoc/>
	protected override Boolean NeedsContainerOverride(Object? item, Int32 index, out Object? recycleKey)
	{
		// Items the base treats as their own containers, and separators, get no container and no
		// recycle key. All other items use the default recycle key.
		if ((!base.NeedsContainerOverride(item, index, out _)) ||
			(item is Separator))
		{
			recycleKey = default;
			return false;
		}
		else
		{
			recycleKey = ItemsControl.DefaultRecycleKey;
			return true;
		}
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// A template without the part yields null, which clears the stored presenter.
		this.SelectedContentPresenter = e.NameScope.Find<ContentPresenter>(@"PART_SelectedContentHost");
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new TaskTabControlAutomationPeer(this);

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control element, Object? item, Int32 index)
	{
		BarsHelper.BindToCommonPropertiesFromParentElement(element, this);
		base.PrepareContainerForItemOverride(element, item, index);
	}

	/// <inheritdoc/>
	protected override Boolean RegisterContentPresenter(ContentPresenter presenter)
	{
		// The shared host is reported as registered here rather than passed to the base
		// registration.
		if (presenter.Name == @"PART_SelectedContentHost")
		{
			return true;
		}

		return base.RegisterContentPresenter(presenter);
	}
}
