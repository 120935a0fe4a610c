using System.Reflection;

namespace QuaneniaSoftware;

/// <summary>
/// Provides extension methods for <see cref="Assembly"/>.
/// </summary>
internal static class AssemblyExtensions
{
	/// <summary>
	/// Returns the title of the assembly from its <see cref="AssemblyTitleAttribute"/>, or <c>null</c> if it has none.
	/// </summary>
	public static string? GetTitleMetadata(this Assembly assembly) => assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
}
