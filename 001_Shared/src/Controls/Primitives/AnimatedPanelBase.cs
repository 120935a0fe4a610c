using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a panel that can slide its children from their previous to their new arranged position.
/// </summary>
public abstract class AnimatedPanelBase : Panel
{
	private readonly ConditionalWeakTable<Control, object> arrangedRects = new();

	/// <summary>
	/// Arranges a child and, when <paramref name="animate"/> and animations are enabled, slides it from its previous position.
	/// </summary>
	/// <param name="child">The child.</param>
	/// <param name="rect">The arranged bounds.</param>
	/// <param name="animate">Whether a move from the previous bounds is animated.</param>
	protected void ArrangeChildWithAnimation(Control child, Rect rect, bool animate)
	{
		child.Arrange(rect);
		var hadPrevious = arrangedRects.TryGetValue(child, out var previous);
		arrangedRects.AddOrUpdate(child, rect);
		if (!animate || !hadPrevious || !ThemeProperties.GetIsAnimationEnabled(this))
			return;
		var delta = ((Rect)previous!).Position - rect.Position;
		if (delta == default)
			return;
		var transform = new TranslateTransform(delta.X, delta.Y);
		var duration = AnimationSettings.Instance.StandardMoveDuration;
		var easing = AnimationSettings.Instance.StandardMoveEasing;
		transform.Transitions = [
			new DoubleTransition { Property = TranslateTransform.XProperty, Duration = duration, Easing = easing },
			new DoubleTransition { Property = TranslateTransform.YProperty, Duration = duration, Easing = easing },
		];
		child.RenderTransform = transform;
		transform.X = 0;
		transform.Y = 0;
	}

	/// <summary>
	/// Forgets the previous positions of the children, so that the next arrange does not animate.
	/// </summary>
	public void ResetAnimationState() => arrangedRects.Clear();
}
