namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia;
using global::Avalonia.Metadata;

/// <summary>
/// Provides a base implementation for the <see cref="IVariant"/> interface.
/// </summary>
public abstract class VariantBase : AvaloniaObject, IVariant {
}
