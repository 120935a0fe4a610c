using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A button that copies <see cref="CopyText"/> to the clipboard when clicked and briefly shows feedback.
/// </summary>
/// <remarks>While feedback is shown the <c>:copied</c> pseudo-class is set; styles can select on <see cref="FeedbackKind"/>.</remarks>
[PseudoClasses(":copied")]
public class CopyButton : Button {
	#region Fields

	private static readonly TimeSpan FeedbackDuration = TimeSpan.FromSeconds(2);
	private IDisposable? _feedbackTimer;

	#endregion

	#region Avalonia Properties

	/// <summary>
	/// Identifies the <see cref="CopyText"/> styled property.
	/// </summary>
	public static readonly StyledProperty<string?> CopyTextProperty =
		AvaloniaProperty.Register<CopyButton, string?>(nameof(CopyText));

	/// <summary>
	/// Identifies the <see cref="FeedbackKind"/> styled property.
	/// </summary>
	public static readonly StyledProperty<CopyButtonFeedbackKind> FeedbackKindProperty =
		AvaloniaProperty.Register<CopyButton, CopyButtonFeedbackKind>(nameof(FeedbackKind), CopyButtonFeedbackKind.Icon);

	#endregion

	#region Properties

	/// <summary>
	/// Gets or sets the text copied to the clipboard.
	/// </summary>
	public string? CopyText {
		get => GetValue(CopyTextProperty);
		set => SetValue(CopyTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the kind of feedback shown after copying.
	/// </summary>
	public CopyButtonFeedbackKind FeedbackKind {
		get => GetValue(FeedbackKindProperty);
		set => SetValue(FeedbackKindProperty, value);
	}

	#endregion

	#region Protected Functions

	/// <inheritdoc/>
	protected override async void OnClick() {
		base.OnClick();

		var text = CopyText;
		var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
		if ((text is null) || (clipboard is null))
			return;

		await clipboard.SetTextAsync(text);

		if (FeedbackKind == CopyButtonFeedbackKind.None)
			return;

		PseudoClasses.SetWorkaround(":copied", true);
		_feedbackTimer?.Dispose();
		_feedbackTimer = DispatcherTimer.RunOnce(() => PseudoClasses.SetWorkaround(":copied", false), FeedbackDuration);
	}

	#endregion
}
