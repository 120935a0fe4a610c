using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

/// <summary>
/// A view model of a <see cref="RibbonTabItem"/>.
/// </summary>
public class RibbonTabViewModel : ObservableObjectBase
{
	private string? label;

	/// <summary>The tab's label.</summary>
	public string? Label
	{
		get => this.label;
		set => this.SetProperty(ref this.label, value);
	}

	/// <summary>The tab's groups.</summary>
	public ObservableCollection<object> Items { get; } = new();
}
