using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// A content control shown over a whole <see cref="TopLevel"/> (see <see cref="WindowOverlayManager"/>): it blocks pointer
/// input to the elements under it and keeps the keyboard focus within itself while shown.
/// </summary>
public class OverlayHost : ContentControl
{
	private IInputElement? previousFocusedElement;

	/// <summary>
	/// Initializes static members of the <see cref="OverlayHost"/> class.
	/// </summary>
	static OverlayHost()
	{
		FocusableProperty.OverrideDefaultValue<OverlayHost>(true);
		KeyboardNavigation.IsTabStopProperty.OverrideDefaultValue<OverlayHost>(false);
		KeyboardNavigation.TabNavigationProperty.OverrideDefaultValue<OverlayHost>(KeyboardNavigationMode.Cycle);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="OverlayHost"/> class.
	/// </summary>
	public OverlayHost()
	{
		this.AddHandler(PointerPressedEvent, this.OnPreviewPointerPressed, RoutingStrategies.Tunnel);
	}

	/// <summary>
	/// Occurs when a pointer is pressed within the overlay, before its descendants receive the event (tunnel).
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event arguments.</param>
	protected virtual void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
	{
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		this.previousFocusedElement = TopLevel.GetTopLevel(this)?.FocusManager?.GetFocusedElement();

		// Move the focus inside once the content is laid out, unless a descendant already took it
		Dispatcher.UIThread.Post(() =>
		{
			if ((this.GetVisualRoot() is not null) && !this.IsKeyboardFocusWithin)
				(this.GetFirstFocusableVisualDescendant() ?? this).Focus();
		}, DispatcherPriority.Loaded);
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);

		var element = this.previousFocusedElement;
		this.previousFocusedElement = null;
		element?.Focus();
	}

	/// <inheritdoc/>
	public override void Render(DrawingContext context)
	{
		// A transparent fill makes the whole overlay hit-testable, so the elements under it get no pointer input
		context.FillRectangle(Brushes.Transparent, new Rect(this.Bounds.Size));

		base.Render(context);
	}
}
