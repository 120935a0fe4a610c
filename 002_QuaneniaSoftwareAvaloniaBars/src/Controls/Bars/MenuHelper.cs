using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
    /// <summary>
    /// Represents a static access point for common creation of menu flyouts and menu items.
    /// </summary>
    internal abstract class MenuHelper {
        /// <summary>
        /// Creates a new <see cref="BarMenuFlyout"/> instance that is configured for use in bar controls.
        /// </summary>
        public static BarMenuFlyout CreateBarMenuFlyout(Primitives.IRootBarControl rootBarControl, PlacementMode? placementMode = null) {
            var menuFlyout = new BarMenuFlyout();
            // A null placement leaves the flyout's own default placement in effect. Only an
            // explicit value overrides it.
            if (placementMode != null)
                menuFlyout.Placement = placementMode.Value;
            // The flyout stores the root bar control as an attached value rather than holding it
            // as a field.
            BarControlService.SetRootBarControl(menuFlyout, rootBarControl);
            return menuFlyout;
        }

        /// <summary>
        /// Creates a new <see cref="BarMenuHeading"/> instance.
        /// </summary>
        /// <param name="headingText">The label of the <see cref="BarMenuHeading"/>.</param>
        public static BarMenuHeading CreateBarMenuHeading(string headingText) {
            var item = new BarMenuHeading(headingText);
            // Set AllowContextMenu to false so that no default control menu show for this item
            BarControlService.SetAllowContextMenu(item, false);
            return item;
        }

        /// <summary>
        /// Creates a new BarMenuItem instance..
        /// </summary>
        public static BarMenuItem CreateBarMenuItem(string key, string label, ICommand command = null, object commandParameter = null, bool? isChecked = null) {
            var item = new BarMenuItem(label);

            // A null or empty key leaves Key at its default, so callers may pass either to mean
            // "no key".
            if (!string.IsNullOrEmpty(key))
                item.Key = key;

            // The parameter is assigned before the command. An item that queries CanExecute when
            // Command is set then already sees the parameter.
            if (commandParameter != null)
                item.CommandParameter = commandParameter;

            if (command != null)
                item.Command = command;

            // A null value leaves IsChecked at its default. Only an explicit true or false is
            // applied.
            if (isChecked != null)
                item.IsChecked = isChecked.Value;

            // Set AllowContextMenu to false so that no default control menu show for this item
            BarControlService.SetAllowContextMenu(item, false);

            return item;
        }

        /// <summary>
        /// Creates a new <see cref="BarMenuSeparator"/> instance.
        /// </summary>
        public static BarMenuSeparator CreateBarMenuSeparator() {
            var item = new BarMenuSeparator();
            // Set AllowContextMenu to false so that no default control menu show for this item
            BarControlService.SetAllowContextMenu(item, false);
            return item;
        }

        /// <summary>
        /// Looks on the ancestry of the visual tree and returns a suitable context menu target.
        /// </summary>
        public static Control FindContextMenuTarget(global::Avalonia.Visual obj) {
            // Walks up the visual tree. Null means a control blocked context menus or the root was
            // passed without finding a target.
            while (obj != null) {

                // Stop when a control does not permit a context menu
                if (!BarControlService.GetAllowContextMenu(obj))
                    return null;

                // Return the source element of the header
                if (obj is Primitives.ExternalHeaderPresenter headerPresenter)
                    return headerPresenter.SourceElement;

                // This handles the ribbon group in a special way
                if (obj is RibbonGroup ribbonRoup) {
                    // A ribbon group is returned as soon as it is reached, before the
                    // template-part check below.
                    return ribbonRoup;
                }

                // Make sure that the control (note: ExternalHeaderPresenter was checked earlier)
                // is not part of a ContentPresenter assigned to a header
                // (a helper whose logical parent is a template part, e.g. a Viewbox's container, counts as a part too)
                if (obj.TemplatedParent == null && (obj as global::Avalonia.StyledElement)?.Parent?.TemplatedParent == null) {
                    // This point is reached only for a control that is neither created by a
                    // template nor logically parented by a template part.
                    var contentPresenter = obj.GetVisualParent() as global::Avalonia.Controls.Presenters.ContentPresenter;
                    // For content hosted in a ContentPresenter, the walk jumps to the presenter's
                    // logical parent. The move-up step then continues from that parent's visual
                    // parent, so the parent itself is never tested.
                    if (contentPresenter != null)
                        obj = contentPresenter.Parent as global::Avalonia.Visual;
                    else {
                        // This handles the gallery item in a special way because its parent in the logic tree
                        // is the gallery and not the actually root ribbon control
                        var closestGalleryItem = obj.FindAncestorOfType<BarGalleryItem>(includeSelf: false);
                        // Inside a gallery item, the gallery item takes precedence over the inner
                        // control.
                        if (closestGalleryItem != null)
                            return closestGalleryItem;

                        // A visual that is not a Control yields null here and ends the search.
                        return obj as Control;
                    }
                }

                // Move up the tree
                obj = obj?.GetVisualParent();
            }

            return null;
        }
    }
}
