/*
 * Wires up the badge demo: a dot badge is attached to the Updates button when the view is built, a
 * check box shows or hides it, a button clears the inbox count, and card clicks are counted.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace Example;

public partial class BadgesAndCardsDemo : UserControl
{
	private int cardClicks;

	public BadgesAndCardsDemo()
	{
		this.InitializeComponent();
		// UpdatesBadge's initializer has already run, and InitializeComponent has set
		// UpdatesButton, so both exist here; ItemsSource then gets six sample names.
		BadgeService.SetBadge(this.UpdatesButton, this.UpdatesBadge);
		this.Team.ItemsSource = new[] { "Ann Lee", "Bo Chen", "Cy Diaz", "Dee Eto", "Eli Fox", "Flo Gray" };
	}

	/// <summary>
	/// Gets the dot badge of the Updates button.
	/// </summary>
	internal Badge UpdatesBadge { get; } = new() { Kind = BadgeKind.Dot };

	private void ShowDot_Changed(object? sender, RoutedEventArgs e)
		=> this.UpdatesBadge.IsActive = this.ShowDotCheckBox.IsChecked == true;

	private void MarkRead_Click(object? sender, RoutedEventArgs e)
		=> this.InboxBadge.Count = 0;

	/// <summary>
	/// The pre-increment makes the first click read "Clicked 1×" and the second "Clicked 2×".
	/// </summary>
	private void ProjectCard_Click(object? sender, RoutedEventArgs e)
		=> this.ProjectCardClicks.Text = $"Clicked {++this.cardClicks}×";
}
