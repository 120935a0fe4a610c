using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>The compass of dock guides over a target: inner sides and the center.</summary>
public class DockGuideCross : TemplatedControl
{
	/// <summary>Configures the guides' targets and visibility.</summary>
	internal void ConfigureGuides(DockGuide outer, DockGuide inner, DockGuide center, DockGuideKinds kinds)
	{
		// Guides are found in the visual tree, so this must run after the template is applied;
		// before that nothing is configured.
		foreach (var guide in this.GetVisualDescendants().OfType<DockGuideBase>())
		{
			if (guide.Side is null)
			{
				guide.Target = center;
				// A center guide shows only with both a center target and the Center kind.
				guide.IsVisible = center is not null && kinds.HasFlag(DockGuideKinds.Center);
			}
			else
			{
				guide.Target = guide.IsInner ? inner : outer;
				// A side guide shows only when its inner or outer target exists and that kind is
				// requested.
				guide.IsVisible = guide.Target is not null && kinds.HasFlag(guide.IsInner ? DockGuideKinds.Inner : DockGuideKinds.Outer);
			}
		}
	}
}
