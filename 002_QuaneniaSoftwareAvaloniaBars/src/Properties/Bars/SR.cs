using System.Resources;
using QuaneniaSoftware.Localization;
namespace QuaneniaSoftware.Properties.Bars {
	/// <summary>Provides a collection of string value names and corresponding default values for use with the localization library.  This class should not be modified by the user.</summary>
	public sealed class SR : SRBase {
		
		/// <summary>
		/// The constructor is private, so every caller goes through the static methods, which share
		/// the one Instance. Each of them passes name.ToString() as the key, so resource entries
		/// must be named by that text.
		/// </summary>
		private SR() {}
		/// <summary>
		/// This is created on the first access to Instance. Because it is volatile, each read sees
		/// the latest stored reference.
		/// </summary>
		private static volatile SR instance;
		
		/// <summary>Gets the singleton instance.</summary>
		private static SR Instance { get { return instance ?? (instance = new SR()); } }
		
		/// <summary>Clears the collection of custom strings.</summary>
		public static void ClearCustomStrings() { Instance.ClearCustomStringsCore(); }
		
		/// <summary>Returns a value indicating if a custom value has been set for the string name value.</summary>
		/// <param name="name">The string name.</param>
		/// <returns><see langword="true" /> if a custom value has been set; otherwise, <see langword="false" />.</returns>
		public static bool ContainsCustomString(SRName name) { return Instance.ContainsCustomStringCore(name.ToString()); }
		
		/// <summary>Gets the custom value set for a string key.</summary>
		/// <param name="name">The string name.</param>
		/// <returns>The custom string value.</returns>
		public static string GetCustomString(SRName name) { return Instance.GetCustomStringCore(name.ToString()); }
		
		/// <summary>Gets the localized string with the specified name and value insertion parameters, guaranteed not to be <see langword="null" />.</summary>
		/// <param name="name">The string name.</param>
		/// <param name="args">An array of objects to insert into the resource string.</param>
		/// <returns>The value of the string resource localized for the current culture.</returns>
		public static string GetString(SRName name, params object[] args) { return Instance.GetStringCore(name.ToString(), args); }
		
		/// <summary>Removes a custom string value.</summary>
		/// <param name="name">The string name.</param>
		public static void RemoveCustomString(SRName name) { Instance.RemoveCustomStringCore(name.ToString()); }
		
		/// <summary>Sets a custom string value.</summary>
		/// <param name="name">The string name.</param>
		/// <param name="value">The custom value to set.</param>
		public static void SetCustomString(SRName name, string value) { Instance.SetCustomStringCore(name.ToString(), value); }
		
		/// <summary>Gets a value indicating the base name of the resource strings that contains the resources for the current provider.</summary>
		/// <value>The <see cref="T:System.Resources.ResourceManager" /> instance that provides strings for the current provider.</value>
		public override global::System.Resources.ResourceManager ResourceManager {
			// This returns the shared manager from the Resources class, so SR and the Resources
			// properties read the same resource set, built on first access.
			get { return QuaneniaSoftware.Properties.Bars.Resources.ResourceManager; }
		}
	}
}
