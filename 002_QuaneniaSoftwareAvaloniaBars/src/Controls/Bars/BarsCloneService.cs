/*
 * Adapts a base clone service so that bar controls can be copied into Avalonia menu items and
 * back. CreateCloneCore lets the base build each clone and then reshapes some results. A gallery
 * host becomes a menu item filled with cloned above-items, a cloned gallery and cloned
 * below-items, and toggle buttons become checkbox menu items. While properties are copied,
 * IsTransferableProperty drops layout, root and animation properties, and
 * ResolveTargetAvaloniaProperty maps a source property to a differently named target property.
 * TransferAvaloniaProperty then converts icon values between a bare image and an Image control.
 * The same options object is passed through every nested clone call, and its CloneType is switched
 * and restored around the gallery clone.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// Implements an <see cref="ICloneService"/> specifically for the bars framework.
	/// </summary>
	public class BarsCloneService : CloneServiceBase {

		/// <inheritdoc />
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected override object? CreateCloneCore(object original, CloneOptions? options, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type defaultType) {
			// Defaulting the options lets the nested calls below read and temporarily change
			// CloneType without null checks.
			options ??= new CloneOptions();

			// The base builds the clone for every input, and everything after this only adjusts
			// what it produced.
			var result = base.CreateCloneCore(original, options, defaultType);

			// Clone a BarMenuGalleryHostBase as a BarMenuItem that hosts a BarMenuGallery
			if ((original is BarMenuGalleryHostBase source) && (result is BarMenuItem menuItem1)) {
				// Avalonia does not allow adding to Items while ItemsSource is set, and the Items
				// collection is filled below with cloned children.
				menuItem1.ItemsSource = null;
				menuItem1.ItemTemplate = null;

				// Create the gallery
				var originalCloneType = options.CloneType;
				// Forcing CloneType makes the base clone the same host a second time, this time as
				// a BarMenuGallery. The caller's value is restored right after so that the item
				// clones below use it.
				options.CloneType = typeof(BarMenuGallery);
				var newRoot = base.CreateCloneCore(original, options, null) as BarMenuGallery;
				options.CloneType = originalCloneType;

				// Transfer gallery properties
				if (newRoot is not null) {
					// Max menu column count is copied here only when the source has not explicitly
					// assigned it, and it is set at local priority so the gallery still gets the
					// host's current value. The target property comes from the gallery mapping in
					// ResolveTargetAvaloniaProperty.
					var galleryProperties = new AvaloniaProperty[] { BarMenuGalleryHostBase.MaxMenuColumnCountProperty };
					foreach (var sourceProperty in galleryProperties) {
						if (!IsPropertyExplicitlyAssigned(source, sourceProperty)) {
							var targetProperty = ResolveTargetAvaloniaProperty(source, newRoot, sourceProperty);
							if (targetProperty is not null)
								newRoot.SetValue(targetProperty, source.GetValue(sourceProperty), BindingPriority.LocalValue);
						}
					}
				}

				// Transfer items above the gallery
				if (source.AboveMenuItems is not null) {
					// Only Visual items are cloned, other item types are skipped, and any clone
					// that comes back null is dropped.
					foreach (var item in source.AboveMenuItems.OfType<global::Avalonia.Visual>()) {
						var newItem = base.CreateCloneCore(item, options, null);
						if (newItem is not null)
							menuItem1.Items.Add(newItem);
					}
				}

				// The order of the adds sets the menu order: above-items, then the gallery, then
				// below-items.
				if (newRoot is not null)
					menuItem1.Items.Add(newRoot);

				// Transfer items below the gallery
				if (source.BelowMenuItems is not null) {
					// Below-items follow the same rules as above-items: only Visual items are
					// cloned, and null clones are left out.
					var items = source.BelowMenuItems.OfType<global::Avalonia.Visual>();
					foreach (var item in items) {
						var newItem = base.CreateCloneCore(item, options, null);
						if (newItem is not null)
							menuItem1.Items.Add(newItem);
					}
				}
				// Returning here keeps the toggle conversion below from applying to a gallery
				// host.
				return result;
			}

			// Clone a BarToggleButton-derived or ToggleButton-derived object as a checkable MenuItem
			if ((original is BarToggleButton) || (original is ToggleButton)) {
				// The check is made on the original's type, but only a result that is an Avalonia
				// MenuItem is changed; any other result is returned as built.
				if (result is global::Avalonia.Controls.MenuItem menuItem2) {
					menuItem2.ToggleType = MenuItemToggleType.CheckBox;
				}
			}

			return result;
		}

		/// <inheritdoc />
		protected override bool IsTransferableProperty(object source, object target, AvaloniaProperty property) {
#pragma warning disable AVP1003
			// These properties are never copied. The last three are matched by name rather than by
			// identifier, and returning false here skips the base check.
			if ((property == Ribbon.LayoutModeProperty) ||
				(property == BarControlService.RootBarControlProperty) ||
				(property == BarControlService.HasLabelProperty) ||
				(property == ExternalHeaderPresenter.ExternalHeaderPresenterProperty) ||
				(property == ExternalHeaderPresenter.SourceElementProperty) ||
				(property == BarControlService.VariantSizeProperty) ||
				(property.Name == "CurrentAnimatedBounds") ||
				(property.Name == "TargetBounds") ||
				(property.Name == "AnimationRunner"))
				return false;
#pragma warning restore AVP1003

			// All other properties are left to the base rule.
			return base.IsTransferableProperty(source, target, property);
		}

		/// <inheritdoc />
		protected override AvaloniaProperty? ResolveTargetAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty) {
			// Local method that determines if an item is one of the Quanenia ribbon component types that will be transformed
			bool IsTransformableRibbonControl(object item) => (item is BarButton) || (item is BarPopupButton) || (item is BarMenuItem);

			// The family test decides the direction of the mapping. For example, cloning an
			// Avalonia MenuItem with Header "Open" into a BarButton maps Header to LabelProperty,
			// so the button's label becomes "Open".
			bool isSourceRibbonControl, isTargetRibbonControl;
			isSourceRibbonControl = IsTransformableRibbonControl(source);
			isTargetRibbonControl = IsTransformableRibbonControl(target);

			if (!isSourceRibbonControl && isTargetRibbonControl) {
				// Transfer Avalonia MenuItem properties to Quanenia ribbon control properties
				if ((sourceProperty == HeaderedItemsControl.HeaderProperty) && (source.GetValue(HeaderedItemsControl.HeaderProperty) is string)) {
					// A non-string header falls through to the general rules below.
					return BarControlService.LabelProperty;
				}
				else if ((sourceProperty == global::Avalonia.Controls.MenuItem.IconProperty) 
					&& (source.GetValue(global::Avalonia.Controls.MenuItem.IconProperty) is global::Avalonia.Controls.Image image)
					&& (image.Source is not null)) {
					// An icon is mapped only when it is an Image with a non-null Source;
					// TransferAvaloniaProperty later unwraps that Source.
					return BarControlService.SmallIconProperty;
				}
			}
			else if (isSourceRibbonControl && !isTargetRibbonControl && (target is global::Avalonia.Controls.MenuItem)) {
				// Transfer Quanenia ribbon control properties to Avalonia MenuItem
				if (sourceProperty == BarControlService.LabelProperty) {
					// The reverse direction applies only when the target is an Avalonia MenuItem
					// itself.
					return HeaderedItemsControl.HeaderProperty;
				}
				else if (sourceProperty == BarControlService.SmallIconProperty) {
					return global::Avalonia.Controls.MenuItem.IconProperty;
				}
			}

			// Transfer input gestures
			if ((sourceProperty == global::Avalonia.Controls.MenuItem.InputGestureProperty) && !(target is global::Avalonia.Controls.MenuItem)) {
				// The gesture and checked mappings depend only on whether the target is an
				// Avalonia MenuItem, not on the source's control family.
				return BarControlService.InputGestureProperty;
			}
			if ((sourceProperty == BarControlService.InputGestureProperty) && (target is global::Avalonia.Controls.MenuItem)) {
				return global::Avalonia.Controls.MenuItem.InputGestureProperty;
			}

			// Transfer checked states
			if ((sourceProperty == global::Avalonia.Controls.MenuItem.IsCheckedProperty) && !(target is global::Avalonia.Controls.MenuItem)) {
				return BarControlService.IsCheckedProperty;
			}
			if ((sourceProperty == BarControlService.IsCheckedProperty) && (target is global::Avalonia.Controls.MenuItem)) {
				return global::Avalonia.Controls.MenuItem.IsCheckedProperty;
			}

			// A null result means the property has no target and is not copied.
			if (target is BarMenuItem) {
				// Do not transfer ContentControl content to a BarMenuItem
				if ((source is global::Avalonia.Controls.ContentControl) && (sourceProperty == global::Avalonia.Controls.ContentControl.ContentProperty)) {
					return null;
				}
			}
			else if ((target is BarMenuGallery) && (source is BarMenuGalleryHostBase)) {
				// Transfer BarMenuGalleryHostBase properties to BarMenuGallery
				if (sourceProperty == BarMenuGalleryHostBase.AreSurroundingSeparatorsAllowedOnMenuProperty) {
					// Each host setting whose name ends in OnMenu or starts with Menu maps to the
					// gallery property without that part. For example, CanFilterOnMenu becomes
					// CanFilter and MaxMenuColumnCount becomes MaxColumnCount.
					return BarMenuGallery.AreSurroundingSeparatorsAllowedProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.CanCategorizeOnMenuProperty) {
					return BarMenuGallery.CanCategorizeProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.CanFilterOnMenuProperty) {
					return BarMenuGallery.CanFilterProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.CategoryHeaderTemplateProperty) {
					return BarMenuGallery.CategoryHeaderTemplateProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.HasCategoryHeadersOnMenuProperty) {
					return BarMenuGallery.HasCategoryHeadersProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.ItemTemplateSelectorProperty) {
					return BarMenuGallery.ItemTemplateSelectorProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.MaxMenuColumnCountProperty) {
					return BarMenuGallery.MaxColumnCountProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.MinMenuColumnCountProperty) {
					return BarMenuGallery.MinColumnCountProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.MenuResizeModeProperty) {
					return BarMenuGallery.ResizeModeProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.SelectedFilterCategoryProperty) {
					return BarMenuGallery.SelectedFilterCategoryProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.UseMenuItemAppearanceProperty) {
					return BarMenuGallery.UseMenuItemAppearanceProperty;
				}
				else if (sourceProperty == BarMenuGalleryHostBase.UseMenuItemIndentProperty) {
					return BarMenuGallery.UseMenuItemIndentProperty;
				}
			}

			// Any property not matched above goes to the base resolution.
			return base.ResolveTargetAvaloniaProperty(source, target, sourceProperty);
		}

		/// <inheritdoc />
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected override void TransferAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty, AvaloniaProperty targetProperty) {
			// Values the base reports as not cloneable skip both conversions and go straight to
			// the base transfer.
			if (CanCloneAvaloniaPropertyValue(source, sourceProperty)) {
				if (sourceProperty.OwnerType == typeof(BarControlService)) {
					// SmallIcon holds an IImage, but a MenuItem icon here is expected as a
					// control, so the image is wrapped in a new Image control.
					if ((sourceProperty == BarControlService.SmallIconProperty) &&
						(targetProperty == global::Avalonia.Controls.MenuItem.IconProperty) &&
						(source.GetValue(sourceProperty) is global::Avalonia.Media.IImage iImage)) {
						var image = new global::Avalonia.Controls.Image() {
							Source = iImage
						};
						target.SetValue(targetProperty, image, BindingPriority.LocalValue);
						// Returning here stops the base transfer from writing the raw IImage over
						// the wrapped control.
						return;
					}
				}
				else if (sourceProperty.OwnerType == typeof(global::Avalonia.Controls.MenuItem)) {
					// This is the reverse of the conversion above: the Image control is unwrapped
					// to its Source for SmallIcon.
					if ((sourceProperty == global::Avalonia.Controls.MenuItem.IconProperty) &&
						(targetProperty == BarControlService.SmallIconProperty) &&
						source.GetValue(sourceProperty) is global::Avalonia.Controls.Image image) {
						// An Image whose Source is null is not unwrapped; it falls through to the
						// base transfer.
						if (image.Source != null) {
							target.SetValue(targetProperty, image.Source, BindingPriority.LocalValue);
							return;
						}
					}
				}
			}

			// Every other property, and any conversion case whose value did not match, is copied
			// by the base.
			base.TransferAvaloniaProperty(source, target, sourceProperty, targetProperty);
		}

	}

}
