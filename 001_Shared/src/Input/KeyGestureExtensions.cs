using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides extension methods for <see cref="KeyGesture"/>.
/// </summary>
public static class KeyGestureExtensions
{
	/// <summary>
	/// Returns the text of the gesture as the platform writes it (e.g. "Shift+Esc", or "⇧⎋" on macOS).
	/// </summary>
	public static string ToPlatformString(this KeyGesture gesture) => gesture.ToString("p", null);
}
