using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// The Ctrl+Tab window switcher: a grid of items, tool windows in the first column and documents in the second; one
/// item is selected, and Tab moves the selection through the tools, then the documents.
/// </summary>
public class StandardSwitcher : TemplatedControl
{
	private readonly Grid grid = new() { ColumnDefinitions = new ColumnDefinitions("Auto,Auto") };
	private readonly List<StandardSwitcherItem> items = new();
	private int selectedIndex;

	/// <summary>Returns the grid of items.</summary>
	internal Panel GetGrid() => this.grid;

	/// <summary>The window of the selected item.</summary>
	internal DockingWindow SelectedWindow => this.items.ElementAtOrDefault(this.selectedIndex)?.RepresentedWindow;

	/// <summary>Lists the windows (tools first, then documents) and selects the item after the window given.</summary>
	internal void SetWindows(IEnumerable<DockingWindow> windows, DockingWindow current)
	{
		this.grid.Children.Clear();
		this.grid.RowDefinitions.Clear();
		this.items.Clear();
		// Next free row for each column. A grid row is added only when a column outgrows the rows
		// already there, so the row count equals the longer column.
		var rows = new int[2];
		// The sort is stable, so input order is kept inside each group; items end up tools first,
		// which is the order Tab follows.
		foreach (var window in windows.OrderBy(x => x is ToolWindow ? 0 : 1))
		{
			var column = window is ToolWindow ? 0 : 1;
			if (rows[column] == this.grid.RowDefinitions.Count)
				this.grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

			var item = new StandardSwitcherItem { Content = window };
			Grid.SetColumn(item, column);
			Grid.SetRow(item, rows[column]++);
			this.items.Add(item);
			this.grid.Children.Add(item);
		}

		// FindIndex gives -1 when the current window is not listed, so the forward move then
		// selects the first item.
		this.selectedIndex = this.items.FindIndex(x => x.RepresentedWindow == current);
		this.MoveSelection(true);
	}

	/// <summary>Moves the selection to the next or previous item, wrapping around.</summary>
	internal void MoveSelection(bool forward)
	{
		if (this.items.Count == 0)
			return;

		// The double modulo keeps a backward step in range: from 0 with five items, (-1 % 5 + 5) %
		// 5 is 4.
		this.selectedIndex = ((this.selectedIndex + (forward ? 1 : -1)) % this.items.Count + this.items.Count) % this.items.Count;
		for (var i = 0; i < this.items.Count; i++)
			this.items[i].IsSelected = i == this.selectedIndex;
	}

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// Without this template part the grid is never shown.
		if (e.NameScope.Find<ContentPresenter>("PART_GridPresenter") is { } presenter)
			presenter.Content = this.grid;
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardSwitcherAutomationPeer(this);
}
