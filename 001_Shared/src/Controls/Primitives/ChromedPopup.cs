using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a popup that shows its content inside a <see cref="ShadowChrome"/>.
/// </summary>
public class ChromedPopup : Popup
{
	/// <summary>Identifies the <see cref="ChromeChild"/> property.</summary>
	public static readonly StyledProperty<Control?> ChromeChildProperty =
		AvaloniaProperty.Register<ChromedPopup, Control?>(nameof(ChromeChild));

	/// <summary>Gets or sets the content shown inside the chrome.</summary>
	public Control? ChromeChild
	{
		get => this.GetValue(ChromeChildProperty);
		set => this.SetValue(ChromeChildProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);
		if (change.Property == ChromeChildProperty)
			this.Child = new ShadowChrome { Child = this.ChromeChild };
	}
}
