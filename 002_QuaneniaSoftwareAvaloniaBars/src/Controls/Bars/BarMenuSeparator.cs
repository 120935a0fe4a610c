using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>
    /// Represents a control that separates items within menu controls.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class BarMenuSeparator : global::Avalonia.Controls.Separator
    {
        /// <summary>
        /// Initializes layout dependency-based and property value inheritance-based properties.
        /// </summary>
        static BarMenuSeparator()
        {
            // Makes every instance, and subclasses that don't override it again, report
            // IsMenuControl as true by default, without setting it per instance; a locally set
            // value still wins.
            BarControlService.IsMenuControlProperty.OverrideDefaultValue(typeof(BarMenuSeparator), true);
        }

        /// <summary>
        /// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
        /// </summary>
        /// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies this type's own peer in place of the one the base separator would create.
            return new Automation.Peers.BarMenuSeparatorAutomationPeer(this);
        }
    }
}
