using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// An overlay host with a window control in the center.
/// </summary>
[TemplatePart("PART_WindowControl", typeof(WindowControl))]
public class WindowControlOverlayHost : OverlayHost
{
	/// <summary>
	/// Set once centering has been applied, so later arranges keep a position the user moved to.
	/// </summary>
	private bool requestedLocationReset;
	private WindowControl? windowControl;

	/// <summary>
	/// Identifies the <see cref="WindowControlTheme" /> styled property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> WindowControlThemeProperty
		= AvaloniaProperty.Register<WindowControlOverlayHost, ControlTheme?>(nameof(WindowControlTheme), defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Occurs when the state of the window control changes.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void OnWindowControlStateChanged(object? sender, RoutedEventArgs e)
	{
		var control = this.WindowControl;
		if (control is null)
			return;

		switch (control.WindowState)
		{
			// A minimized control is placed at the top-left corner.
			case WindowState.Minimized:
				control.Left = 0;
				control.Top = 0;
				break;
			case WindowState.Maximized:
				var parent = control.GetVisualParent();
				// Without a visual parent there is no size to fill, so a maximized control stays
				// unchanged.
				if (parent is null)
					return;

				control.Left = 0;
				control.Top = 0;
				control.Width = parent.Bounds.Width;
				control.Height = parent.Bounds.Height;
				break;
		}
	}

	/// <summary>
	/// Arranges the content of the element.
	/// </summary>
	/// <param name="finalSize">The size that this element should use.</param>
	/// <returns>The size that was used.</returns>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var result = base.ArrangeOverride(finalSize);

		// Centers within the nearest Canvas on the first arrange that finds one. For example, a
		// canvas 800 wide and a control 300 wide give Left 250. A control larger than the canvas
		// gets a negative offset.
		if (!requestedLocationReset)
		{
			var control = this.WindowControl;
			if (control is not null)
			{
				var canvas = control.FindAncestorOfType<Canvas>();
				if (canvas is not null)
				{
					requestedLocationReset = true;
					control.Left = (canvas.Bounds.Width - control.Bounds.Width) / 2;
					control.Top = (canvas.Bounds.Height - control.Bounds.Height) / 2;
				}
			}
		}

		return result;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Get requires the template to contain PART_WindowControl.
		this.WindowControl = e.NameScope.Get<WindowControl>("PART_WindowControl");
	}

	/// <summary>
	/// Occurs when the <see cref="WindowControl" /> property value is changed.
	/// </summary>
	/// <param name="oldValue">The old value.</param>
	/// <param name="newValue">The new value.</param>
	protected virtual void OnWindowControlChanged(WindowControl? oldValue, WindowControl? newValue)
	{
		if (oldValue is not null)
			oldValue.StateChanged -= this.OnWindowControlStateChanged;

		if (newValue is not null)
			newValue.StateChanged += this.OnWindowControlStateChanged;
	}

	/// <summary>
	/// Gets the window control.
	/// </summary>
	protected WindowControl? WindowControl
	{
		get => windowControl;
		private set
		{
			var oldValue = windowControl;
			windowControl = value;
			// The field is updated before notifying, so handlers reading WindowControl already see
			// the new value.
			this.OnWindowControlChanged(oldValue, windowControl);
		}
	}

	/// <summary>
	/// Gets or sets the theme applied to the window control.
	/// </summary>
	public ControlTheme? WindowControlTheme
	{
		get => GetValue(WindowControlThemeProperty);
		set => SetValue(WindowControlThemeProperty, value);
	}
}
