using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies a base implementation of an <see cref="ICloneService"/>.
/// </summary>
public abstract class CloneServiceBase : ICloneService {

	/// <summary>
	/// Initializes a new instance of the <see cref="CloneServiceBase"/> class.
	/// </summary>
	public CloneServiceBase() {
	}

	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	private void RunTransferAvaloniaProperty(AvaloniaObject originalObject, AvaloniaObject clonedObject, AvaloniaProperty sourceAvaloniaProperty) {
		// The remap may return null, and the transfer treats that as "skip".
		var targetAvaloniaProperty = this.ResolveTargetAvaloniaProperty(originalObject, clonedObject, sourceAvaloniaProperty);
		this.TransferAvaloniaProperty(originalObject, clonedObject, sourceAvaloniaProperty, targetAvaloniaProperty);
	}

	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	private void RunTransferProperty(object? original, object? clone, PropertyDescriptor sourceProperty) {
		// A null result means the target type doesn't carry this property, and the transfer then
		// does nothing.
		var targetProperty = this.ResolveTargetProperty(original, clone, sourceProperty);
		this.TransferProperty(original, clone, sourceProperty, targetProperty);
	}

	/// <summary>
	/// Determines whether the <see cref="AvaloniaProperty"/> value can be cloned.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/>.</param>
	/// <param name="property">The source <see cref="AvaloniaProperty"/>.</param>
	/// <returns>
	/// <see langword="true"/> if the <see cref="AvaloniaProperty"/> value can be cloned; otherwise, <see langword="false"/>.
	/// </returns>
	protected virtual bool CanCloneAvaloniaPropertyValue(AvaloniaObject source, AvaloniaProperty property) {
		// Direct property values can't be cloned
		if (property.IsDirect)
			return false;

		// Verify the value was set locally
		return this.IsPropertyExplicitlyAssigned(source, property);
	}

	/// <inheritdoc/>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public object? CreateClone(object? original)
		=> this.CreateCloneCore(original, null, null);

	/// <inheritdoc/>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public object? CreateClone(object? original, CloneOptions options)
		=> this.CreateCloneCore(original, options, null);

	/// <inheritdoc/>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public T? CreateClone<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] T>(object? original)
		where T : class
		=> this.CreateCloneCore(original, null, typeof(T)) as T;

	/// <inheritdoc/>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	public T? CreateClone<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] T>(object? original, CloneOptions options)
		where T : class
		=> this.CreateCloneCore(original, options, typeof(T)) as T;

	/// <inheritdoc/>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	protected virtual object? CreateCloneCore(object? original, CloneOptions? options, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type? defaultType) {
		// Null options become defaults here, so the rest of the method never sees null options.
		options ??= new CloneOptions();

		// An ICloneable wins over property cloning, even for visuals, unless
		// IgnoreCloneableObjects is set. In that case the object falls through to the Visual
		// check.
		if (original is ICloneable cloneable) {
			if (!options.IgnoreCloneableObjects)
				return cloneable.Clone();
		}

		// Only visuals are cloned through their properties
		if (original is not Visual)
			return options.UseOriginalObjectWhenCloneUnavailable ? original : null;

		// Create the clone instance
		var clone = this.CreateInstance(original, options, defaultType);

		AvaloniaProperty[]? clonableAvaloniaProperties = null;
		// Avalonia properties are only copied when both objects are AvaloniaObjects. The pattern
		// match also covers a null clone.
		if (original is AvaloniaObject originalAvaloniaObject && clone is AvaloniaObject cloneAvaloniaObject) {
			// Get a list of clonable AvaloniaProperty objects
			var objectAvaloniaProperties = this.GetAvaloniaProperties(originalAvaloniaObject);
			// An override may return null, which leaves no Avalonia properties to copy or to skip
			// by name.
			if (objectAvaloniaProperties is not null)
				clonableAvaloniaProperties = objectAvaloniaProperties.ToArray();

			// Iterate through the clonable Avalonia properties
			if (clonableAvaloniaProperties is not null) {
				// The properties are materialized once, because the same array is searched again
				// in the CLR property loop.
				foreach (var clonableAvaloniaProperty in clonableAvaloniaProperties) {
					// The pattern variables pick the AvaloniaProperty overload of
					// IsTransferableProperty.
					if (this.IsTransferableProperty(original, cloneAvaloniaObject, clonableAvaloniaProperty))
						this.RunTransferAvaloniaProperty(originalAvaloniaObject, cloneAvaloniaObject, clonableAvaloniaProperty);
				}
			}
		}

