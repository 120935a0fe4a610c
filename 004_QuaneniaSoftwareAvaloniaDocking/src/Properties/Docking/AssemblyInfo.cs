namespace QuaneniaSoftware.Properties.Docking;

/// <summary>
/// Provides assembly information for the Docking assembly.
/// </summary>
public sealed class AssemblyInfo : UIAssemblyInfoBase
{
	private static AssemblyInfo? instance;

	private AssemblyInfo() { }

	/// <summary>
	/// Gets the singleton <see cref="AssemblyInfo"/> instance.
	/// </summary>
	public static AssemblyInfo Instance => instance ??= new AssemblyInfo();

	/// <summary>
	/// Gets the product ID for the assembly.
	/// </summary>
	public override int ProductId => 1026;
}
