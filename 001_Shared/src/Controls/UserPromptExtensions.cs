using System;
using System.Collections.Generic;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Adds extension methods to MessageBoxButtons and MessageBoxResult
/// </summary>
public static class UserPromptExtensions
{
    /// <summary>
    /// Converts MessageBoxButtons to an enumerable of MessageBoxResults
    /// </summary>
    /// <param name="buttons">The MessageBoxButtons to convert</param>
    /// <returns>An enumerable of MessageBoxResults</returns>
    internal static IEnumerable<MessageBoxResult> ToResults(this MessageBoxButtons buttons)
    {
        // This array fixes the order of the results. A combination such as Yes | No | Cancel
        // always yields Yes, No, Cancel in that order, whatever order the flags were written in.
        // The body runs lazily, only when the caller enumerates the results.
        foreach (var individualButton in new[]
                 {
                     MessageBoxButtons.OK, MessageBoxButtons.Yes, MessageBoxButtons.No, MessageBoxButtons.Abort,
                     MessageBoxButtons.Retry, MessageBoxButtons.Ignore, MessageBoxButtons.Close,
                     MessageBoxButtons.Cancel, MessageBoxButtons.Help
                 })
        {
            // The buttons value is treated as a flag combination, so every listed button it
            // contains produces one result.
            if (buttons.HasFlag(individualButton))
            {
                // Every entry in the array above has a case in ToResult, so None is never yielded
                // here.
                var result = ToResult(individualButton);

                yield return result;
            }
        }
    }

