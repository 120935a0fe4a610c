namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Automation.Peers;
    using global::Avalonia;
    using global::Avalonia.Interactivity;
    using global::Avalonia.Automation.Peers;
    using global::Avalonia.Controls;
    using global::Avalonia.Threading;

    /// <summary>
    /// Represents the button used to show a menu of available tabs when the <see cref="RibbonTabItem" /> has overflow tabs available which are not visible due to insufficient space.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class RibbonTabItemOverflowButton : BarPopupButtonBase {
        /// <summary>
        /// Initializes the <see cref="RibbonTabItemOverflowButton"/> class.
        /// </summary>
        /// <remarks>
        /// The overflow menu item host property is overridden to default to <c>true</c>.
        /// </remarks>
        static RibbonTabItemOverflowButton()
        {
            // Overflow button is an overflow menu item host by default.
            BarControlService.IsOverflowMenuItemHostProperty.OverrideDefaultValue<RibbonTabItemOverflowButton>(true);
            ScreenTipService.ConfigureScreenTipProperties<RibbonTabItemOverflowButton>();
            KeyTipTextProperty.OverrideDefaultValue<RibbonTabItemOverflowButton>("00");
        }

        /// <summary>
        /// Gets the ribbon.
        /// </summary>
        /// <value>The ribbon.</value>
        private Ribbon? Ribbon
            => BarControlService.GetRootBarControl(this) as Ribbon;

        /// <summary>
        /// Gets the associated context that contains this item.
        /// </summary>
        /// <value>The associated <see cref="RibbonTabItem" />.</value>
        internal RibbonTabItem? Owner
            => this.TemplatedParent as RibbonTabItem;

        /// <summary>
        /// Called when this menu is closed.
        /// </summary>
        /// <param name="e">A <see cref="RoutedEventArgs" /> that contains the event data.</param>
        protected override void OnClosed(RoutedEventArgs e) {
            // Dispose of event handlers outside of the closed event
            var bindings = Interlocked.Exchange(ref this.menuBindings, null);
            // Exchange takes the list exactly once, so a repeated close finds null and nothing is
            // disposed twice. Disposal is queued on the UI dispatcher so handlers are not removed
            // while the closed event is still running.
            if (bindings != null)
                _ = Dispatcher.UIThread.InvokeAsync(() => DisposeBindings(bindings));

            base.OnClosed(e);
        }

        /// <summary>
        /// Creates an <see cref="AutomationPeer" /> for this control.
        /// </summary>
        /// <returns>An <see cref="AutomationPeer" /> for this control.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
            => new RibbonTabItemOverflowButtonAutomationPeer(this);

        /// <summary>
        /// Called when a <see cref="KeyTipOpeningEventArgs" /> event occurs for a child input element.
        /// </summary>
        /// <param name="e">A <see cref="KeyTipOpeningEventArgs" /> that contains the event data.</param>
        protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
            // Only this button's own key tip is positioned. Key tips routed up from child elements
            // are left to their own handlers.
            if (e.Source != this)
                return;

            e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
            e.Handled = true;
        }

        /// <summary>
        /// Called when this menu is opening.
        /// </summary>
        /// <param name="e">A <see cref="CancelRoutedEventArgs" /> that contains the event data.</param>
        protected override void OnOpening(CancelRoutedEventArgs e) {
            base.OnOpening(e);

            // Skips menu setup when the opening was handled, which includes a cancel by the base
            // or a handler.
            if (e is not { Handled: true }) {
                // With no Ribbon root this yields null, so the exchange below still clears and
                // disposes the previous cycle's list.
                var bindings = this.Ribbon?.InitializeRibbonTabItemOverflowButtonMenu(this);

                // Dispose of event handlers from previous cycle
                DisposeBindings(Interlocked.Exchange(ref this.menuBindings, bindings));
            }
        }


        /// <summary>
        /// Accepts a null list and null entries.
        /// </summary>
        private static void DisposeBindings(List<IDisposable>? bindings) {
            if (bindings != null) {
                foreach (var binding in bindings)
                    binding?.Dispose();
            }
        }
        
        /// <summary>
        /// The list of disposables.
        /// </summary>
        /// <value>The list of disposables.</value>
        private List<IDisposable>? menuBindings;
    }
}
