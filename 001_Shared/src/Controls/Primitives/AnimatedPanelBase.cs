using System.Threading;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Provides the base class for panels whose children slide from their old to their new place when rearranged.
/// </summary>
public abstract class AnimatedPanelBase : Panel
{
	private static readonly AttachedProperty<Rect> ArrangeBoundsProperty =
		AvaloniaProperty.RegisterAttached<AnimatedPanelBase, Control, Rect>("ArrangeBounds");

	private static readonly AttachedProperty<CancellationTokenSource?> AnimationCancellationProperty =
		AvaloniaProperty.RegisterAttached<AnimatedPanelBase, Control, CancellationTokenSource?>("AnimationCancellation");

	/// <summary>
	/// Returns the bounds where a child of an <see cref="AnimatedPanelBase"/> was last arranged, which it keeps while it slides there.
	/// </summary>
	/// <param name="element">The child.</param>
	/// <returns>The arrange bounds, in the coordinates of the panel.</returns>
	public static Rect GetArrangeBounds(Control element) => element.GetValue(ArrangeBoundsProperty);

	/// <summary>
	/// Arranges a child and, when <paramref name="useAnimation"/> and animations are enabled, slides it there from where it was.
	/// </summary>
	/// <param name="child">The child.</param>
	/// <param name="bounds">The new bounds.</param>
	/// <param name="useAnimation">Whether the move is animated.</param>
	protected void ArrangeChildWithAnimation(Control child, Rect bounds, bool useAnimation)
	{
		var oldBounds = GetArrangeBounds(child);
		child.SetValue(ArrangeBoundsProperty, bounds);
		child.Arrange(bounds);
		if ((oldBounds == bounds) && (child.GetValue(AnimationCancellationProperty) is not null))
			return;

		// Start from where the child is drawn now, which is elsewhere while it still slides
		var current = child.RenderTransform?.Value ?? Matrix.Identity;
		var offset = (oldBounds.Position - bounds.Position) + new Vector(current.M31, current.M32);
		StopAnimation(child);
		if (!useAnimation || (oldBounds == default) || (offset == default) || !ThemeProperties.GetIsAnimationEnabled(this))
			return;

		var cancellation = new CancellationTokenSource();
		child.SetValue(AnimationCancellationProperty, cancellation);
		var settings = AnimationSettings.Instance;
		var animation = new global::Avalonia.Animation.Animation
		{
			Duration = settings.StandardMoveDuration,
			Easing = settings.StandardMoveEasing,
			FillMode = FillMode.Forward,
			Children =
			{
				new KeyFrame { Cue = new Cue(0d), Setters = { new Setter(TranslateTransform.XProperty, offset.X), new Setter(TranslateTransform.YProperty, offset.Y) } },
				new KeyFrame { Cue = new Cue(1d), Setters = { new Setter(TranslateTransform.XProperty, 0d), new Setter(TranslateTransform.YProperty, 0d) } },
			},
		};
		_ = animation.RunAsync(child, cancellation.Token);
	}

	/// <summary>
	/// Forgets the previous positions of the children, so that the next arrange does not animate.
	/// </summary>
	public void ResetAnimationState()
	{
		foreach (var child in this.Children)
		{
			StopAnimation(child);
			child.ClearValue(ArrangeBoundsProperty);
		}
	}

	private static void StopAnimation(Control child)
	{
		child.GetValue(AnimationCancellationProperty)?.Cancel();
		child.ClearValue(AnimationCancellationProperty);
	}
}
