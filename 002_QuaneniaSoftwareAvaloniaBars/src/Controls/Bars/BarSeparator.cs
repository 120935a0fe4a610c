using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
    /// <summary>
    /// Represents a control that separates items within tool bars.
    /// </summary>
    [PseudoClasses(":horizontal", ":vertical")]
    public class BarSeparator : global::Avalonia.Controls.Separator
    {
        /// <summary>
        /// Initializes layout dependency-based and property value inheritance-based properties.
        /// </summary>
        static BarSeparator()
        {
            BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarSeparator>(true);

            BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarSeparator>((x, e) => x.OnItemLayoutOrientationChanged());
        }

        public BarSeparator()
        {
            this.OnItemLayoutOrientationChanged();
        }

        private void OnItemLayoutOrientationChanged()
        {
            var isVertical = BarControlService.GetItemLayoutOrientation(this) == global::Avalonia.Layout.Orientation.Vertical;
            this.PseudoClasses.SetWorkaround(":vertical", isVertical);
            this.PseudoClasses.SetWorkaround(":horizontal", !isVertical);
        }

        /// <summary>
        /// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
        /// </summary>
        /// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Automation.Peers.BarSeparatorAutomationPeer(this);
        }
    }
}
