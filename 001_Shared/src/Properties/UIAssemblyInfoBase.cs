using System.Collections.Concurrent;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.Properties;

/// <summary>
/// Provides the base class for the assembly information of a UI product.
/// </summary>
public abstract class UIAssemblyInfoBase
{
	private static readonly ConcurrentDictionary<int, bool> unlicensedUseReports = new();
	private static readonly Logger logger = Logger.Get(LogCategories.Controls, typeof(UIAssemblyInfoBase), nameof(UIAssemblyInfoBase));

	/// <summary>
	/// Gets the product ID for the assembly.
	/// </summary>
	public abstract int ProductId { get; }

	/// <summary>
	/// Validates the licence of the product for an object that uses it.
	/// </summary>
	/// <param name="instance">The object that uses the product.</param>
	/// <remarks>
	/// No licence is ever found, since there is no licence store: the unlicensed use is reported once per product
	/// as a warning, and the object goes on working.
	/// </remarks>
	public void ValidateLicense(object instance)
	{
		if (unlicensedUseReports.TryAdd(this.ProductId, true))
			logger.LogWarning("No licence was found for product {0} ({1}), used by {2}.", this.ProductId, this.GetType().Assembly.GetName().Name, instance.GetType().Name);
	}

	/// <summary>
	/// Returns whether the unlicensed use of the product with the specified ID has been reported.
	/// </summary>
	internal static bool IsUnlicensedUseReported(int productId) => unlicensedUseReports.ContainsKey(productId);
}
