namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a service that clones bar items (e.g. for the quick access toolbar or menus).
/// </summary>
public interface ICloneService
{
	/// <summary>
	/// Creates a clone of the object, or returns <c>null</c>.
	/// </summary>
	object? CreateClone(object? original);

	/// <summary>
	/// Creates a clone of the object with options, or returns <c>null</c>.
	/// </summary>
	object? CreateClone(object? original, CloneOptions options);

	/// <summary>
	/// Creates a clone of the object of type <typeparamref name="T"/>, or returns <c>null</c>.
	/// </summary>
	T? CreateClone<T>(object? original) where T : class;

	/// <summary>
	/// Creates a clone of the object of type <typeparamref name="T"/> with options, or returns <c>null</c>.
	/// </summary>
	T? CreateClone<T>(object? original, CloneOptions options) where T : class;
}
