/*
 * Drives the tab control demo: it fills the overflow behaviour choice from the enum, adds closable
 * tabs on request, and echoes tab events into the Status text.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;

namespace Example;

public partial class TabsDemo : UserControl
{
	private int newTabCount;

	public TabsDemo()
	{
		this.InitializeComponent();
		this.OverflowBehavior.ItemsSource = Enum.GetValues<TabOverflowBehavior>();
	}

	private void OnNewTabRequested(object? sender, EventArgs e)
	{
		// The counter only grows, so headers stay distinct even after tabs close: New tab 1, New
		// tab 2, and so on.
		var tab = new AdvancedTabItem { Header = $"New tab {++this.newTabCount}", CanClose = true, Content = "A new tab." };
		this.Tabs.Items.Add(tab);
		this.Tabs.SelectedItem = tab;
		this.Status.Text = "NewTabRequested";
	}

	private void OnTabClosing(object? sender, AdvancedTabItemEventArgs e) => this.Status.Text = $"TabClosing: {e.TabItem.Header}";

	private void OnTabDragReordered(object? sender, AdvancedTabItemEventArgs e) => this.Status.Text = $"TabDragReordered: {e.TabItem.Header}";

	private void OnMenuOpening(object? sender, AdvancedTabControlMenuEventArgs e) => this.Status.Text = $"MenuOpening: {e.Menu?.Items.Count} tabs";

	/// <summary>
	/// Each click switches the Report tab between no flashing and flashing.
	/// </summary>
	private void OnFlashClick(object? sender, RoutedEventArgs e)
		=> this.ReportTab.FlashMode = this.ReportTab.FlashMode == TabFlashMode.None ? TabFlashMode.Flash : TabFlashMode.None;
}
