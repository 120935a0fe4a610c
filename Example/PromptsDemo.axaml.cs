/*
 * Each button opens a prompt and writes the chosen result to ResultText. The dialog and overlay
 * buttons share one builder setup that differs only in display mode, and the exception button
 * builds its prompt from a caught exception. The in-app tool window is shown and hidden through
 * IsVisible, and when it is maximized it is sized to the canvas.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace Example;

/// <summary>
/// Opens a message box, a dialog prompt, an overlay prompt and an exception prompt, and hosts an in-app window.
/// </summary>
public partial class PromptsDemo : UserControl
{
	public PromptsDemo()
	{
		this.InitializeComponent();
	}

	/// <summary>
	/// The null-forgiving operator assumes the view is attached to a top level whenever a button
	/// can be clicked.
	/// </summary>
	private TopLevel Owner => TopLevel.GetTopLevel(this)!;

	private void ShowResult(MessageBoxResult result) => this.ResultText.Text = "Result: " + result;

	/// <summary>
	/// The handler is async void so it can await the box; ResultText changes only after the user
	/// closes it.
	/// </summary>
	private async void OnMessageBoxClick(object? sender, RoutedEventArgs e)
		=> this.ShowResult(await MessageBox.Show(this.Owner, "Do you want to save the changes?", "Example", MessageBoxButtons.YesNo, MessageBoxImage.Question));

	/// <summary>
	/// Builds the prompt that the dialog and overlay buttons show.
	/// </summary>
	internal UserPromptBuilder ConfigurePrompt(UserPromptDisplayMode displayMode)
		=> UserPromptBuilder.Configure()
			.WithOwner(this.Owner)
			.WithDisplayMode(displayMode)
			.WithTitle("Example")
			.WithStatusIcon(MessageBoxImage.Warning)
			.WithHeaderContent("Save changes to the document?")
			.WithContent("Your changes are lost if you close without saving.")
			.WithStandardButtons(MessageBoxButtons.YesNoCancel)
			.WithButton(MessageBoxResult.Yes, label: "_Save")
			.WithButton(MessageBoxResult.No, label: "Do_n't save")
			.WithButton(MessageBoxResult.Cancel)
			.WithCheckBox("_Always save")
			.WithExpandedInformation("Show details", "Hide details", "The document has 3 unsaved changes.")
			.WithFooterContent("Saved versions stay in the history.");

	private async void OnDialogPromptClick(object? sender, RoutedEventArgs e)
		=> this.ShowResult(await this.ConfigurePrompt(UserPromptDisplayMode.Dialog).Show());

	private async void OnOverlayPromptClick(object? sender, RoutedEventArgs e)
		=> this.ShowResult(await this.ConfigurePrompt(UserPromptDisplayMode.Overlay).Show());

	private async void OnExceptionPromptClick(object? sender, RoutedEventArgs e)
	{
		try
		{
			// The exception is thrown and caught, not just created, so it carries a stack trace
			// for the prompt to show.
			throw new InvalidOperationException("The file could not be saved.");
		}
		catch (Exception ex)
		{
			this.ShowResult(await UserPromptBuilder.Configure().WithOwner(this.Owner).ForException(ex).Show());
		}
	}

	private void OnShowWindowClick(object? sender, RoutedEventArgs e) => this.ToolWindow.IsVisible = true;

	private void OnToolWindowClosed(object? sender, RoutedEventArgs e) => this.ToolWindow.IsVisible = false;

	/// <summary>
	/// Fills the canvas while the window is maximized; the window itself restores its bounds.
	/// </summary>
	private void OnToolWindowStateChanged(object? sender, RoutedEventArgs e)
	{
		// The size is taken from the canvas's Bounds at the moment of maximizing.
		if (this.ToolWindow.WindowState == WindowState.Maximized)
			this.ToolWindow.LayoutBounds = new Avalonia.Rect(this.WindowCanvas.Bounds.Size);
	}
}
