using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents a gripper bar that is rendered inside a docking window's title bar.
/// </summary>
/// <remarks>The gripper bar provides a visual cue for where the user can grab the title bar to move the window.</remarks>
public class ToolWindowContainerTitleBarGripper : Decorator
{
	/// <summary>
	/// Identifies the Foreground styled property.
	/// </summary>
	public static readonly AttachedProperty<IBrush?> ForegroundProperty = TextElement.ForegroundProperty.AddOwner<ToolWindowContainerTitleBarGripper>();

	// Cached geometry
	private GeometryGroup? geometryGroup;

	/// <summary>
	/// Initializes the <see cref="ToolWindowContainerTitleBarGripper"/> class.
	/// </summary>
	static ToolWindowContainerTitleBarGripper()
	{
		// Changing the foreground only needs a redraw, since the gripper has no size of its own to
		// measure.
		AffectsRender<ToolWindowContainerTitleBarGripper>(TextElement.ForegroundProperty);
		// The default is null, so Render draws nothing unless a brush is set or inherited.
		TextElement.ForegroundProperty.OverrideDefaultValue<ToolWindowContainerTitleBarGripper>(null);
	}

	/// <summary>
	/// Gets a cached geometry.
	/// </summary>
	/// <value>The Geometry.</value>
	private GeometryGroup Geometry
		=> geometryGroup ??= new GeometryGroup
		{
			Children =
			{
				new RectangleGeometry(new Rect(0, 0, 1, 1)),
				new RectangleGeometry(new Rect(2, 2, 1, 1)),
				new RectangleGeometry(new Rect(0, 4, 1, 1)),
			},
		};

	/// <summary>
	/// Gets or sets the foreground.
	/// </summary>
	/// <value>The foreground.</value>
	public IBrush? Foreground
	{
		get => GetValue(ForegroundProperty);
		set => SetValue(ForegroundProperty, value);
	}

	/// <summary>
	/// When implemented in a derived class, renders the visual to the specified drawing context.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	/// <remarks>If a derived class is a pure compositional container and doesn't require rendering, it does not need to override Render.</remarks>
	public override void Render(DrawingContext context)
	{
		// The brush is rebuilt on every render, but the dot geometry is built once and cached.
		if (Foreground is not null)
		{
			// Create a brush that mimics the grid pattern
			var drawingBrush = new DrawingBrush(new GeometryDrawing
			{
				Brush = Foreground,
				Geometry = Geometry,
			})
			{
				// Source and destination are both 4x5 pixels, so the tile repeats at 1:1. The dots
				// at (0,0), (2,2) and (0,4) recur every 4 px across and 5 px down, e.g. x = 0, 4,
				// 8 and x = 2, 6, 10.
				TileMode = TileMode.Tile,
				SourceRect = new RelativeRect(new Rect(0, 0, 4, 5), RelativeUnit.Absolute),
				DestinationRect = new RelativeRect(new Rect(0, 0, 4, 5), RelativeUnit.Absolute),
			};

			// Draw the rectangle
			context.DrawRectangle(drawingBrush, null, new Rect(Bounds.Size));
		}
	}
}
