using System;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides data about events initiated by a <see cref="KeyTipService.KeyTipInvokedEvent"/>.
/// </summary>
public class KeyTipInvokedEventArgs : RoutedEventArgs {

	// Fields
	private bool canRestoreFocus;
	private Action popScopeAction;
	private InputElement targetScope;

	/// <summary>
	/// Initializes a new instance of the <see cref="KeyTipInvokedEventArgs"/> class.
	/// </summary>
	public KeyTipInvokedEventArgs()
		: base() {

		// Ties these arguments to KeyTipInvokedEvent, so they can be raised without setting the
		// event again.
		RoutedEvent = KeyTipService.KeyTipInvokedEvent;
	}

	/// <summary>
	/// Gets or sets a value indicating whether focus can be restored to the element that was focused before the KeyTip was invoked.
	/// </summary>
	public bool CanRestoreFocus {
		// Starts false unless a handler sets it.
		get => canRestoreFocus;
		set => canRestoreFocus = value;
	}

	/// <summary>
	/// Gets or sets the delegate for invokving a command for the target KeyTip.
	/// </summary>
	public Action PopScopeAction {
		get => popScopeAction;
		set => popScopeAction = value;
	}

	/// <summary>
	/// Gets or sets the the target <see cref="InputElement"/> of the KeyTip.
	/// </summary>
	public InputElement TargetScope {
		get => targetScope;
		set => targetScope = value;
	}

}
