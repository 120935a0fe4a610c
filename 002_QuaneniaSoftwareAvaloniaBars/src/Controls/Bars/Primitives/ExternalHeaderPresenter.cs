using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the presenter of a control's label (e.g. "Font:") shown next to the control, outside it, in a ribbon control group.
/// </summary>
public class ExternalHeaderPresenter : ContentControl
{
	/// <summary>Identifies the <see cref="SourceElement"/> property.</summary>
	public static readonly StyledProperty<Control?> SourceElementProperty =
		AvaloniaProperty.Register<ExternalHeaderPresenter, Control?>(nameof(SourceElement));

	/// <summary>Gets or sets the control whose label the presenter shows (the context menu targets it).</summary>
	public Control? SourceElement
	{
		get => this.GetValue(SourceElementProperty);
		set => this.SetValue(SourceElementProperty, value);
	}
}
