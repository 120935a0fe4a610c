using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A title bar drawn inside the client area of a <see cref="Window"/>: its commands act on the host window,
/// and dragging it moves the host window.
/// </summary>
public class WindowTitleBar : ChromedTitleBar
{
	private Window? window;

	/// <summary>
	/// Identifies the <see cref="CanConfigureWindowClientArea"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> CanConfigureWindowClientAreaProperty =
		AvaloniaProperty.Register<WindowTitleBar, bool>(nameof(CanConfigureWindowClientArea), defaultValue: true);

	/// <summary>
	/// Gets or sets a value indicating whether the title bar extends the client area of the host window over the
	/// platform title bar and hides the platform chrome.
	/// </summary>
	/// <value><see langword="true"/> if the title bar configures the host window's client area; otherwise, <see langword="false"/>.</value>
	public bool CanConfigureWindowClientArea
	{
		get => this.GetValue(CanConfigureWindowClientAreaProperty);
		set => this.SetValue(CanConfigureWindowClientAreaProperty, value);
	}

	/// <summary>
	/// Extends the client area of the host window over its decorations, without platform chrome, when allowed.
	/// </summary>
	private void ConfigureWindowClientArea()
	{
		if ((this.window is null) || !this.CanConfigureWindowClientArea)
			return;

		this.window.ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
		this.window.ExtendClientAreaToDecorationsHint = true;
	}

	/// <inheritdoc/>
	internal override AvaloniaObject? FindHost() => TopLevel.GetTopLevel(this) as Window;

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		this.window = TopLevel.GetTopLevel(this) as Window;
		this.ConfigureWindowClientArea();
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);

		this.window = null;
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e)
	{
		base.OnPointerPressed(e);

		if (e.Handled || (this.window is null) || (e.ClickCount != 1) || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		e.Handled = true;
		this.window.BeginMoveDrag(e);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		if (change.Property == CanConfigureWindowClientAreaProperty)
			this.ConfigureWindowClientArea();
	}
}
