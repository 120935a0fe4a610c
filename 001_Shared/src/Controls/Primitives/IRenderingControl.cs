using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents an element (e.g. a panel) that draws extra content when its owner renders.
/// </summary>
public interface IRenderingControl
{
	/// <summary>
	/// Draws the extra content.
	/// </summary>
	void Render(DrawingContext context);
}
