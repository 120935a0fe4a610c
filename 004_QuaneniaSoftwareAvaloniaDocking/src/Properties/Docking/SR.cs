using System.Resources;
using QuaneniaSoftware.Localization;

namespace QuaneniaSoftware.Properties.Docking;

/// <summary>The Docking strings: defaults from the embedded resources; custom strings set at run time win.</summary>
public sealed class SR : SRBase
{
	private static readonly ResourceManager Manager = new("QuaneniaSoftware.Properties.Docking.Resources", typeof(SR).Assembly);
	private static SR instance;

	private SR() { }

	private static SR Instance => instance ??= new SR();

	/// <inheritdoc />
	public override ResourceManager ResourceManager => Manager;

	/// <summary>Returns the string with the name, formatted with the arguments.</summary>
	public static string GetString(SRName name, params object[] args) => Instance.GetStringCore(name.ToString(), args);

	/// <summary>Sets a custom string value.</summary>
	public static void SetCustomString(SRName name, string value) => Instance.SetCustomStringCore(name.ToString(), value);
}
