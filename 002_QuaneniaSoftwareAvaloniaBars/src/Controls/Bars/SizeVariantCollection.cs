namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System.Collections.ObjectModel;

/// <summary>
/// Represents a collection of <see cref="SizeVariant"/> instances.
/// </summary>
public class SizeVariantCollection : ObservableCollection<SizeVariant> {
}
