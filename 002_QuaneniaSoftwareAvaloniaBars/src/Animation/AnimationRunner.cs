using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Animation;

/// <summary>
/// Runs animations from one set of property values to another.
/// </summary>
internal class AnimationRunner
{
	/// <summary>
	/// Kept across calls so each new run can cancel the one before it, leaving only the latest
	/// animation driving the target.
	/// </summary>
	private CancellationTokenSource? _cancellationTokenSource;

	/// <summary>
	/// Runs the animations.
	/// </summary>
	/// <param name="animationTarget">The <see cref="Animatable"/> to which to apply the animations.</param>
	/// <param name="fromSetters">The starting values for the animations.</param>
	/// <param name="toSetters">The ending values for the animations.</param>
	/// <param name="duration">The duration of the animations.</param>
	/// <param name="easing">The easing to apply to the animations.</param>
	/// <returns>
	/// A <see cref="Task"/> representing the animation.
	/// </returns>
	public async Task RunAsync(
		Animatable animationTarget,
		IEnumerable<Setter>? fromSetters,
		IEnumerable<Setter>? toSetters,
		TimeSpan? duration = null,
		Easing? easing = null)
	{
		// Create and configure the animation
		var animation = new global::Avalonia.Animation.Animation() {
			// Forward fill keeps the final keyframe values applied once the animation ends,
			// instead of reverting them.
			FillMode = FillMode.Forward,
		};
		// With animations disabled, duration and easing stay at the animation's defaults and the
		// given or configured values are ignored.
		if (ThemeProperties.GetIsAnimationEnabled(animationTarget)) {
			animation.Duration = duration ?? AnimationSettings.Instance.ValueChangeDuration;
			animation.Easing = easing ?? AnimationSettings.Instance.ValueChangeEasing;
		}

		// Add starting values
		if (fromSetters != null) {
			var startingKeyframe = new KeyFrame() {
				Cue = new Cue(0f),
			};
			startingKeyframe.Setters.AddRange(fromSetters);
			animation.Children.Add(startingKeyframe);
		}

		// Add ending values
		if (toSetters != null) {
			var endingKeyframe = new KeyFrame() {
				Cue = new Cue(1f),
			};
			endingKeyframe.Setters.AddRange(toSetters);
			animation.Children.Add(endingKeyframe);
		}

		// Cancel the previous animation
		_cancellationTokenSource?.Cancel();
		// The previous run is cancelled before its source is replaced, so two runs never animate
		// the target together.
		_cancellationTokenSource = new CancellationTokenSource();
		var cancellationToken = this._cancellationTokenSource.Token;

		// Run the animation
		await animation.RunAsync(animationTarget, cancellationToken);
	}
}
