using System;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls {
	
	/// <summary>Provides workaround methods for the <see cref="IPseudoClasses" />.</summary>
	internal static class PseudoClassesExtensionsWorkaround {
		
		#region Public Methods
		
		/// <summary>Tries to add the specified <see cref="IPseudoClasses" />.</summary>
		/// <param name="classes">The <see cref="IPseudoClasses" />.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">The value indicating if the pseudo-class is active.</param>
		public static void SetWorkaround(this IPseudoClasses classes, string name, bool value) {
			// Only classes is checked here; name is handed unchanged to Add or Remove.
			if (classes == null) throw new ArgumentNullException(nameof(classes));
			// One call both sets and clears the pseudo-class, with value choosing between Add and
			// Remove.
			if (value) classes.Add(name);
			else classes.Remove(name);
		}
		
		#endregion
	}
}
