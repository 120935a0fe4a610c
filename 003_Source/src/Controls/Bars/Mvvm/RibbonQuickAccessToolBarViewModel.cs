using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

/// <summary>
/// A view model of a <see cref="RibbonQuickAccessToolBar"/>.
/// </summary>
public class RibbonQuickAccessToolBarViewModel : ObservableObjectBase
{
	private bool isCustomizeButtonVisible = true;
	private object? tag;

	/// <summary>The items that the customize menu offers to add to the toolbar.</summary>
	public ObservableCollection<object> CommonItems { get; } = new();

	/// <summary>Whether the toolbar shows its customize button (default <c>true</c>).</summary>
	public bool IsCustomizeButtonVisible
	{
		get => this.isCustomizeButtonVisible;
		set => this.SetProperty(ref this.isCustomizeButtonVisible, value);
	}

	/// <summary>The items on the toolbar.</summary>
	public ObservableCollection<object> Items { get; } = new();

	/// <summary>Custom data for the toolbar's <c>Tag</c>.</summary>
	public object? Tag
	{
		get => this.tag;
		set => this.SetProperty(ref this.tag, value);
	}
}
