using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>Sets pseudo-classes.</summary>
internal static class PseudoClassHelper
{
	/// <summary>Adds or removes the pseudo-class.</summary>
	public static void Set(IPseudoClasses classes, string name, bool value) => PseudoClassesExtensionsWorkaround.SetWorkaround(classes, name, value);
}
