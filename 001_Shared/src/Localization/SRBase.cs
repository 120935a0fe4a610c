using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;

namespace QuaneniaSoftware.Localization;

/// <summary>
/// Provides the base class for the localized strings of a product, where custom strings set at run time win over the resources.
/// </summary>
public abstract class SRBase
{
	private readonly ConcurrentDictionary<string, string> customStrings = new();

	/// <summary>
	/// Gets the resource manager that provides the default strings.
	/// </summary>
	public abstract ResourceManager ResourceManager { get; }

	/// <summary>Clears the collection of custom strings.</summary>
	protected void ClearCustomStringsCore() => customStrings.Clear();

	/// <summary>Returns whether a custom value has been set for the string name.</summary>
	protected bool ContainsCustomStringCore(string name) => customStrings.ContainsKey(name);

	/// <summary>Gets the custom value set for the string name, or <c>null</c>.</summary>
	protected string? GetCustomStringCore(string name) => customStrings.TryGetValue(name, out var value) ? value : null;

	/// <summary>
	/// Gets the string with the specified name (the custom value if one is set, else the resource for the current UI culture,
	/// else the name itself), with the arguments inserted.
	/// </summary>
	protected string GetStringCore(string name, object[] args)
	{
		var value = this.GetCustomStringCore(name) ?? this.ResourceManager.GetString(name) ?? name;
		return args.Length == 0 ? value : string.Format(CultureInfo.CurrentCulture, value, args);
	}

	/// <summary>Removes the custom value of the string name.</summary>
	protected void RemoveCustomStringCore(string name) => customStrings.TryRemove(name, out _);

	/// <summary>Sets a custom value for the string name.</summary>
	protected void SetCustomStringCore(string name, string value) => customStrings[name] = value;
}
