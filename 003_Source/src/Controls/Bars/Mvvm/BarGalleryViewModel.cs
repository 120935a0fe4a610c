using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Mvvm;

/// <summary>
/// A view model of a gallery on a menu (a <see cref="BarMenuGallery"/>).
/// </summary>
public class BarGalleryViewModel : ObservableObjectBase
{
	private object? selectedItem;

	/// <summary>The gallery's items.</summary>
	public ObservableCollection<object> Items { get; } = new();

	/// <summary>The selected item; the gallery writes it back when a user picks an item.</summary>
	public object? SelectedItem
	{
		get => this.selectedItem;
		set => this.SetProperty(ref this.selectedItem, value);
	}
}
