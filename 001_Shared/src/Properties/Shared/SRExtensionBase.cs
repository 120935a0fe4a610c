using System;
using Avalonia.Markup.Xaml;

namespace QuaneniaSoftware.Properties.Shared;

/// <summary>
/// Provides the base class for the markup extensions that reference the localized strings of a product (<c>{SR Name}</c>).
/// </summary>
/// <typeparam name="TName">The type of the string names.</typeparam>
public abstract class SRExtensionBase<TName> : MarkupExtension
{
	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	protected SRExtensionBase() { }

	/// <summary>
	/// Initializes a new instance of the class with the string name.
	/// </summary>
	protected SRExtensionBase(TName name) => this.Name = name;

	/// <summary>
	/// Gets or sets the name of the string.
	/// </summary>
	public abstract TName Name { get; set; }

	/// <summary>
	/// Returns the localized string.
	/// </summary>
	public abstract string ProvideValue();

	/// <inheritdoc/>
	public override object ProvideValue(IServiceProvider serviceProvider) => this.ProvideValue();
}
