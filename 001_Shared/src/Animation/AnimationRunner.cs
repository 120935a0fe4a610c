using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Themes;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QuaneniaSoftware.UI.Avalonia.Animation
{
	/// <summary>
	/// Represents an animation runner that animates between sets of setters.
	/// </summary>
	internal class AnimationRunner
	{
        private CancellationTokenSource? disposeCancellationTokenSource;

		/// <summary>
		/// Cancels the current animation and runs the new animation.
		/// </summary>
		/// <param name="animationTarget">The animation target on which to animate.</param>
		/// <param name="fromSetters">The from values.</param>
		/// <param name="toSetters">The to values.</param>
		/// <param name="duration">The animation duration, or <see langword="null "/> to specify <see cref="AnimationSettings.ValueChangeDuration"/>.</param>
		/// <param name="easing">The animation easing, or <see langword="null "/> to specify <see cref="AnimationSettings.ValueChangeEasing"/>.</param>
		public async Task RunAsync(Animatable animationTarget, IEnumerable<Setter>? fromSetters, IEnumerable<Setter>? toSetters, TimeSpan? duration = null, Easing? easing = null)
		{
			// Build the animation
			var animation = new global::Avalonia.Animation.Animation()
			{
				// Forward fill keeps the final key frame's values applied after the animation
				// ends, so the target does not snap back.
				FillMode = FillMode.Forward,
			};

			// Set the characteristics if animation is enabled
			if (ThemeProperties.GetIsAnimationEnabled(animationTarget))
			{
				// With animation disabled, Duration and Easing are not set and keep their
				// defaults, so duration and easing arguments are ignored.
				animation.Duration = (duration ?? AnimationSettings.Instance.ValueChangeDuration);
				animation.Easing = (easing ?? AnimationSettings.Instance.ValueChangeEasing);
			}

			// A null setter collection adds no key frame at that cue, so either end can be left
			// out.
			if (fromSetters != null)
			{
				var fromKeyFrame = new KeyFrame()
				{
					Cue = new Cue(0)
				};
				fromKeyFrame.Setters.AddRange(fromSetters);
				animation.Children.Add(fromKeyFrame);
			}
			if (toSetters != null)
			{
				var toKeyFrame = new KeyFrame()
				{
					Cue = new Cue(1)
				};
				toKeyFrame.Setters.AddRange(toSetters);
				animation.Children.Add(toKeyFrame);
			}

			// Cancel any current animation
			if (disposeCancellationTokenSource is not null)
				disposeCancellationTokenSource.Cancel();
			// Cancelling the previous token first means only the most recent call on this runner
			// keeps animating, so two runs never drive the same setters at once.
			disposeCancellationTokenSource = new CancellationTokenSource();

			// Execute the animation
			await animation.RunAsync(animationTarget, disposeCancellationTokenSource.Token);
		}
	}
}