    /// <summary>
    /// Adds exception information to the <see cref="UserPromptBuilder" />.
    /// </summary>
    /// <param name="builder">The instance to act on.</param>
    /// <param name="ex">The exception to show.</param>
    /// <param name="header">The optional header to use.</param>
    /// <param name="maxDetailLines">The maximum lines to show in the details pane.</param>
    /// <returns>
    /// The instance after the operation has completed, to support chaining.
    /// </returns>
    public static UserPromptBuilder ForException(this UserPromptBuilder builder, Exception ex, string? header = null, int maxDetailLines = 7)
    {
        // Both arguments are checked before the builder is touched, so a null argument leaves the
        // builder unchanged.
        if (builder is null)
        {
            throw new ArgumentNullException(nameof(builder));
        }

        if (ex is null)
        {
            throw new ArgumentNullException(nameof(ex));
        }

        // ToString carries the type, message, stack trace and any inner exceptions. It is computed
        // once and shared by the clipboard text, the copy button and the details text box, so all
        // three always show the same text.
        var detailText = ex.ToString();

        // Without a header, the exception's type name is used, such as
        // "InvalidOperationException", while the message becomes the main content.
        return builder
            .WithCanResize(true)
            .WithHeaderContent(header ?? ex.GetType().Name)
            .WithContent(ex.Message)
            .WithStandardButtons(MessageBoxButtons.OK)
            .WithStatusIcon(MessageBoxImage.Error)
            .WithExpandedInformationHeaderText(
                    Properties.Fundamentals.SR.GetString(Properties.Fundamentals.SRName.UIExceptionPromptToggleDetailsCollapsedText),
                    Properties.Fundamentals.SR.GetString(Properties.Fundamentals.SRName.UIExceptionPromptToggleDetailsExpandedText))
            .WithExpandedInformationContentClipboardText(detailText)
            .WithExpandedInformationContent(userPromptControl =>
            {
                // The background is bound to the prompt's tray background rather than copied from
                // it, so it follows later changes to that property. A maxDetailLines of zero or
                // less falls back to 7, so 0 or -3 both give 7 lines.
                var detailsTextBox = new TextBox
                {
                    IsReadOnly = true,
                    MaxLines = maxDetailLines > 0 ? maxDetailLines : 7,
                    Text = detailText,
#pragma warning disable AVP0032
                    [ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
                    [ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
                    [!TemplatedControl.BackgroundProperty] = userPromptControl[!UserPromptControl.TrayBackgroundProperty]
#pragma warning restore AVP0032
                };

                return new StackPanel
                {
                    Children =
                    {
                        // The panel that contains the "Details" label and "Copy" button
                        new DockPanel
                        {
                            // The copy button must come before the label. DockPanel places
                            // children in order, and its last child fills the remaining space by
                            // default, so the label takes the rest of the row. The label's Target
                            // ties it to the details text box.
                            Children =
                            {
                                new CopyButton
                                {
                                    Classes = { "theme-link", "accent"},
                                    ContentTemplate = new FuncDataTemplate<object>((_, _) => new TextBlock()
                                            { Text = Properties.Fundamentals.SR.GetString(Properties.Fundamentals.SRName.UIExceptionPromptCopyButtonText), TextDecorations = TextDecorations.Underline },
                                        false
                                    ),
                                    CopyText = detailText,
                                    FeedbackKind = CopyButtonFeedbackKind.Both,
                                    Padding = default,
#pragma warning disable AVP0032
                                    [DockPanel.DockProperty] = Dock.Right
#pragma warning restore AVP0032
                                },
                                new Label
                                {
                                    Content = Properties.Fundamentals.SR.GetString(Properties.Fundamentals.SRName.UIExceptionPromptDetailsLabelText),
                                    FontWeight = FontWeight.SemiBold,
                                    HorizontalAlignment = HorizontalAlignment.Left,
                                    Padding = default,
                                    Target = detailsTextBox
                                }
                            },
                            Margin = new Thickness(3d)
                        },
                        detailsTextBox
                    }
                };
            });
    }

    /// <summary>
    /// Converts a <see cref="MessageBoxResult" /> to the appropriate text for showing on a button.
    /// </summary>
    /// <param name="result">The result to convert.</param>
    /// <returns>
    /// The text to show on the button, or <c>null</c> if no text can be determined.
    /// </returns>
    public static string? ToUIButtonText(this MessageBoxResult result)
    {
        // None, CustomButton and any unlisted value give null, so callers must provide their own
        // text for custom buttons.
        return result switch
        {
            MessageBoxResult.Yes => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextYes),
            MessageBoxResult.No => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextNo),

            MessageBoxResult.OK => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextOk),

            MessageBoxResult.Abort => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextAbort),
            MessageBoxResult.Retry => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextRetry),
            MessageBoxResult.Ignore => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextIgnore),

            MessageBoxResult.Close => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextClose),

            MessageBoxResult.Cancel => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextCancel),
            MessageBoxResult.Help => Properties.Shared.SR.GetString(Properties.Shared.SRName.UIStandardButtonTextHelp),

            MessageBoxResult.None => null,
            MessageBoxResult.CustomButton => null,

            _ => null,
        };
    }

    /// <summary>
    /// Converts a MessageBoxButton enum to a MessageBoxResult.
    /// Used by ToResults() to handle combinations of MessageBoxButtons enums.
    /// </summary>
    /// <param name="individualButton">The single button to convert.</param>
    /// <returns>The matching result, or <see cref="MessageBoxResult.None"/> if there is none.</returns>
    internal static MessageBoxResult ToResult(MessageBoxButtons individualButton) =>
        individualButton switch
        {
            MessageBoxButtons.OK => MessageBoxResult.OK,
            MessageBoxButtons.No => MessageBoxResult.No,
            MessageBoxButtons.Yes => MessageBoxResult.Yes,

            MessageBoxButtons.Abort => MessageBoxResult.Abort,
            MessageBoxButtons.Retry => MessageBoxResult.Retry,
            MessageBoxButtons.Ignore => MessageBoxResult.Ignore,

            MessageBoxButtons.Close => MessageBoxResult.Close,

            MessageBoxButtons.Cancel => MessageBoxResult.Cancel,
            MessageBoxButtons.Help => MessageBoxResult.Help,

            _ => MessageBoxResult.None,
        };
}

/// <summary>
/// Defines the event data for an event where a <see cref="UserPromptControl"/> response is being communicated.
/// </summary>
public class UserPromptResponseEventArgs : CancelRoutedEventArgs
{
    private object? response;

    /// <summary>
    /// Gets or sets a <see cref="UserPromptResult"/> response value.
    /// </summary>
    /// <value>
    /// A <see cref="UserPromptResult"/> response value.
    /// The default value is <c>null</c>.
    /// </value>
    public object Response
    {
        get => this.response;

        set => this.response = value;
    }
}
