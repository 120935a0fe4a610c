using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The base of splitters: a bar that highlights while dragged.</summary>
public abstract class SplitterBase : TemplatedControl
{
	/// <summary>Identifies the <see cref="HighlightBrush"/> property.</summary>
	public static readonly StyledProperty<IBrush> HighlightBrushProperty = AvaloniaProperty.Register<SplitterBase, IBrush>(nameof(HighlightBrush));

	/// <summary>The brush of the highlighted splitter.</summary>
	public IBrush HighlightBrush
	{
		get => this.GetValue(HighlightBrushProperty);
		set => this.SetValue(HighlightBrushProperty, value);
	}

	/// <summary>Identifies the <see cref="IsHighlighted"/> property.</summary>
	public static readonly StyledProperty<bool> IsHighlightedProperty = AvaloniaProperty.Register<SplitterBase, bool>(nameof(IsHighlighted));

	/// <summary>Whether the splitter is highlighted (while dragged).</summary>
	public bool IsHighlighted
	{
		get => this.GetValue(IsHighlightedProperty);
		set => this.SetValue(IsHighlightedProperty, value);
	}
}
