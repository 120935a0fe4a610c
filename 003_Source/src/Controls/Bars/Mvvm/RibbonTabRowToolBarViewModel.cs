using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

/// <summary>
/// A view model of a <see cref="RibbonTabRowToolBar"/>.
/// </summary>
public class RibbonTabRowToolBarViewModel : ObservableObjectBase
{
	private bool isVisible = true;
	private object? tag;

	/// <summary>Whether the toolbar is visible (default <c>true</c>).</summary>
	public bool IsVisible
	{
		get => this.isVisible;
		set => this.SetProperty(ref this.isVisible, value);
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
