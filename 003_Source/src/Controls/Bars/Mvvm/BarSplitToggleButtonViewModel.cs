using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

/// <summary>
/// A view model of a <see cref="BarSplitToggleButton"/>.
/// </summary>
public class BarSplitToggleButtonViewModel : ObservableObjectBase
{
	private bool isChecked;
	private string? label;

	/// <summary>Whether the button is checked; the button writes it back when a user toggles it.</summary>
	public bool IsChecked
	{
		get => this.isChecked;
		set => this.SetProperty(ref this.isChecked, value);
	}

	/// <summary>The button's items (what its menu shows).</summary>
	public ObservableCollection<object> Items { get; } = new();

	/// <summary>The button's label.</summary>
	public string? Label
	{
		get => this.label;
		set => this.SetProperty(ref this.label, value);
	}
}
