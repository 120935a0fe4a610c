using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The translucent shape of the drop area.</summary>
public class DockPreview : Control
{
	/// <summary>Identifies the <see cref="Geometry"/> property.</summary>
	public static readonly StyledProperty<Geometry> GeometryProperty = AvaloniaProperty.Register<DockPreview, Geometry>(nameof(Geometry));

	/// <summary>Identifies the <see cref="BorderThickness"/> property.</summary>
	public static readonly StyledProperty<Thickness> BorderThicknessProperty = AvaloniaProperty.Register<DockPreview, Thickness>(nameof(BorderThickness), new Thickness(2));

	static DockPreview() => AffectsRender<DockPreview>(GeometryProperty, BorderThicknessProperty);

	/// <summary>The shape.</summary>
	public Geometry Geometry
	{
		get => this.GetValue(GeometryProperty);
		set => this.SetValue(GeometryProperty, value);
	}

	/// <summary>The border thickness (uniform: the left value is used).</summary>
	public Thickness BorderThickness
	{
		get => this.GetValue(BorderThicknessProperty);
		set => this.SetValue(BorderThicknessProperty, value);
	}

	/// <inheritdoc />
	public override void Render(DrawingContext context)
	{
		if (this.Geometry is { } geometry)
			context.DrawGeometry(new SolidColorBrush(Colors.DodgerBlue, 0.3), new Pen(Brushes.DodgerBlue, this.BorderThickness.Left), geometry);
	}
}
