namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System.Collections.Generic;
using global::Avalonia;
using global::Avalonia.Media;
using global::Avalonia.Metadata;

/// <summary>
/// Represents a set of <see cref="SizeVariant"/> definitions.
/// </summary>
public class VariantSet : VariantBase, IVariantSet {
	/// <summary>
	/// Identifies the <see cref="SizeVariants"/> property.
	/// </summary>
	public static readonly StyledProperty<SizeVariantCollection> SizeVariantsProperty =
		AvaloniaProperty.Register<VariantSet, SizeVariantCollection>(nameof(SizeVariants));

	/// <summary>
	/// Initializes a new instance of the <see cref="VariantSet"/> class.
	/// </summary>
	public VariantSet() {
		// Each instance gets its own collection; a registered default would be one object shared
		// by every set.
		this.SizeVariants = new SizeVariantCollection();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="VariantSet"/> class.
	/// </summary>
	/// <param name="variants">The <see cref="SizeVariant"/> instances to add to the set.</param>
	public VariantSet(IEnumerable<SizeVariant> variants) : this() {
		// A null sequence leaves the set empty instead of throwing.
		if (variants != null) {
			foreach (var variant in variants)
				this.SizeVariants.Add(variant);
		}
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="VariantSet"/> class.
	/// </summary>
	/// <param name="variants">The <see cref="SizeVariant"/> instances to add to the set.</param>
	public VariantSet(params SizeVariant[] variants) : this((IEnumerable<SizeVariant>)variants) {
	}

	/// <summary>
	/// Gets the <see cref="ISizeVariant"/> instances in the set as a read-only collection.
	/// </summary>
	IEnumerable<ISizeVariant> IVariantSet.SizeVariants => this.SizeVariants;

	/// <summary>
	/// Gets or sets the collection of <see cref="SizeVariant"/> items.
	/// </summary>
	[Content]
	public SizeVariantCollection SizeVariants {
		// The content attribute makes child elements in markup land in this collection. The
		// interface view returns whatever is stored here, including a replacement collection.
		get => GetValue(SizeVariantsProperty);
		set => SetValue(SizeVariantsProperty, value);
	}
}
