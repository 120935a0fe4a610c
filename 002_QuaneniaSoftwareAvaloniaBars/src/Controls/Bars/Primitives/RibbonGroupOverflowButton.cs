using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a button that triggers the display of an overflow popup.
/// </summary>
[ToolboxItem(false)]
public class RibbonGroupOverflowButton : BarPopupButtonBase {
	/// <summary>
	/// Bindings created for the overflow menu when it opens. They are disposed on close or on the
	/// next open, and always taken out with Interlocked.Exchange so that each list is disposed only
	/// once.
	/// </summary>
	private List<IDisposable>? popupDataContextBindings;

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGroupOverflowButton"/> class.
	/// </summary>
	static RibbonGroupOverflowButton() {
		// Override default values
		BarControlService.IsOverflowMenuItemHostProperty.OverrideDefaultValue<RibbonGroupOverflowButton>(true);

		// Configure dependency properties
		ScreenTipService.ConfigureScreenTipProperties<RibbonGroupOverflowButton>();
	}

	/// <summary>
	/// Disposes the specified bindings.
	/// </summary>
	/// <param name="bindings">The bindings to dispose.</param>
	private static void DisposeBindings(List<IDisposable>? bindings) {
		if (bindings != null) {
			// Null entries are skipped, so the list may hold gaps.
			foreach (var binding in bindings)
				binding?.Dispose();
		}
	}

	/// <summary>
	/// Gets the <see cref="RibbonGroup"/> that owns this <see cref="RibbonGroupOverflowButton"/>.
	/// </summary>
	/// <value>The owner.</value>
	internal RibbonGroup? Owner => TemplatedParent as RibbonGroup;

	/// <summary>
	/// Gets a reference to the ribbon.
	/// </summary>
	/// <value>A reference to the ribbon.</value>
	private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

	/// <summary>
	/// Called after the popup control is closed.
	/// </summary>
	/// <param name="e">Additional arguments describing the event.</param>
	protected override void OnClosed(RoutedEventArgs e) {
		// Dispose bindings after popup finishes closing
		var bindings = Interlocked.Exchange(ref popupDataContextBindings, null);
		// Disposal is queued on the UI dispatcher so the bindings stay alive until the popup has
		// finished closing. The field is already cleared, so a reopen in the meantime builds a
		// fresh list.
		if (bindings != null)
			_ = Dispatcher.UIThread.InvokeAsync(() => DisposeBindings(bindings));

		// Call base
		base.OnClosed(e);
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the <see cref="RibbonGroupOverflowButton"/> type.
	/// </summary>
	/// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupOverflowButtonAutomationPeer(this);

	/// <summary>
	/// Handles when the key tip provider begins opening.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> describing the event.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		// Only key tips for this button itself are positioned. Ones routed from other sources are
		// left unhandled.
		if (e.Source == this) {
			// Position the key tip below and to the right of center
			e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter;
			e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
			e.Handled = true;
		}
	}

	/// <summary>
	/// Called before the <see cref="Popup"/> property/control is displayed.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected override void OnOpening(CancelRoutedEventArgs e) {
		// Call base
		base.OnOpening(e);

		// When a handler has marked opening as handled, the menu is not initialized. A null
		// argument counts as proceeding.
		if (e == null || !e.Handled) {
			// Dispose any existing data context bindings
			DisposeBindings(Interlocked.Exchange(ref popupDataContextBindings, null));

			// Forward initialize
			if (Ribbon is Ribbon ribbon)
				popupDataContextBindings = ribbon.InitializeRibbonGroupOverflowButtonMenu(this);
		}
	}
}
