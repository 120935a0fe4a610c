using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>A splitter between two elements (the auto-hide popup's splitter).</summary>
internal class SplitterElement : IOrientedElement
{
	/// <summary>The splitter control.</summary>
	public Control Control { get; init; }

	/// <summary>The element before the splitter.</summary>
	public Control ElementBefore { get; init; }

	/// <summary>The element after the splitter.</summary>
	public Control ElementAfter { get; init; }

	/// <inheritdoc />
	public Orientation Orientation { get; init; }

	/// <summary>The bounds of the splitter.</summary>
	public Rect GetBounds() => this.Control?.Bounds ?? default;
}
