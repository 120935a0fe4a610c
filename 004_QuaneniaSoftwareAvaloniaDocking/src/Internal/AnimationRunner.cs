/*
 * Runs one property animation at a time on a target, built from optional start and end setter
 * groups at cues 0 and 1. Starting a new run cancels the previous run's token, so a pending delay
 * or running animation from an earlier call stops early.
 */
namespace QuaneniaSoftware.Internal
{
	
	internal class AnimationRunner
	{
		
		private global::System.Threading.CancellationTokenSource animationInProgressCancellationTokenSource;
		
		public async global::System.Threading.Tasks.Task AnimateSetters(global::Avalonia.Animation.Animatable animationTarget, global::System.Collections.Generic.IEnumerable<global::Avalonia.Styling.Setter> fromSetters, global::System.Collections.Generic.IEnumerable<global::Avalonia.Styling.Setter> toSetters, global::System.TimeSpan? duration = null, global::Avalonia.Animation.Easings.Easing easing = null, global::System.TimeSpan? delay = null)
		{
			global::Avalonia.Animation.Animation animation = new global::Avalonia.Animation.Animation() {
				// Forward fill keeps the end values applied after the animation finishes.
				FillMode = global::Avalonia.Animation.FillMode.Forward
			};
			
			global::Avalonia.Controls.Control control = animationTarget as global::Avalonia.Controls.Control;
			// Non-Control targets always get a duration and easing; Controls get them only when
			// theme animation is enabled, otherwise the Animation's own defaults stay.
			if ((control == null) || global::QuaneniaSoftware.UI.Avalonia.Themes.ThemeProperties.GetIsAnimationEnabled(control))
			{
				animation.Duration = duration ?? global::QuaneniaSoftware.UI.Avalonia.Animation.AnimationSettings.Instance.ValueChangeDuration;
				animation.Easing = easing ?? global::QuaneniaSoftware.UI.Avalonia.Animation.AnimationSettings.Instance.ValueChangeEasing;
			}
			
			if (fromSetters != null)
			{
				global::Avalonia.Animation.KeyFrame fromKeyFrame = new global::Avalonia.Animation.KeyFrame() {
					Cue = new global::Avalonia.Animation.Cue(0d)
				};
				fromKeyFrame.Setters.AddRange(fromSetters);
				animation.Children.Add(fromKeyFrame);
			}
			
			if (toSetters != null)
			{
				global::Avalonia.Animation.KeyFrame toKeyFrame = new global::Avalonia.Animation.KeyFrame() {
					Cue = new global::Avalonia.Animation.Cue(1d)
				};
				toKeyFrame.Setters.AddRange(toSetters);
				animation.Children.Add(toKeyFrame);
			}
			
			this.animationInProgressCancellationTokenSource?.Cancel();
			this.animationInProgressCancellationTokenSource = new global::System.Threading.CancellationTokenSource();
			global::System.Threading.CancellationToken cancellationToken = this.animationInProgressCancellationTokenSource.Token;
			
			if (delay.HasValue)
			{
				try
				{
					await global::System.Threading.Tasks.Task.Delay(delay.Value, cancellationToken);
				}
				catch (global::System.OperationCanceledException)
				{
					return;
				}
				// Covers a cancellation that arrives as the delay completes without the delay
				// throwing.
				if (cancellationToken.IsCancellationRequested)
				{
					return;
				}
			}
			
			// The same token reaches RunAsync, so a later call can cancel this run midway.
			await animation.RunAsync(animationTarget, cancellationToken);
		}

	}
	
}
