using System.Resources;
using QuaneniaSoftware.Localization;

namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Provides the localized strings of the Fundamentals assembly.
/// </summary>
public sealed class SR : SRBase
{
	private static readonly SR Instance = new();
	private static readonly ResourceManager resourceManager = new("QuaneniaSoftware.Properties.Fundamentals.Resources", typeof(SR).Assembly);

	private SR() { }

	/// <summary>
	/// Gets the localized string with the specified name and value insertion parameters, guaranteed not to be <see langword="null" />.
	/// </summary>
	/// <param name="name">The string name.</param>
	/// <param name="args">An array of objects to insert into the resource string.</param>
	/// <returns>The value of the string resource localized for the current culture.</returns>
	public static string GetString(SRName name, params object[] args) => Instance.GetStringCore(name.ToString(), args);

	/// <inheritdoc/>
	public override ResourceManager ResourceManager => resourceManager;
}
