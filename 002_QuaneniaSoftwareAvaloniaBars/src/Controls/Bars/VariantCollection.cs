namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System.Collections.ObjectModel;

/// <summary>
/// Represents a collection of <see cref="VariantBase"/> instances.
/// </summary>
public class VariantCollection : ObservableCollection<VariantBase> {
}