		// Verify a valid clone was created
		if (clone is null)
			return null;

		// Get a list of clonable PropertyDescriptor objects
		PropertyDescriptor[]? clonableProperties = null;
		var objectProperties = this.GetProperties(original);
		if (objectProperties is not null)
			clonableProperties = objectProperties.ToArray();

		// Iterate through the clonable properties
		if (clonableProperties is null || clonableProperties.Length == 0)
			return clone;

		// A CLR property is skipped when any collected Avalonia property, attached ones included,
		// has the same name. This stops a wrapper property from being copied a second time. When
		// the clone isn't an AvaloniaObject, the list stays null and every CLR property goes
		// through this loop.
		foreach (var clonableProperty in clonableProperties) {
			// Skip properties that are backed by an Avalonia property
			if (clonableAvaloniaProperties is not null && clonableAvaloniaProperties.Any(x => x.Name == clonableProperty.Name))
				continue;

			// The PropertyDescriptor overload is chosen here.
			if (this.IsTransferableProperty(original, clonableProperty))
				this.RunTransferProperty(original, clone, clonableProperty);
		}
		return clone;
	}

	/// <summary>
	/// Creates the instance to use for cloning based on the specified options.
	/// </summary>
	/// <param name="original">The original object to clone.</param>
	/// <param name="options">
	/// The <see cref="CloneOptions"/> which specify how the object should be cloned.
	/// This may be <see langword="null"/> to use the default options.
	/// </param>
	/// <param name="defaultType">The default <see langword="class"/> type to use when the <see cref="CloneOptions.CloneType"/> isn't specified.</param>
	/// <returns>An instance to use for cloning, or <see langword="null"/> if none could be created.</returns>
	protected virtual object? CreateInstance(object original, CloneOptions? options, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type? defaultType) {
		// Create the base clone instance
		object? result = options?.InstanceFactory?.Invoke();

		// The order is InstanceFactory, then CloneType, then the generic type argument, then the
		// original's own type. Activator needs a public parameterless constructor. With
		// CreateClone<T>, the result is null when the created object isn't a T.
		if (result is null) {
			// Resolve the type
			var type = options?.CloneType ?? defaultType ?? original?.GetType();
			if (type is not null)
				result = Activator.CreateInstance(type);
		}

		return result;
	}

	/// <summary>
	/// Returns a collection of <see cref="AvaloniaProperty"/> objects to use for cloning.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/> to iterate for <see cref="AvaloniaProperty"/> objects.</param>
	/// <returns>A collection of <see cref="AvaloniaProperty"/> objects.</returns>
	protected virtual IEnumerable<AvaloniaProperty> GetAvaloniaProperties(AvaloniaObject source) {
		// Instance properties come first and attached properties for the type come second, which
		// is the order they are transferred in.
		foreach (var avaloniaProperty in AvaloniaPropertyRegistry.Instance.GetRegistered(source))
			yield return avaloniaProperty;

		foreach (var avaloniaProperty in AvaloniaPropertyRegistry.Instance.GetRegisteredAttached(source.GetType()))
			yield return avaloniaProperty;
	}

	/// <summary>
	/// Returns a collection of <see cref="PropertyDescriptor"/> objects to use for cloning.
	/// </summary>
	/// <param name="source">The source object to iterate for <see cref="PropertyDescriptor"/> objects.</param>
	/// <returns>A collection of <see cref="PropertyDescriptor"/> objects.</returns>
	[RequiresUnreferencedCode("PropertyDescriptor's PropertyType cannot be statically discovered.")]
	protected virtual IEnumerable<PropertyDescriptor> GetProperties(object? source)
		=> TypeDescriptor.GetProperties(source!).OfType<PropertyDescriptor>();

	/// <summary>
	/// Determines whether the <see cref="AvaloniaProperty"/> value is explicitly assigned.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/>.</param>
	/// <param name="property">The source <see cref="AvaloniaProperty"/>.</param>
	/// <returns>
	/// <see langword="true"/> if the <see cref="AvaloniaProperty"/> value is explicitly assigned; otherwise, <see langword="false"/>.
	/// </returns>
	protected virtual bool IsPropertyExplicitlyAssigned(AvaloniaObject source, AvaloniaProperty property) {
		// Only values that are set are copied. GetBaseValue ignores animated values, and returns
		// UnsetValue for default and inherited values.
		return source.GetBaseValue(property) is not UnsetValueType;
	}

	/// <summary>
	/// Determines whether the <see cref="AvaloniaProperty"/> can be transfered.
	/// </summary>
	/// <param name="source">The source object.</param>
	/// <param name="target">The target object.</param>
	/// <param name="property">The <see cref="AvaloniaProperty"/> to verify.</param>
	/// <returns>
	/// <see langword="true"/> if the <see cref="AvaloniaProperty"/> can be transfered; otherwise, <see langword="false"/>.
	/// </returns>
	protected virtual bool IsTransferableProperty(object source, object target, AvaloniaProperty property) {
		// UserControl and Window properties
		if (source is UserControl || source is Window) {
			// The content of a UserControl or Window is never copied.
			if (ReferenceEquals(property, ContentControl.ContentProperty))
				return false;
		}

		// ComboBox/ComboBoxItem property filtering
		if (ReferenceEquals(property, ComboBox.IsDropDownOpenProperty))
			return false;

		// Validation property filtering
		if (ReferenceEquals(property, DataValidationErrors.ErrorsProperty))
			return false;

		// Remove keyboard focus where applicable of child controls (i.e. ComboBox inside menu)
		if (ReferenceEquals(property, KeyboardNavigation.TabIndexProperty) ||
			ReferenceEquals(property, KeyboardNavigation.TabOnceActiveElementProperty))
			return false;

		// MenuItem property filtering
		if (ReferenceEquals(property, MenuItem.IsSubMenuOpenProperty))
			return false;

		// Theme property filtering
		if (ReferenceEquals(property, ThemeProperties.CopyClassesFromProperty))
			return false;

		// Everything else can transfer when both objects are of the same type
		if (source.GetType() == target.GetType())
			return true;

		// ContentControl properties
		if (ReferenceEquals(property, ContentControl.HorizontalContentAlignmentProperty) ||
			ReferenceEquals(property, ContentControl.VerticalContentAlignmentProperty))
			return false;

		// Avalonia specific property filtering
		if (ReferenceEquals(property, Layoutable.HeightProperty) ||
			ReferenceEquals(property, Layoutable.HorizontalAlignmentProperty) ||
			ReferenceEquals(property, Layoutable.MarginProperty) ||
			ReferenceEquals(property, Layoutable.MaxHeightProperty) ||
			ReferenceEquals(property, Layoutable.MaxWidthProperty) ||
			ReferenceEquals(property, Layoutable.MinHeightProperty) ||
			ReferenceEquals(property, Layoutable.MinWidthProperty) ||
			ReferenceEquals(property, Layoutable.VerticalAlignmentProperty) ||
			ReferenceEquals(property, Layoutable.WidthProperty) ||
			ReferenceEquals(property, StyledElement.ThemeProperty))
			return false;

		// TemplatedControl properties
		if (ReferenceEquals(property, TemplatedControl.BackgroundProperty) ||
			ReferenceEquals(property, TemplatedControl.BorderBrushProperty) ||
			ReferenceEquals(property, TemplatedControl.BorderThicknessProperty) ||
			ReferenceEquals(property, TemplatedControl.CornerRadiusProperty) ||
			ReferenceEquals(property, TemplatedControl.ForegroundProperty) ||
			ReferenceEquals(property, TemplatedControl.FontFamilyProperty) ||
			ReferenceEquals(property, TemplatedControl.FontFeaturesProperty) ||
			ReferenceEquals(property, TemplatedControl.FontSizeProperty) ||
			ReferenceEquals(property, TemplatedControl.FontStretchProperty) ||
			ReferenceEquals(property, TemplatedControl.FontStyleProperty) ||
			ReferenceEquals(property, TemplatedControl.FontWeightProperty) ||
			ReferenceEquals(property, TemplatedControl.PaddingProperty) ||
			ReferenceEquals(property, TemplatedControl.TemplateProperty))
			return false;

		// Theme properties
		if (ReferenceEquals(property, ThemeProperties.IsAnimationEnabledProperty))
			return false;

		// Visual properties
		if (ReferenceEquals(property, Visual.OpacityMaskProperty) ||
			ReferenceEquals(property, Visual.OpacityProperty) ||
			ReferenceEquals(property, Visual.ZIndexProperty))
			return false;

		// Everything else can transfer
		return true;
	}

	/// <summary>
	/// Determines whether the <see cref="PropertyDescriptor"/> can be transfered.
	/// </summary>
	/// <param name="source">The source object.</param>
	/// <param name="property">The <see cref="PropertyDescriptor"/> to verify.</param>
	/// <returns>
	/// <see langword="true"/> if the <see cref="PropertyDescriptor"/> can be transfered; otherwise, <see langword="false"/>.
	/// </returns>
	protected virtual bool IsTransferableProperty(object source, PropertyDescriptor property) {
		// ItemsControl property filtering where collection-based property is used in favor of ItemSource
		if (source is ItemsControl itemsControl) {
			// When ItemsSource is set, Items only mirrors it, so it is copied only when
			// ItemsSource is null.
			if (property.Name == "Items" && typeof(ItemCollection).IsAssignableFrom(property.PropertyType)) {
				return itemsControl.ItemsSource is null;    // Only clone if ItemsSource isn't being used
			}
		}

		// StyledElement property filtering
		if (source is StyledElement) {
			if (property.Name == "Resources")
				return false;
		}

		// Everything else can transfer
		return true;
	}

	/// <summary>
	/// Resolves the target <see cref="AvaloniaProperty"/> to transfer.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/>.</param>
	/// <param name="target">The target <see cref="AvaloniaObject"/>.</param>
	/// <param name="sourceProperty">The source <see cref="AvaloniaProperty"/>.</param>
	/// <returns>The <see cref="AvaloniaProperty"/> to transfer to.</returns>
	protected virtual AvaloniaProperty? ResolveTargetAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty) {
		// No need to remap when the target is compatible with the source
		if (source.GetType().IsAssignableFrom(target.GetType()))
			return sourceProperty;

		// Remap the command related properties for buttons and menu items
		if (sourceProperty.Name == Button.CommandProperty.Name) {
			// Command, CommandParameter and IsChecked are matched by name, from any source type.
			// If the target is neither type listed, the source property falls through unchanged.
			if (target is Button)
				return Button.CommandProperty;

			if (target is MenuItem)
				return MenuItem.CommandProperty;
		}
		else if (sourceProperty.Name == Button.CommandParameterProperty.Name) {
			if (target is Button)
				return Button.CommandParameterProperty;

			if (target is MenuItem)
				return MenuItem.CommandParameterProperty;
		}
		else if (sourceProperty.Name == ToggleButton.IsCheckedProperty.Name) {
			if (target is ToggleButton)
				return ToggleButton.IsCheckedProperty;

			if (target is MenuItem)
				return MenuItem.IsCheckedProperty;
		}

		// Remap the ContentProperty for menu items
		if (target is MenuItem) {
			// A content control mapped onto a MenuItem sends its Content to Icon when it is an
			// Image, and to Header otherwise.
			if (source is ContentControl contentControl && ReferenceEquals(sourceProperty, ContentControl.ContentProperty)) {
				// If the Content is an Image, set the corresponding Icon property instead
				if (contentControl.Content is Image)
					return MenuItem.IconProperty;
				else
					return HeaderedItemsControl.HeaderProperty;
			}
		}

		// Otherwise, no need to remap
		return sourceProperty;
	}

	/// <summary>
	/// Resolves the target <see cref="PropertyDescriptor"/> to transfer.
	/// </summary>
	/// <param name="source">The source object.</param>
	/// <param name="target">The target object.</param>
	/// <param name="sourceProperty">The source <see cref="PropertyDescriptor"/>.</param>
	/// <returns>The <see cref="PropertyDescriptor"/> to transfer to.</returns>
	protected virtual PropertyDescriptor? ResolveTargetProperty(object? source, object? target, PropertyDescriptor sourceProperty) {
		// A descriptor is only reused when the target derives from its declaring type. The target
		// is never null here, because CreateCloneCore returns before this point when the clone is
		// null.
		if (sourceProperty.ComponentType.IsAssignableFrom(target!.GetType()))
			return sourceProperty;

		// A null target descriptor makes TransferProperty do nothing.
		return null;
	}

	/// <summary>
	/// Transfers the specified <see cref="AvaloniaProperty"/> from the source object the target object.
	/// </summary>
	/// <param name="source">The source <see cref="AvaloniaObject"/>.</param>
	/// <param name="target">The target <see cref="AvaloniaObject"/>.</param>
	/// <param name="sourceProperty">The source <see cref="AvaloniaProperty"/>.</param>
	/// <param name="targetProperty">The target <see cref="AvaloniaProperty"/>.</param>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	protected virtual void TransferAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty, AvaloniaProperty? targetProperty) {
		// These guards are for overrides and other callers, because the base flow already passes
		// non-null values.
		if (source is null)
			throw new ArgumentNullException(nameof(source));
		if (target is null)
			throw new ArgumentNullException(nameof(target));
		if (sourceProperty is null)
			throw new ArgumentNullException(nameof(sourceProperty));

		// Direct properties and unset values stop here, before the target property is even looked
		// at.
		if (!this.CanCloneAvaloniaPropertyValue(source, sourceProperty))
			return;

		// A null target, from a failed remap, or a read-only one means nothing is written.
		if (targetProperty is null || targetProperty.IsReadOnly)
			return;

		var property = source.GetValue(sourceProperty);
		// A value that points back at the source itself is redirected to the clone, so the clone
		// refers to itself instead of starting an endless clone of the original.
		Object? value = property == source ? target : this.CreateClone(property);

		// Values are written at style priority, so a local value set on the clone later, or by the
		// caller, still overrides anything copied here.
		target.SetValue(targetProperty, value, BindingPriority.Style);
	}

	/// <summary>
	/// Transfers the source object's <see cref="PropertyDescriptor"/> to the target object.
	/// </summary>
	/// <param name="source">The source object.</param>
	/// <param name="target">The target object.</param>
	/// <param name="sourcePropertyDescriptor">The source <see cref="PropertyDescriptor"/>.</param>
	/// <param name="targetPropertyDescriptor">The target <see cref="PropertyDescriptor"/>.</param>
	[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
	protected virtual void TransferProperty(object? source, object? target, PropertyDescriptor? sourcePropertyDescriptor, PropertyDescriptor? targetPropertyDescriptor) {
		// This happens when the target type doesn't derive from the property's declaring type.
		if (targetPropertyDescriptor is null)
			return;

		// Check for a ContentAttribute
		if (targetPropertyDescriptor.Attributes.OfType<ContentAttribute>().Any()) {
			// Check to see if the target PropertyDescriptor has a content attribute, and draw from that
			var sourceList = sourcePropertyDescriptor?.GetValue(source) as IList;
			// Content lists are filled item by item, and each item is cloned and appended to
			// whatever the target already holds. A value that isn't an IList falls through to the
			// setter path below.
			if (sourceList is not null) {
				// Get the target list so it can be transferred
				var targetList = targetPropertyDescriptor.GetValue(target) as IList;
				if (targetList is not null) {
					if (!targetList.IsReadOnly) {
						// Transfer over all items possible
						foreach (var item in sourceList) {
							// The item may come back null, and that null is added as well.
							var clone = this.CreateClone(item);
							targetList.Add(clone);
						}
					}
					// This returns even when the target list is read-only, so a content list is
					// never replaced through the setter.
					return;
				}
			}
		}

		// Check if both source & target are StyledElements as a special case
		if (source is StyledElement sourceStyledElement && target is StyledElement targetStyledElement) {
			// Copy classes
			if (sourcePropertyDescriptor?.Name == nameof(StyledElement.Classes) && targetPropertyDescriptor.Name == nameof(StyledElement.Classes)) {
				// Add all classes except the meta-classes
				targetStyledElement.Classes.AddRange(sourceStyledElement.Classes.Where(x => !x.StartsWith(":")));
				// Classes is filled in place and appended to, not replaced. Names starting with
				// ":" are pseudo-classes and are left out.
				return;
			}
		}

		// Get the source and target values and transfer it over
		if (!targetPropertyDescriptor.IsReadOnly) {
			// This setter path is reached only after the content-list and Classes special cases
			// have declined.
			var property = sourcePropertyDescriptor?.GetValue(source);

			// Each value is cloned with the default options. What a value that is neither
			// ICloneable nor a Visual turns into depends on UseOriginalObjectWhenCloneUnavailable.
			var value = this.CreateClone(property);
			targetPropertyDescriptor.SetValue(target, value);
		}
	}
}
