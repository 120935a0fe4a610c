using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using QuaneniaSoftware.UI.Avalonia.Animation;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a control that can display tooltip-style text for key tips.
/// </summary>
[global::Avalonia.Controls.Metadata.PseudoClasses(":alert")]
[ToolboxItem(false)]
public class KeyTip : TemplatedControl {

	// Fields
	private CancellationTokenSource? alertFeedbackTimerCancellationTokenSource;

	/// <summary>
	/// Identifies the <see cref="Text"/> styled property.
	/// </summary>
	public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<KeyTip, string>(
		nameof(Text),
		string.Empty,
		defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Gets the duration for which the alert is displayed.
	/// </summary>
	private static TimeSpan AlertFeedbackDuration
		=> AnimationSettings.Instance.EmphasizedEnterDuration;

	/// <summary>
	/// Hides the alert.
	/// </summary>
	private void AlertFeedbackTimer_Tick() {
		// Read the field once so the null check and Cancel act on the same instance.
		var alertFeedbackTimerCancellationTokenSource = this.alertFeedbackTimerCancellationTokenSource;
		if (alertFeedbackTimerCancellationTokenSource is not null)
			alertFeedbackTimerCancellationTokenSource.Cancel();

		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":alert", false);
	}

	/// <summary>
	/// Shows the alert (and displays it for a timed duration).
	/// </summary>
	internal async void ShowAlertFeedback() {
		var cancellationTokenSource = new CancellationTokenSource();
		// Install this call's source and cancel the previous one, so an earlier pending call sees
		// its token cancelled and never clears the alert this call has just shown.
		var oldCancellationTokenSource = Interlocked.Exchange(ref alertFeedbackTimerCancellationTokenSource, cancellationTokenSource);
		oldCancellationTokenSource?.Cancel();
		
		var timeSpan = AlertFeedbackDuration;
		if (timeSpan > TimeSpan.Zero) {
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":alert", true);
			if (timeSpan <= TimeSpan.MaxValue) {
				var cancellationToken = cancellationTokenSource.Token;
				await Task.Delay(timeSpan);
				// A newer call cancelled this one while it waited, so leave the alert for that
				// call to manage.
				if (cancellationToken.IsCancellationRequested)
					return;

				// Clear the field only if it still holds this call's source. If a newer call
				// replaced it, that call owns hiding the alert.
				if (Interlocked.CompareExchange(ref alertFeedbackTimerCancellationTokenSource, null, cancellationTokenSource) == cancellationTokenSource)
					Dispatcher.UIThread.Post(AlertFeedbackTimer_Tick, default(DispatcherPriority));
			}
		}
		else {
			// A zero or negative duration clears the alert rather than showing it.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":alert", false);
		}
	}

	/// <summary>
	/// Gets or sets the text representing the tooltip content of the <see cref="KeyTip"/>.
	/// </summary>
	public string Text {
		get => GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}

	/// <summary>
	/// Returns a <see cref="string"/> that represents the current <see cref="KeyTip"/>.
	/// </summary>
	/// <returns>
	/// The text.
	/// </returns>
	public override string ToString() {
		return GetType().FullName + "[Text='" + Text + "']";
	}

}
