using Avalonia.Controls;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The placeholder rectangle shown during a deferred float.</summary>
public class FloatPreview : Control
{
	/// <inheritdoc />
	public override void Render(DrawingContext context) => context.FillRectangle(new SolidColorBrush(Colors.Gray, 0.4), new global::Avalonia.Rect(this.Bounds.Size));
}
