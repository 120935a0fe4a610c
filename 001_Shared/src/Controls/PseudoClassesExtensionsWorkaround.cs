namespace QuaneniaSoftware.UI.Avalonia.Controls;

using System;

/// <summary>
/// Provides extensions to assist with working around Avalonia bugs.
/// </summary>
internal static class PseudoClassesExtensionsWorkaround {
	/// <summary>
	/// Applies a "Set" method implementation.
	/// </summary>
	/// <param name="classes">The classes.</param>
	/// <param name="name">The name.</param>
	/// <param name="value">The value.</param>
	public static void SetWorkaround(this global::Avalonia.Controls.IPseudoClasses classes, string name, bool value) {
		// Gives an ArgumentNullException rather than a NullReferenceException when the extension
		// is called on a null instance.
		if (classes == null)
			throw new ArgumentNullException(nameof(classes));

		// Maps the flag to add or remove, so callers need no branch of their own.
		if (value)
			classes.Add(name);
		else
			classes.Remove(name);
	}
}
