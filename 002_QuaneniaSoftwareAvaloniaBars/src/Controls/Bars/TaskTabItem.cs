namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Represents a cell displayed in a <see cref="TaskTabControl"/>.
/// </summary>
public class TaskTabItem : TabItem
{
	/// <summary>Identifies the <see cref="Key"/> dependency property.</summary>
	public static readonly StyledProperty<String?> KeyProperty =
		BarControlService.KeyProperty.AddOwner<TaskTabItem>();

	/// <summary>Identifies the <see cref="KeyTipText"/> dependency property.</summary>
	public static readonly StyledProperty<String?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<TaskTabItem>();

	/// <summary>Identifies the <see cref="Label"/> dependency property.</summary>
	public static readonly StyledProperty<String?> LabelProperty =
		BarControlService.LabelProperty.AddOwner<TaskTabItem>(new(
			coerce: CoerceLabelPropertyValue));

	/// <summary>Identifies the <see cref="LargeIcon"/> dependency property.</summary>
	public static readonly StyledProperty<Object?> LargeIconProperty =
		BarControlService.LargeIconProperty.AddOwner<TaskTabItem>();

	static TaskTabItem()
	{
		// Handled on Direct as well as Bubble. Both callbacks act only when e.Source is this item,
		// so key tips bubbling up from descendants are ignored.
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<TaskTabItem>(OnKeyTipInvokedCallback, RoutingStrategies.Direct | RoutingStrategies.Bubble);
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<TaskTabItem>(OnKeyTipOpeningCallback, RoutingStrategies.Direct | RoutingStrategies.Bubble);
	}

	/// <summary>Initializes a new instance of the <see cref="TaskTabItem"/> class.</summary>
	public TaskTabItem()
		=> this.CoerceValue(KeyProperty);

	/// <summary>
	/// A null or empty Label falls back to the Header text, then to the shared BarControlService
	/// coercion; with Label null and Header "Home", Label reads "Home". If every fallback is empty,
	/// the original value is kept.
	/// </summary>
	private static String? CoerceLabelPropertyValue(AvaloniaObject obj, String? baseValue)
	{
		if (String.IsNullOrEmpty(baseValue))
		{
			// ?? only replaces null. A Header whose text is empty does not reach
			// BarControlService, and baseValue is returned instead.
			var coercedValue = (obj as TaskTabItem)?.Header?.ToString() ?? BarControlService.CoerceLabelPropertyValue(obj, baseValue);
			if (!String.IsNullOrEmpty(coercedValue))
			{
				return coercedValue;
			}
		}

		return baseValue;
	}

	private static void OnKeyTipInvokedCallback(Object? sender, RoutedEventArgs e)
	{
		if (sender is TaskTabItem taskTabItem)
		{
			// The cast assumes the KeyTipInvoked event always carries KeyTipInvokedEventArgs.
			taskTabItem.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
		}
	}

	private static void OnKeyTipOpeningCallback(Object? sender, RoutedEventArgs e)
	{
		if (sender is TaskTabItem taskTabItem)
		{
			taskTabItem.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
		}
	}

	/// <summary>
	/// Gets or sets the key associated with the item.
	/// </summary>
	public String? Key
	{
		get => this.GetValue(KeyProperty);
		set => this.SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text associated with the item.
	/// </summary>
	public String? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label associated with the item.
	/// </summary>
	public String? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the large icon associated with this cell.
	/// </summary>
	public Object? LargeIcon
	{
		get => this.GetValue(LargeIconProperty);
		set => this.SetValue(LargeIconProperty, value);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new TaskTabItemAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);

		// Enter and Space select the cell only when the base handler left the key unhandled.
		if (!e.Handled)
		{
			var key = e.Key;

			// Select the cell when Enter or Space is pressed
			if ((key == global::Avalonia.Input.Key.Enter) || (key == global::Avalonia.Input.Key.Space))
			{
				this.IsSelected = true;
			}
		}
	}

	/// <summary>
	/// Raises the <see cref="KeyTipService.KeyTipInvoked"/> routed event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		if (e.Source == this)
		{
			// The item is selected first so the shared presenter shows this cell's content before
			// key tips move into it.
			this.IsSelected = true;
			var parentControl = ItemsControl.ItemsControlFromItemContainer(this) as TaskTabControl;
			e.Handled = true;
			// Key tip navigation continues inside the shared content area. The scope is null when
			// the parent is not a TaskTabControl or its template lacks the host part.
			e.TargetScope = parentControl?.SelectedContentPresenter;
		}
	}

	/// <summary>
	/// Raises the <see cref="KeyTipService.KeyTipOpening"/> routed event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e)
	{
		if (e.Source != this)
		{
			return;
		}

		// The tip's top-left is placed 40 units right of and 2 units above the cell's top-left
		// corner.
		e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
		e.HorizontalOffset = 40d;
		e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetTop;
		e.VerticalOffset = -2d;
	}
}
