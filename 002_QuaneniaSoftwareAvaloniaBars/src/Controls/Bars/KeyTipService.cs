using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Manages behavior associated with bar controls that support KeyTips.
/// </summary>
public class KeyTipService {

	/// <summary>
	/// The logger may be null, so every logging scope below is opened with a null-conditional call.
	/// </summary>
	private static readonly Logger? log = LoggerFactory.DefaultInstance.CreateLogger(typeof(KeyTipService));

	/// <summary>
	/// Identifies the KeyTipInvoked routed event.
	/// </summary>
	public static readonly RoutedEvent<KeyTipInvokedEventArgs> KeyTipInvokedEvent = RoutedEvent.Register<KeyTipInvokedEventArgs>("KeyTipInvoked", RoutingStrategies.Bubble, typeof(KeyTipService));

	/// <summary>
	/// Identifies the KeyTipOpening routed event.
	/// </summary>
	public static readonly RoutedEvent<KeyTipOpeningEventArgs> KeyTipOpeningEvent = RoutedEvent.Register<KeyTipOpeningEventArgs>("KeyTipOpening", RoutingStrategies.Bubble, typeof(KeyTipService));

	//
	// Attached Properties
	//
	/// <summary>
	/// Identifies the AlternateRootKeyTipScopeContainer attached property.
	/// </summary>
	public static readonly AttachedProperty<Control?> AlternateRootKeyTipScopeContainerProperty = AvaloniaProperty.RegisterAttached<Visual, Control?>("AlternateRootKeyTipScopeContainer", typeof(KeyTipService));

	/// <summary>
	/// Identifies the IsActiveRootKeyTipScope attached property.
	/// </summary>
	private static readonly AttachedProperty<bool> IsActiveRootKeyTipScopeProperty = AvaloniaProperty.RegisterAttached<Visual, bool>("IsActiveRootKeyTipScope", typeof(KeyTipService), defaultValue: false, coerce: null);

	/// <summary>
	/// Identifies the IsKeyTipBoundary attached property.
	/// </summary>
	public static readonly AttachedProperty<bool> IsKeyTipBoundaryProperty = AvaloniaProperty.RegisterAttached<Visual, bool>("IsKeyTipBoundary", typeof(KeyTipService), defaultValue: false, coerce: null);

	/// <summary>
	/// Identifies the IsRootKeyTipScope attached property.
	/// </summary>
	public static readonly AttachedProperty<bool> IsRootKeyTipScopeProperty = AvaloniaProperty.RegisterAttached<Visual, bool>("IsRootKeyTipScope", typeof(KeyTipService), defaultValue: false, coerce: null);

	/// <summary>
	/// Identifies the KeyTipText attached property.
	/// </summary>
	public static readonly AttachedProperty<string> KeyTipTextProperty = AvaloniaProperty.RegisterAttached<Visual, string>("KeyTipText", typeof(KeyTipService), defaultValue: string.Empty, coerce: CoerceKeyTipTextPropertyValue, validate: ValidateKeyTipTextPropertyValue);

	/// <summary>
	/// This setting is static and shared by all threads. The service instance, in contrast, is per
	/// thread.
	/// </summary>
	private static KeyTipModeShortcuts allowedKeyTipModeShortcuts = KeyTipModeShortcuts.All;

	/// <summary>
	/// Gets or sets which KeyTip mode shortcuts are allowed.
	/// </summary>
	/// <value>The allowed KeyTip mode shortcuts</value>
	public static KeyTipModeShortcuts AllowedKeyTipModeShortcuts {
		get => allowedKeyTipModeShortcuts;
		set => allowedKeyTipModeShortcuts = value;
	}

	/// <summary>
	/// There is one service per thread, created lazily by Current, so each UI thread keeps its own
	/// scope stack and key state.
	/// </summary>
	[ThreadStatic]
	private static KeyTipService? instance;

	private IDictionary<string, KeyTipItem>? keyTipItemDictionary;
	private Window? window;
	private KeyTipModeShortcuts ignoredKeyUpShortcut;
	private KeyTipModeShortcuts pendingShortcut;
	private string? typedText;

	private readonly List<WeakReference<TopLevel>> attachedTopLevels = [];
	private readonly List<WeakReference<InputElement>> rootScopeElements = [];
	private readonly Stack<KeyTipScopeItem> scopeStack = new();

	/// <summary>
	/// The states of KeyTip mode.
	/// </summary>
	private enum KeyTipModeState {
		Inactive,
		Pending,
		Active,
	}

	/// <summary>
	/// Initializes the <see cref="KeyTipService"/> type.
	/// </summary>
	static KeyTipService() {
		// Class handlers are registered once for all controls. IsRootKeyTipScope changes feed into
		// IsActiveRootKeyTipScope, which maintains rootScopeElements.
		IsActiveRootKeyTipScopeProperty.Changed.AddClassHandler<Control>(IsActiveRootKeyTipScopeProperty_Changed);
		IsRootKeyTipScopeProperty.Changed.AddClassHandler<Control>(IsRootKeyTipScopeProperty_Changed);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="KeyTipService"/> class.
	/// </summary>
	public KeyTipService() {
	}

	/// <summary>
	/// Gets the AlternateRootKeyTipScopeContainer attached property value for an object.
	/// </summary>
	/// <param name="obj">The object for which to retrieve the attached property</param>
	/// <returns>The attached value</returns>
	internal static Control? GetAlternateRootKeyTipScopeContainer(AvaloniaObject obj) => obj.GetValue(AlternateRootKeyTipScopeContainerProperty);

	/// <summary>
	/// Sets the AlternateRootKeyTipScopeContainer attached property value for an object.
	/// </summary>
	/// <param name="obj">The object for which to set the attached property.</param>
	/// <param name="value">The property value to set.</param>
	internal static void SetAlternateRootKeyTipScopeContainer(AvaloniaObject obj, Control? value) => obj.SetValue(AlternateRootKeyTipScopeContainerProperty, value);

	/// <summary>
	/// Gets the singleton instance for the current thread.
	/// </summary>
	/// <value>The singleton instance.</value>
	internal static KeyTipService Current => instance ??= new KeyTipService();

	/// <summary>
	/// Gets whether any root KeyTip scope elements are registered.
	/// </summary>
	private static bool HasRootScopeElements => Current.rootScopeElements.Any();

	/// <summary>
	/// Gets the current state of KeyTip mode.
	/// </summary>
	private KeyTipModeState ModeState {
		// Pending takes precedence over Active. While a shortcut is pending, the stack already
		// holds a scope, but its KeyTips are not shown yet.
		get {
			if (this.pendingShortcut != KeyTipModeShortcuts.None)
				return KeyTipModeState.Pending;

			return this.scopeStack.Any() ? KeyTipModeState.Active : KeyTipModeState.Inactive;
		}
	}

	/// <summary>
	/// Used when the mode must end without moving focus back to the main focus scope.
	/// </summary>
	internal void EnsureKeyTipModeStopped() {
		if (this.ModeState != KeyTipModeState.Inactive)
			this.StopKeyTipMode(restoreFocus: false);
	}

	/// <summary>
	/// Attaches to the events of the window that hosts the KeyTips, detaching from any prior window.
	/// </summary>
	/// <param name="newWindow">The window, or <see langword="null"/> to only detach.</param>
	private void AttachToWindow(Window? newWindow) {
		// Returning early keeps the handlers from being subscribed twice to the same window.
		if (this.window == newWindow)
			return;

		if (this.window != null) {
			this.window.Deactivated -= this.Window_Changed;
			this.window.PositionChanged -= this.Window_Changed;
			this.window.SizeChanged -= this.Window_Changed;
		}

		this.window = newWindow;

		if (this.window != null) {
			this.window.Deactivated += this.Window_Changed;
			this.window.PositionChanged += this.Window_Changed;
			this.window.SizeChanged += this.Window_Changed;
		}
	}

	/// <summary>
	/// Coerces the <see cref="KeyTipTextProperty"/> attached property value for an object.
	/// </summary>
	/// <param name="obj">The object whose attached property to coerce.</param>
	/// <param name="value">The value to coerce.</param>
	/// <returns>The coerced attached value</returns>
	internal static string CoerceKeyTipTextPropertyValue(AvaloniaObject obj, string value) {
		return TryCoerceKeyTipTextPropertyValue(obj, value, true, out string? coercedValue) ? coercedValue! : value;
	}

	private bool ContainsScope(Visual visual) => this.scopeStack.Any(i => i.ScopeOwnerObject.Equals(visual));

	/// <summary>
	/// Gets the KeyTip items whose text starts with the typed text.
	/// </summary>
	/// <param name="text">The new typed text.</param>
	/// <returns>The KeyTip items whose text starts with the typed text.</returns>
	private IList<KeyTipItem>? GetMatchingKeyTipItems(string text) {
		List<KeyTipItem>? results = null;
		if (this.keyTipItemDictionary != null) {
			foreach (KeyTipItem item in this.keyTipItemDictionary.Values) {
				if (item.StartsWith(text)) {
					results ??= [];
					results.Add(item);
				}
			}
		}

		return results;
	}

	/// <summary>
	/// Collects the topmost visible descendants that have KeyTip text. It does not descend into an
	/// element that has text, into a boundary element, or into a hidden subtree.
	/// </summary>
	private static void GetVisibleDescendantStartingPointElements(Visual? parentObject, IList<InputElement> results) {
		// Validate
		if (parentObject == null)
			return;

		// Handle Ribbon external ToolBar host when present
		if (parentObject is Ribbon ribbon)
			GetVisibleDescendantStartingPointElements(ribbon.ExternalQuickAccessToolBarHost, results);

		foreach (Visual visual in parentObject.GetVisualChildren()) {
			if (visual is InputElement inputElement && inputElement.IsEffectivelyVisible) {
				if (HasKeyTipText(inputElement))
					results.Add(inputElement);
				else if (!GetIsKeyTipBoundary(inputElement))
					GetVisibleDescendantStartingPointElements(inputElement, results);
			}
		}
	}

	/// <summary>
	/// Gets the <see cref="KeyTipModeShortcuts"/> indicated by the <see cref="KeyEventArgs"/>.
	/// </summary>
	private static KeyTipModeShortcuts GetAllowedKeyTipModeShortcuts(KeyEventArgs args) {
		Key key = args.Key;
		if (key != Key.F10 && key != Key.LeftAlt && key != Key.RightAlt)
			return KeyTipModeShortcuts.None;

		// Shift or Ctrl disqualifies the shortcut. Alt is not checked, because pressing Alt itself
		// reports the Alt modifier.
		if (args.KeyModifiers.HasFlag(KeyModifiers.Shift) || args.KeyModifiers.HasFlag(KeyModifiers.Control))
			return KeyTipModeShortcuts.None;

		switch (key) {
			case Key.F10:
				return KeyTipModeShortcuts.F10;
			case Key.LeftAlt:
				return KeyTipModeShortcuts.LeftAlt;
			case Key.RightAlt:
				return KeyTipModeShortcuts.RightAlt;
			default:
				return KeyTipModeShortcuts.None;
		}
	}

	/// <summary>
	/// isIndirect is true when the source was inside a popup and the lookup followed the popup to
	/// its host.
	/// </summary>
	private static Control? FindRootKeyTipScopeContainerAncestor(Control? target, out bool isIndirect) {
		isIndirect = false;
		if (target == null)
			return null;

		Control? rootControl = GetTopLevelWithValidScope(target, out isIndirect);
		if (rootControl == null)
			return null;

		// Check for root scope container defined on the TopLevel
		return GetAlternateRootKeyTipScopeContainer(rootControl) ?? rootControl;
	}

	/// <summary>
	/// Gets the <see cref="TopLevel"/> for the target to use as a root KeyTip scope, following popups to their host.
	/// </summary>
	/// <param name="target">The target control.</param>
	/// <param name="isIndirect">Set to whether a popup was followed to its host.</param>
	/// <returns>The <see cref="TopLevel"/>, if any.</returns>
	private static Control? GetTopLevelWithValidScope(Control target, out bool isIndirect) {
		isIndirect = false;

		TopLevel? topLevel = TopLevel.GetTopLevel(target);
		// Walks up through nested popups. If a host has no TopLevel, the walk stops at the popup's
		// own TopLevel.
		while (topLevel is IPopupHost && topLevel is IHostedVisualTreeRoot hostedVisualTreeRoot) {
			isIndirect = true;

			TopLevel? hostTopLevel = TopLevel.GetTopLevel(hostedVisualTreeRoot.Host);
			if (hostTopLevel == null)
				break;

			topLevel = hostTopLevel;
		}

		return topLevel;
	}

	private static bool HasKeyTipText(AvaloniaObject obj) => !string.IsNullOrEmpty(GetKeyTipText(obj));

	/// <summary>
	/// Hides and clears the KeyTip items.
	/// </summary>
	private void ClearKeyTipScopes() {
		if (this.keyTipItemDictionary == null)
			return;

		foreach (KeyTipItem item in this.keyTipItemDictionary.Values)
			item.Hide();

		this.keyTipItemDictionary = null;
	}

	/// <summary>
	/// Hides and removes the KeyTip items whose text does not start with the typed text.
	/// </summary>
	/// <param name="text">The typed text.</param>
	private void FilterKeyTipItems(string text) {
		if (this.keyTipItemDictionary == null)
			return;

		// Iterates over a snapshot so entries can be removed during the loop.
		foreach (KeyValuePair<string, KeyTipItem> pair in this.keyTipItemDictionary.ToArray()) {
			if (pair.Value.StartsWith(text))
				continue;

			this.keyTipItemDictionary.Remove(pair.Key);
			pair.Value.Hide();
		}

		// An empty dictionary is stored as null, which matches the state after ClearKeyTipScopes.
		if (this.keyTipItemDictionary.Count == 0)
			this.keyTipItemDictionary = null;
	}

	private static void SetIsActiveRootKeyTipScope(AvaloniaObject obj, bool value) => obj.SetValue(IsActiveRootKeyTipScopeProperty, value);

	/// <summary>
	/// Gets whether the shortcut activates KeyTip mode immediately instead of after its key is released.
	/// </summary>
	/// <param name="allowedKeyTipModeShortcut">The KeyTip mode shortcut.</param>
	/// <returns>
	/// <see langword="true"/> if KeyTip mode is activated immediately; otherwise, <see langword="false"/>.
	/// </returns>
	private static bool DoesIndicateControlOnlyKeyShortcut(KeyTipModeShortcuts allowedKeyTipModeShortcut) => allowedKeyTipModeShortcut == KeyTipModeShortcuts.F10;

	/// <summary>
	/// Gets a value indicating whether the shortcut is allowed.
	/// </summary>
	/// <param name="allowedKeyTipModeShortcut">The KeyTip mode shortcut.</param>
	/// <returns>
	/// <see langword="true"/> if the shortcut is allowed; otherwise, <see langword="false"/>.
	/// </returns>
	private static bool IsShortcutAllowed(KeyTipModeShortcuts allowedKeyTipModeShortcut) => AllowedKeyTipModeShortcuts.HasFlag(allowedKeyTipModeShortcut);

	/// <summary>
	/// Called when the IsActiveRootKeyTipScope attached property value is changed.
	/// </summary>
	/// <param name="obj">The object whose value changed.</param>
	/// <param name="e">The event arguments.</param>
	private static void IsActiveRootKeyTipScopeProperty_Changed(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		// Dead references and any existing entry for this object are removed first, so re-adding
		// keeps the list free of duplicates.
		List<WeakReference<InputElement>> rootScopeElements = Current.rootScopeElements;
		for (int a = rootScopeElements.Count - 1; a >= 0; a--) {
			if (!rootScopeElements[a].TryGetTarget(out InputElement? inputElement) || inputElement == obj)
				rootScopeElements.RemoveAt(a);
		}

		if (e.NewValue is true && obj is InputElement newInputElement)
			rootScopeElements.Add(new WeakReference<InputElement>(newInputElement));

		// Input handlers follow the set of TopLevels that host active root scopes.
		Current.UpdateAttachedTopLevels();
	}

	/// <summary>
	/// Called when the IsRootKeyTipScope attached property value is changed.
	/// </summary>
	/// <param name="obj">The object whose value changed.</param>
	/// <param name="e">The event arguments.</param>
	private static void IsRootKeyTipScopeProperty_Changed(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is Control control)
			UpdateIsActiveRootKeyTipScope(control);
	}

	/// <summary>
	/// Called when the hosting window is deactivated, moved or resized.
	/// </summary>
	/// <param name="sender">The event source.</param>
	/// <param name="e">The arguments.</param>
	private void Window_Changed(object? sender, EventArgs e) => this.StopKeyTipMode(restoreFocus: true);

	/// <summary>
	/// Pops the current scope, stopping KeyTip mode when at the root scope.
	/// </summary>
	private void PopScope() {
		using (log?.BeginScope()) {
			// Clear the typed text
			this.typedText = string.Empty;
			this.ClearKeyTipScopes();

			// Only fall back if there is at least one item remaining in the stack
			if (this.scopeStack.Count > 1) {
				this.scopeStack.Pop().Close();

				if (this.scopeStack.Any()) {
					// The parent's KeyTips were hidden by ClearKeyTipScopes above, so they are
					// shown again.
					this.ShowScope(this.scopeStack.Peek(), showAsync: true);
					return;
				}
			}

			this.StopKeyTipMode(restoreFocus: true);
		}
	}

	/// <summary>
	/// Handles the bubbled KeyDown event that may start KeyTip mode.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="args">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
	private void KeyDown_Handler(object? sender, KeyEventArgs args) {
		if (!HasRootScopeElements)
			return;

		// The mode only starts from Inactive, and not when another handler already consumed the
		// key.
		if (args.Handled || this.ModeState != KeyTipModeState.Inactive)
			return;

		// Is this a shortcut key?
		KeyTipModeShortcuts shortcut = GetAllowedKeyTipModeShortcuts(args);
		if (shortcut == KeyTipModeShortcuts.None)
			return;

		Control? target = FindRootKeyTipScopeContainerAncestor(args.Source as Control, out bool isIndirect);
		// The target is resolved before the allowed check. A disallowed shortcut therefore returns
		// without marking the key handled.
		if (target == null || !IsShortcutAllowed(shortcut))
			return;

		args.Handled = true;

		// Inside a popup the shortcut key is swallowed, but KeyTip mode does not start.
		if (!isIndirect)
			this.ActivateKeyTipMode(target, shortcut, fromKeyDown: true, showAsync: true);
	}

	/// <summary>
	/// Handles the tunneled KeyDown event while KeyTip mode is active.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="args">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
	private void PreviewKeyDown_Handler(object? sender, KeyEventArgs args) {
		// Do nothing if not active
		if (this.ModeState == KeyTipModeState.Inactive)
			return;

		// Alt is still held here, for example while a LeftAlt shortcut is pending, so these keys
		// are interpreted together with Alt.
		if (args.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
			switch (args.Key) {
				case Key.Tab:
				// Tab and the arrow keys end the mode without restoring focus, so the key goes on
				// to normal navigation.
				case >= Key.Left and <= Key.Down:
					this.StopKeyTipMode(restoreFocus: false);
					break;
				case Key.Enter:
					args.Handled = true;
					this.StopKeyTipMode(restoreFocus: true);
					break;
				case Key.Escape:
				case Key.Space:
				case Key.NumLock:
				case Key.LeftShift:
				case Key.RightShift:
				case >= Key.NumPad0 and <= Key.NumPad9:
					this.StopKeyTipMode(restoreFocus: true);
					break;
				// This range relies on D0..D9 being followed by A..Z in the Key enum.
				case >= Key.D0 and <= Key.Z: {
					// Letters and digits pressed with Alt are processed as typed text
					string text = args.Key <= Key.D9 ? ((char)('0' + (args.Key - Key.D0))).ToString() : args.Key.ToString();
					// The pending shortcut is read before typing, because activation clears it. If
					// the mode is then Active, the later release of that Alt key is ignored once
					// instead of stopping the mode.
					KeyTipModeShortcuts shortcut = this.pendingShortcut;
					this.TextInput_Handler(sender, new TextInputEventArgs() { Text = text });
					if (this.ModeState == KeyTipModeState.Active)
						this.ignoredKeyUpShortcut = shortcut;
					break;
				}
			}
			return;
		}

		switch (args.Key) {
			case Key.Tab:
			case >= Key.Left and <= Key.Down:
				this.StopKeyTipMode(restoreFocus: false);
				break;
			case Key.Enter:
			case Key.Space:
				// Enter or Space on a focused actionable button is left unhandled, so the button
				// still receives the key after the mode ends.
				if (BarsFocusManager.IsFocusedOnActionableButtonOrMenuItem(sender as IInputRoot))
					this.StopKeyTipMode(restoreFocus: false);
				else {
					args.Handled = true;
					this.StopKeyTipMode(restoreFocus: true);
				}
				break;
			case Key.Escape:
				// Escape without Alt steps back one scope instead of ending the mode.
				this.PopScope();
				break;
		}
	}

	/// <summary>
	/// Handles the tunneled KeyUp event that may complete or cancel KeyTip mode.
	/// </summary>
	/// <param name="source">The source of the event.</param>
	/// <param name="args">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
	private void KeyUp_Handler(object? source, KeyEventArgs args) {
		if (this.ModeState == KeyTipModeState.Inactive)
			return;

		KeyTipModeShortcuts keyTipModeShortcuts = GetAllowedKeyTipModeShortcuts(args);

		// Activate when the pending shortcut key is released
		if (this.ModeState == KeyTipModeState.Pending && this.pendingShortcut == keyTipModeShortcuts) {
			KeyTipScopeItem? item = this.scopeStack.Any() ? this.scopeStack.Peek() : null;
			if (item != null) {
				args.Handled = true;
				this.ActivateKeyTipMode(item.ScopeOwnerObject, this.pendingShortcut, fromKeyDown: false, showAsync: true);
				return;
			}

			this.StopKeyTipMode(restoreFocus: true);
			return;
		}

		// Pressing a shortcut key again while active toggles the mode off. The exception is the
		// single release recorded in ignoredKeyUpShortcut, such as the F10 release after it
		// activated immediately.
		if (keyTipModeShortcuts != KeyTipModeShortcuts.None) {
			args.Handled = true;

			if (this.ignoredKeyUpShortcut != KeyTipModeShortcuts.None && this.ignoredKeyUpShortcut == keyTipModeShortcuts) {
				this.ignoredKeyUpShortcut = KeyTipModeShortcuts.None;
				return;
			}

			this.StopKeyTipMode(restoreFocus: true);
		}
	}

	/// <summary>
	/// Handles the tunneled PointerPressed event.
	/// </summary>
	private void PointerPressed_Handler(object? sender, PointerPressedEventArgs args) {
		// A click ends the mode without restoring focus, so the click can place focus itself.
		if (this.ModeState != KeyTipModeState.Inactive)
			this.StopKeyTipMode(restoreFocus: false);
	}

	/// <summary>
	/// Handles the tunneled PointerWheelChanged event.
	/// </summary>
	private void MouseWheel_Handler(object? sender, PointerWheelEventArgs args) {
		KeyTipModeState modeState = this.ModeState;
		// Scrolling cancels a pending shortcut. While active, the wheel is swallowed so shown
		// KeyTips stay aligned with their targets.
		if (modeState == KeyTipModeState.Pending)
			this.StopKeyTipMode(restoreFocus: true);
		else if (modeState == KeyTipModeState.Active)
			args.Handled = true;
	}

	/// <summary>
	/// Handles the tunneled TextInput event that types KeyTip text.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="args">The <see cref="TextInputEventArgs"/> instance containing the event data.</param>
	private void TextInput_Handler(object? sender, TextInputEventArgs args) {
		string? text = args.Text;

		using (log?.BeginScope()) {
			// Empty or whitespace input is ignored and left unhandled.
			if (string.IsNullOrEmpty(text) || text.Any(char.IsWhiteSpace))
				return;

			// Activate when text is typed while pending
			if (this.ModeState == KeyTipModeState.Pending) {
				KeyTipScopeItem? scopeItem = this.scopeStack.Any() ? this.scopeStack.Peek() : null;
				if (scopeItem != null)
					this.ActivateKeyTipMode(scopeItem.ScopeOwnerObject, this.pendingShortcut, fromKeyDown: false, showAsync: false);
			}

			if (this.ModeState != KeyTipModeState.Active)
				return;

			args.Handled = true;

			// Typed text accumulates in upper case: "H" followed by "a" becomes "HA".
			string newTypedText = string.Concat(this.typedText, text).ToUpperInvariant();

			// Get items matching the KeyTip
			IList<KeyTipItem>? keyTipItems = this.GetMatchingKeyTipItems(newTypedText);
			if (keyTipItems != null && keyTipItems.Any()) {
				// The first matching item decides. An exact match invokes it; otherwise the typed
				// text narrows the shown KeyTips.
				KeyTipItem item = keyTipItems.First();
				if (item.FullText == newTypedText)
					this.InvokeKeyTipItem(item);
				else
					this.ApplyTypedText(newTypedText);
				return;
			}

			// Look for a match in a nested KeyTip scope
			bool? result = this.InvokeMatchingKeyTipItem(newTypedText, out KeyTipItem? parentKeyTipItem, out KeyTipItem? matchingKeyTipItem);
			// null means a nested item only partially matched. The keystroke is consumed and
			// typedText stays as it was.
			if (!result.HasValue)
				return;

			if (!result.Value) {
				this.NotifyInvokedMatchingKeyTipItemFailed();
				return;
			}

			// The parent is invoked first so that its nested scope is pushed. The nested item is
			// queued so it runs after the nested scope's queued show request.
			if (parentKeyTipItem != null && matchingKeyTipItem != null && this.InvokeKeyTipItem(parentKeyTipItem))
				Dispatcher.UIThread.InvokeAsync(() => this.InvokeKeyTipItem(matchingKeyTipItem));
		}
	}

	/// <summary>
	/// Shows alert feedback on all displayed KeyTips.
	/// </summary>
	private void NotifyInvokedMatchingKeyTipItemFailed() {
		using (log?.BeginScope()) {
			if (this.keyTipItemDictionary != null) {
				foreach (KeyTipItem item in this.keyTipItemDictionary.Values)
					item.VisualKeyTip?.ShowAlertFeedback();
			}
		}
	}

	/// <summary>
	/// Invokes a KeyTip item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns><see langword="true"/> if a nested scope was entered; otherwise, <see langword="false"/>.</returns>
	private bool InvokeKeyTipItem(KeyTipItem item) {
		using (log?.BeginScope()) {
			// A disabled target leaves the mode active and only flashes its KeyTip.
			if (!item.TargetElement.IsEffectivelyEnabled) {
				item.VisualKeyTip?.ShowAlertFeedback();
				return false;
			}

			// Raise the event
			KeyTipInvokedEventArgs keyTipInvokedEventArgs = new KeyTipInvokedEventArgs();
			item.TargetElement.RaiseEvent(keyTipInvokedEventArgs);

			// An invoked handler may already have stopped the mode.
			if (this.ModeState != KeyTipModeState.Active)
				return false;

			// Progress to the target scope
			if (keyTipInvokedEventArgs.TargetScope != null && !this.ContainsScope(item.TargetElement)) {
				KeyTipScopeItem scopeItem = new KeyTipScopeItem(item.TargetElement);
				scopeItem.AddElement(keyTipInvokedEventArgs.TargetScope, keyTipInvokedEventArgs.PopScopeAction);
				this.PushScope(scopeItem, showAsync: true);
				return true;
			}

			this.StopKeyTipMode(keyTipInvokedEventArgs.CanRestoreFocus);

			// Focus moves to the target only when no handler took over and focus is not being
			// restored elsewhere.
			if (!keyTipInvokedEventArgs.Handled && !keyTipInvokedEventArgs.CanRestoreFocus && !item.TargetElement.IsKeyboardFocusWithin)
				item.TargetElement.Focus();

			return false;
		}
	}

	/// <summary>
	/// Updates the behavior when a new value for the typed text is applied.
	/// </summary>
	/// <param name="newTypedText">The new typed text.</param>
	private void ApplyTypedText(string newTypedText) {
		using (log?.BeginScope()) {
			this.FilterKeyTipItems(newTypedText);
		}

		this.typedText = newTypedText;
	}

	/// <summary>
	/// Pushes a scope onto the stack, unwinding to any existing scope with the same owner first.
	/// </summary>
	/// <param name="item">The scope item.</param>
	/// <param name="showAsync">Whether to show the KeyTips asynchronously.</param>
	private void PushScope(KeyTipScopeItem item, bool showAsync) {
		using (log?.BeginScope()) {
			// Reset the typed text
			this.typedText = string.Empty;
			this.ClearKeyTipScopes();

			// Pop scopes until this item's owner is found in the stack
			while (this.ContainsScope(item.ScopeOwnerObject)) {
				if (this.scopeStack.Pop().ScopeOwnerObject == item.ScopeOwnerObject)
					break;
			}

			this.scopeStack.Push(item);

			// A pending scope is only recorded here. Its KeyTips are shown when the shortcut key
			// is released or text is typed.
			if (this.ModeState == KeyTipModeState.Active)
				this.ShowScope(item, showAsync);
		}
	}

	/// <summary>
	/// Coerces the KeyTipText value.
	/// </summary>
	/// <param name="obj">The object.</param>
	internal static void RequestCoerceKeyTipTextPropertyValue(AvaloniaObject obj) {
		obj.CoerceValue(KeyTipTextProperty);
	}

	/// <summary>
	/// Shows the KeyTips of a scope.
	/// </summary>
	/// <param name="item">The scope item.</param>
	/// <param name="showAsync">Whether to show the KeyTips after the dispatcher has finished its current operation.</param>
	private void ShowScope(KeyTipScopeItem item, bool showAsync) {
		using (log?.BeginScope()) {
			if (showAsync)
				Dispatcher.UIThread.InvokeAsync(() => this.ShowKeyTips(item));
			else
				this.ShowKeyTips(item);
		}
	}

	/// <summary>
	/// Creates and shows the KeyTips of a scope, if it is still the current scope.
	/// </summary>
	/// <param name="item">The scope item.</param>
	private void ShowKeyTips(KeyTipScopeItem item) {
		using (log?.BeginScope()) {
			// A queued show may run after the mode stopped or the scope changed, so only the
			// current top scope is shown.
			if (this.ModeState != KeyTipModeState.Active || this.scopeStack.Count == 0 || this.scopeStack.Peek() != item)
				return;

			List<InputElement> possibleInputElements = [];
			foreach (InputElement inputElement in item.Elements)
				GetVisibleDescendantStartingPointElements(inputElement, possibleInputElements);

			this.keyTipItemDictionary = KeyTipItem.Create(possibleInputElements);
			if (this.keyTipItemDictionary.Any()) {
				foreach (KeyTipItem keyTipItem in this.keyTipItemDictionary.Values)
					keyTipItem.Show();
			}
		}
	}

	/// <summary>
	/// Activates KeyTip mode for a root visual.
	/// </summary>
	/// <param name="rootVisual">The root visual.</param>
	/// <param name="shortcut">The invocation shortcut.</param>
	/// <param name="fromKeyDown">Whether the shortcut key was just pressed, in which case activation may wait for its release.</param>
	/// <param name="showAsync">Whether to show the KeyTips asynchronously.</param>
	private void ActivateKeyTipMode(Visual rootVisual, KeyTipModeShortcuts shortcut, bool fromKeyDown, bool showAsync) {
		// Entry point for both immediate and key-release activation. Called again on release, it
		// replaces the placeholder scope pushed while pending.
		using (log?.BeginScope()) {
			if (fromKeyDown) {
				bool controlOnlyKeyShortcut = DoesIndicateControlOnlyKeyShortcut(shortcut);
				// F10 activates immediately, and its own key-up is ignored once. Alt keys stay
				// pending until released or until text is typed.
				this.pendingShortcut = controlOnlyKeyShortcut ? KeyTipModeShortcuts.None : shortcut;
				this.ignoredKeyUpShortcut = controlOnlyKeyShortcut ? shortcut : KeyTipModeShortcuts.None;
			}
			else {
				this.pendingShortcut = KeyTipModeShortcuts.None;
				this.ignoredKeyUpShortcut = KeyTipModeShortcuts.None;
			}

			KeyTipScopeItem scopeItem = new KeyTipScopeItem(rootVisual);

			// While pending, the scope only holds its owner, so no root elements are gathered yet.
			if (this.pendingShortcut == KeyTipModeShortcuts.None) {
				RibbonApplicationButton? applicationButton = null;

				// Use the application button of an open backstage when present
				for (int a = 0; a < this.rootScopeElements.Count; a++) {
					if (!this.rootScopeElements[a].TryGetTarget(out InputElement? inputElement)) {
						// Dead references are pruned in place, and the index is stepped back so
						// the next entry is not skipped.
						this.rootScopeElements.RemoveAt(a--);
						continue;
					}

					// Only root scopes whose TopLevel is rootVisual are considered.
					if (TopLevel.GetTopLevel(inputElement) == rootVisual && inputElement is Ribbon ribbon && ribbon.IsBackstageOpen) {
						applicationButton = ribbon.ApplicationButton;
						if (applicationButton != null) {
							scopeItem.AddElement(ribbon, null);
							break;
						}
					}
				}

				// Otherwise, gather the visible root scopes in the same TopLevel
				if (applicationButton == null) {
					// Each visible root scope may redirect its KeyTips to another element, and may
					// add a pop action, through KeyTipInvoked.
					for (int a = 0; a < this.rootScopeElements.Count; a++) {
						if (this.rootScopeElements[a].TryGetTarget(out InputElement? inputElement) && inputElement.IsVisible && TopLevel.GetTopLevel(inputElement) == rootVisual) {
							KeyTipInvokedEventArgs keyTipInvokedEventArgs = new KeyTipInvokedEventArgs();
							inputElement.RaiseEvent(keyTipInvokedEventArgs);
							scopeItem.AddElement(keyTipInvokedEventArgs.TargetScope ?? inputElement, keyTipInvokedEventArgs.PopScopeAction);
						}
					}
				}

				// If there is nothing to show, the mode ends instead of staying active with no
				// KeyTips.
				if (!scopeItem.Elements.Any()) {
					this.StopKeyTipMode(restoreFocus: true);
					return;
				}

				// With an open backstage, the ribbon scope is pushed under the application button
				// scope, so Escape returns to the ribbon. The ribbon's queued show is then skipped
				// because it is no longer the top scope.
				if (applicationButton != null) {
					this.PushScope(scopeItem, showAsync);

					scopeItem = new KeyTipScopeItem(applicationButton);
					KeyTipInvokedEventArgs keyTipInvokedEventArgs = new KeyTipInvokedEventArgs();
					applicationButton.RaiseEvent(keyTipInvokedEventArgs);
					if (keyTipInvokedEventArgs.TargetScope != null)
						scopeItem.AddElement(keyTipInvokedEventArgs.TargetScope, keyTipInvokedEventArgs.PopScopeAction);
				}
			}

			this.PushScope(scopeItem, showAsync);

			// Attach to its window
			this.AttachToWindow(TopLevel.GetTopLevel(rootVisual) as Window);
		}
	}

	/// <summary>
	/// Stops KeyTip mode.
	/// </summary>
	/// <param name="restoreFocus">Whether to restore focus to the main focus scope.</param>
	private void StopKeyTipMode(bool restoreFocus) {
		using (log?.BeginScope()) {
			KeyTipModeState modeState = this.ModeState;
			// A Stack enumerates from the top, so LastOrDefault is the root scope. It must be read
			// before the stack is cleared.
			KeyTipScopeItem? rootScopeItem = this.scopeStack.LastOrDefault();

			this.AttachToWindow(null);
			this.pendingShortcut = KeyTipModeShortcuts.None;
			this.ignoredKeyUpShortcut = KeyTipModeShortcuts.None;
			this.typedText = string.Empty;
			this.ClearKeyTipScopes();
			this.scopeStack.Clear();

			// Focus is restored only after an Active mode, never after a cancelled pending
			// shortcut.
			if (restoreFocus && modeState == KeyTipModeState.Active && rootScopeItem != null && rootScopeItem.RequiresFocusRestore)
				BarsFocusManager.RestoreFocusToMainFocusScope();
		}
	}

	/// <summary>
	/// Attempts to coerce the <see cref="KeyTipTextProperty"/> attached property value for an object.
	/// </summary>
	/// <param name="obj">The object whose attached property is being set.</param>
	/// <param name="value">The value.</param>
	/// <param name="verifySupport">Whether to verify the object supports coercion.</param>
	/// <param name="coercedValue">The coerced value.</param>
	/// <returns>
	/// <see langword="true"/> if value was coerced; otherwise, <see langword="false"/>, including when the object does not support coercion and verification was enabled.
	/// </returns>
	internal static bool TryCoerceKeyTipTextPropertyValue(AvaloniaObject obj, string value, bool verifySupport, out string? coercedValue) {
		// Coercion only applies to an empty value. With verifySupport set, it also requires
		// ISupportsCoerceKeyTipText. If the label generates nothing, the original value is kept.
		if ((!verifySupport || obj is ISupportsCoerceKeyTipText) && string.IsNullOrEmpty(value)) {
			// Generate the KeyTip text from the label
			string? label = BarControlService.GetLabel(obj);
			string? generatedValue = BarControlService.KeyTipTextGenerator.FromLabel(label);
			if (!string.IsNullOrEmpty(generatedValue)) {
				coercedValue = generatedValue;
				return true;
			}
		}

		coercedValue = null;
		return false;
	}

	/// <summary>
	/// Returns true for an exact nested match, null for a prefix match, and false when nothing
	/// matched. The out items are set only for true or null.
	/// </summary>
	private bool? InvokeMatchingKeyTipItem(string newTypedText, [NotNullWhen(returnValue: true)] out KeyTipItem? parentKeyTipItem, [NotNullWhen(returnValue: true)] out KeyTipItem? matchingKeyTipItem) {
		parentKeyTipItem = null;
		matchingKeyTipItem = null;

		if (this.scopeStack.Any()) {
			if (this.scopeStack.Peek() is KeyTipScopeItem currentScopeItem) {
				// Get items in current KeyTip scope
				List<InputElement> possibleInputElements = [];
				foreach (InputElement inputElement in currentScopeItem.Elements)
					GetVisibleDescendantStartingPointElements(inputElement, possibleInputElements);

				// Find parent KeyTip item
				if (possibleInputElements.Any()) {
					// Items are rebuilt here rather than taken from the shown dictionary, because
					// nested scopes have no visible KeyTips yet.
					foreach (KeyTipItem item in KeyTipItem.Create(possibleInputElements).Values) {
						// Look for parent item
						if (item.TargetElement is IHasNestedKeyTipElements hasNestedKeyTipElements) {
							InputElement? nestedKeyTipScope = hasNestedKeyTipElements.GetNestedKeyTipScope();
							if (nestedKeyTipScope != null) {
								List<InputElement> possibleSubInputElements = [];
								GetVisibleDescendantStartingPointElements(nestedKeyTipScope, possibleSubInputElements);
								if (possibleSubInputElements.Any()) {
									foreach (KeyTipItem subItem in KeyTipItem.Create(possibleSubInputElements).Values) {
										if (subItem.StartsWith(newTypedText)) {
											parentKeyTipItem = item;
											matchingKeyTipItem = subItem;
											return subItem.FullText == newTypedText ? true : null;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Attaches and detaches each control's input events with the service.
	/// </summary>
	/// <param name="control">The control.</param>
	/// <param name="attach">if set to <see langword="true"/> the control's input events are attached to the service.</param>
	internal void UpdateAttachedInputEvents(Control control, bool attach) {
		if (attach) {
			// KeyDown bubbles so that controls can consume a key before it starts the mode. The
			// other handlers tunnel so they see input first while the mode is on.
			control.AddHandler(InputElement.KeyDownEvent, this.KeyDown_Handler, RoutingStrategies.Bubble);
			control.AddHandler(InputElement.KeyDownEvent, this.PreviewKeyDown_Handler, RoutingStrategies.Tunnel);
			control.AddHandler(InputElement.KeyUpEvent, this.KeyUp_Handler, RoutingStrategies.Tunnel);
			control.AddHandler(InputElement.PointerPressedEvent, this.PointerPressed_Handler, RoutingStrategies.Tunnel);
			control.AddHandler(InputElement.PointerWheelChangedEvent, this.MouseWheel_Handler, RoutingStrategies.Tunnel);
			control.AddHandler(InputElement.TextInputEvent, this.TextInput_Handler, RoutingStrategies.Tunnel);
		}
		else {
			control.RemoveHandler(InputElement.KeyDownEvent, this.KeyDown_Handler);
			control.RemoveHandler(InputElement.KeyDownEvent, this.PreviewKeyDown_Handler);
			control.RemoveHandler(InputElement.KeyUpEvent, this.KeyUp_Handler);
			control.RemoveHandler(InputElement.PointerPressedEvent, this.PointerPressed_Handler);
			control.RemoveHandler(InputElement.PointerWheelChangedEvent, this.MouseWheel_Handler);
			control.RemoveHandler(InputElement.TextInputEvent, this.TextInput_Handler);
		}
	}

	/// <summary>
	/// Attaches input events to the TopLevels of the root KeyTip scopes and detaches them from all others.
	/// </summary>
	private void UpdateAttachedTopLevels() {
		HashSet<TopLevel> topLevels = new HashSet<TopLevel>();

		// Dead root scope references are pruned while their TopLevels are gathered.
		for (int a = this.rootScopeElements.Count - 1; a >= 0; a--) {
			if (!this.rootScopeElements[a].TryGetTarget(out InputElement? inputElement))
				this.rootScopeElements.RemoveAt(a);
			else if (TopLevel.GetTopLevel(inputElement) is TopLevel elementTopLevel)
				topLevels.Add(elementTopLevel);
		}

		// This reconciles the attached list against the needed set. It detaches TopLevels that are
		// no longer needed and drops those already attached from the set, so the remaining ones
		// are attached once.
		for (int a = this.attachedTopLevels.Count - 1; a >= 0; a--) {
			if (!this.attachedTopLevels[a].TryGetTarget(out TopLevel? attachedTopLevel))
				this.attachedTopLevels.RemoveAt(a);
			else if (!topLevels.Contains(attachedTopLevel)) {
				this.attachedTopLevels.RemoveAt(a);
				this.UpdateAttachedInputEvents(attachedTopLevel, false);
			}
			else
				topLevels.Remove(attachedTopLevel);
		}

		foreach (TopLevel topLevel in topLevels) {
			this.attachedTopLevels.Add(new WeakReference<TopLevel>(topLevel));
			this.UpdateAttachedInputEvents(topLevel, true);
		}
	}

	/// <summary>
	/// Updates the IsActiveRootKeyTipScope attached property for a control.
	/// </summary>
	/// <param name="control">The control.</param>
	internal static void UpdateIsActiveRootKeyTipScope(Control control) {
		// A root scope counts only while it is in the visual tree, so detached controls do not
		// keep their TopLevel attached.
		bool newValue = GetIsRootKeyTipScope(control) && VisualExtensions.IsAttachedToVisualTree(control);
		SetIsActiveRootKeyTipScope(control, newValue);
	}

	/// <summary>
	/// Validates the value of the KeyTipText attached property.
	/// </summary>
	/// <param name="value">The value to validate.</param>
	/// <returns>
	/// <see langword="true"/> if value is valid; otherwise, <see langword="false"/>.
	/// </returns>
	internal static bool ValidateKeyTipTextPropertyValue(string value) {
		// Empty text is valid and means no KeyTip. Otherwise the text must be one to three letters
		// or digits.
		if (!string.IsNullOrEmpty(value)) {
			// Disallow long strings
			if (value.Length > 3)
				return false;

			// Disallow non-alphanumerics
			for (int a = 0; a < value.Length; a++)
				if (!char.IsLetterOrDigit(value[a]))
					return false;
		}

		return true;
	}

	/// <summary>
	/// Gets the IsKeyTipBoundary attached property value for an object.
	/// </summary>
	/// <param name="obj">The object whose attached property to get.</param>
	/// <returns>The attached value.</returns>
	public static bool GetIsKeyTipBoundary(AvaloniaObject obj) => obj.GetValue(IsKeyTipBoundaryProperty);

	/// <summary>
	/// Sets the IsKeyTipBoundary attached property for an object.
	/// </summary>
	/// <param name="obj">The object for which to set the attached property.</param>
	/// <param name="value">The property value to set.</param>
	public static void SetIsKeyTipBoundary(AvaloniaObject obj, bool value) => obj.SetValue(IsKeyTipBoundaryProperty, value);

	/// <summary>
	/// Gets the IsRootKeyTipScope attached property value for an object.
	/// </summary>
	/// <param name="obj">The object whose attached property to get.</param>
	/// <returns>The attached value.</returns>
	public static bool GetIsRootKeyTipScope(AvaloniaObject obj) => obj.GetValue(IsRootKeyTipScopeProperty);

	/// <summary>
	/// Sets the IsRootKeyTipScope attached property for an object.
	/// </summary>
	/// <param name="obj">The object for which to set the attached property.</param>
	/// <param name="value">The property value to set.</param>
	public static void SetIsRootKeyTipScope(AvaloniaObject obj, bool value) => obj.SetValue(IsRootKeyTipScopeProperty, value);

	/// <summary>
	/// Adds a handler for the <see cref="KeyTipInvokedEvent"/> attached event.
	/// </summary>
	/// <param name="obj">The object to which the event handlers should be added.</param>
	/// <param name="handler">The handler to add.</param>
	public static void AddKeyTipInvokedHandler(Interactive obj, EventHandler<KeyTipInvokedEventArgs> handler) => obj.AddHandler(KeyTipInvokedEvent, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);

	/// <summary>
	/// Removes a handler for the <see cref="KeyTipInvokedEvent"/> attached event.
	/// </summary>
	/// <param name="obj">The object from which the event handlers should be removed.</param>
	/// <param name="handler">The handler to remove.</param>
	public static void RemoveKeyTipInvokedHandler(Interactive obj, EventHandler<KeyTipInvokedEventArgs> handler) => obj.RemoveHandler(KeyTipInvokedEvent, handler);

	/// <summary>
	/// Adds a handler for the <see cref="KeyTipOpeningEvent"/> attached event.
	/// </summary>
	/// <param name="obj">The object to which the event handlers should be added.</param>
	/// <param name="handler">The handler to add.</param>
	public static void AddKeyTipOpeningHandler(Interactive obj, EventHandler<KeyTipOpeningEventArgs> handler) => obj.AddHandler(KeyTipOpeningEvent, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);

	/// <summary>
	/// Removes a handler for the <see cref="KeyTipOpeningEvent"/> attached event.
	/// </summary>
	/// <param name="obj">The object from which the event handlers should be removed.</param>
	/// <param name="handler">The handler to remove.</param>
	public static void RemoveKeyTipOpeningHandler(Interactive obj, EventHandler<KeyTipOpeningEventArgs> handler) => obj.RemoveHandler(KeyTipOpeningEvent, handler);

	/// <summary>
	/// Gets the KeyTipText attached property value for an object.
	/// </summary>
	/// <param name="obj">The object whose attached property to get.</param>
	/// <returns>The attached value.</returns>
	public static string GetKeyTipText(AvaloniaObject obj) => obj.GetValue(KeyTipTextProperty);

	/// <summary>
	/// Sets the KeyTipText attached property for an object.
	/// </summary>
	/// <param name="obj">The object for which to set the attached property.</param>
	/// <param name="value">The property value to set.</param>
	public static void SetKeyTipText(AvaloniaObject obj, string value) => obj.SetValue(KeyTipTextProperty, value);

	/// <summary>
	/// A KeyTip displayed for a target element.
	/// </summary>
	private class KeyTipItem {

		public KeyTipItem(InputElement targetElement, string keyTipText) {
			this.TargetElement = targetElement ?? throw new ArgumentNullException(nameof(targetElement));
			this.KeyTipText = keyTipText;
		}

		/// <summary>
		/// Gets the adorner container of the displayed KeyTip.
		/// </summary>
		public Control? Container { get; private set; }

		/// <summary>
		/// Gets the index that distinguishes items sharing the same KeyTip text.
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// Gets or sets the KeyTip text.
		/// </summary>
		public string KeyTipText { get; set; }

		/// <summary>
		/// Gets the full text including the index.
		/// </summary>
		public string FullText => this.KeyTipText + (this.Index > 0 ? this.Index.ToString() : null);

		/// <summary>
		/// Gets or sets the next item sharing the same KeyTip text.
		/// </summary>
		public KeyTipItem? Next { get; set; }

		/// <summary>
		/// Gets the target element.
		/// </summary>
		public InputElement TargetElement { get; private set; }

		/// <summary>
		/// Gets the displayed KeyTip.
		/// </summary>
		public KeyTip? VisualKeyTip { get; private set; }

		private static string? ResolveKeyTipText(InputElement element, ref int nextAvailableIndex) {
			if (!BarControlService.GetIsInRibbonQuickAccessToolBar(element)) {
				string? keyTipText = KeyTipService.GetKeyTipText(element);
				// KeyTip text is trimmed and upper-cased so it matches typed text, which is also
				// upper-cased.
				return keyTipText?.Trim().ToUpperInvariant();
			}

			if (element is RibbonQuickAccessToolBarCustomizeButton customizeButton)
				return customizeButton.KeyTipText;

			if (element is RibbonQuickAccessToolBarOverflowButton overflowButton)
				return overflowButton.KeyTipText;

			// A negative index yields no generated KeyTip.
			if (nextAvailableIndex < 0)
				return null;

			// Quick access toolbar items get generated sequential KeyTips
			string? prefix = (BarControlService.GetRootBarControl(element) as Ribbon)?.QuickAccessToolBar?.KeyTipTextPrefix;

			// Generated quick access toolbar KeyTips follow the index. Indexes 0 to 8 give "1" to
			// "9", 9 to 17 give "01" to "09", 18 to 43 give "0A" to "0Z", and from 44 on none is
			// generated. The toolbar prefix goes in front of each.
			if (nextAvailableIndex < 9)
				return prefix + (++nextAvailableIndex).ToString("D");

			if (nextAvailableIndex < 18)
				return $"{prefix}0{++nextAvailableIndex - 9:D}";

			if (nextAvailableIndex >= 44)
				return null;

			// This is a post-increment. Index 18 yields "0A" and advances to 19.
			return $"{prefix}0{(char)('A' + nextAvailableIndex++ - 18)}";
		}

		public static IDictionary<string, KeyTipItem> Create(IList<InputElement> visualElements) {
			Dictionary<string, KeyTipItem> items = [];

			if (visualElements.Count > 0) {
				int nextAvailableIndex = 0;

				// Convert all the items to KeyTip items
				foreach (var visualElement in visualElements) {
					string? keyTipText = ResolveKeyTipText(visualElement, ref nextAvailableIndex);

					if (!string.IsNullOrEmpty(keyTipText)) {
						// Associate the items in a linked list
						if (items.TryGetValue(keyTipText, out KeyTipItem? previousItem)) {
							int nextIndex = 1;
							previousItem.Index = nextIndex++;
							while (previousItem.Next is not null) {
								previousItem = previousItem.Next;
								previousItem.Index = nextIndex++;
							}

							// Build linked list
							if (nextIndex <= 9) {
								KeyTipItem keyTipItem = new(visualElement, keyTipText);
								keyTipItem.Index = nextIndex;
								previousItem.Next = keyTipItem;
							}
						}
						else
							items[keyTipText] = new(visualElement, keyTipText);
					}
				}
			}

			// Inject linked list nodes into the dictionary
			var results = new Dictionary<string, KeyTipItem>(items.Count);
			// The results are keyed by full text, so each duplicate is reachable by its indexed
			// text.
			foreach (KeyTipItem item in items.Values)
				for (KeyTipItem? previousItem = item; previousItem is not null; previousItem = previousItem.Next)
					results[previousItem.FullText] = previousItem;

			return results;
		}

		/// <summary>
		/// Positions the displayed KeyTip relative to the target.
		/// </summary>
		/// <param name="args">The arguments.</param>
		public void UpdatePosition(KeyTipOpeningEventArgs args) {
			if (this.VisualKeyTip == null || this.TargetElement == null)
				return;

			// Measuring with unlimited space yields the KeyTip's natural size for placement.
			this.VisualKeyTip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

			// We are positioning relative to the target, not the screen
			Size targetSize = this.TargetElement.Bounds.Size;
			Size tooltipSize = this.VisualKeyTip.DesiredSize;
			double x, y;

			// First, we determine the vertical placement:
			switch (args.VerticalAlignment) {
				case KeyTipVerticalAlignment.KeyTipTopAtTargetTop:
					y = 0;
					break;
				case KeyTipVerticalAlignment.KeyTipTopAtTargetCenter:
					y = targetSize.Height / 2;
					break;
				case KeyTipVerticalAlignment.KeyTipTopAtTargetBottom:
					y = targetSize.Height;
					break;
				case KeyTipVerticalAlignment.KeyTipCenterAtTargetTop:
					y = 0 - tooltipSize.Height / 2;
					break;
				case KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom:
					y = targetSize.Height - tooltipSize.Height / 2;
					break;
				case KeyTipVerticalAlignment.KeyTipBottomAtTargetTop:
					y = 0 - tooltipSize.Height;
					break;
				case KeyTipVerticalAlignment.KeyTipBottomAtTargetCenter:
					y = (targetSize.Height / 2) - tooltipSize.Height;
					break;
				case KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom:
					y = targetSize.Height - tooltipSize.Height;
					break;
				default:
					// By default the KeyTip is centered. For a 40-high target and a 16-high
					// KeyTip, y is 20 − 8 = 12.
					y = (targetSize.Height / 2) - (tooltipSize.Height / 2);
					break;
			}

			// Now we determine the horizontal placement:
			switch (args.HorizontalAlignment) {
				case KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft:
					x = 0;
					break;
				case KeyTipHorizontalAlignment.KeyTipLeftAtTargetCenter:
					x = targetSize.Width / 2;
					break;
				case KeyTipHorizontalAlignment.KeyTipLeftAtTargetRight:
					x = targetSize.Width;
					break;
				case KeyTipHorizontalAlignment.KeyTipCenterAtTargetLeft:
					x = 0 - tooltipSize.Width / 2;
					break;
				case KeyTipHorizontalAlignment.KeyTipCenterAtTargetRight:
					x = targetSize.Width - tooltipSize.Width / 2;
					break;
				case KeyTipHorizontalAlignment.KeyTipRightAtTargetLeft:
					x = 0 - tooltipSize.Width;
					break;
				case KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter:
					x = (targetSize.Width / 2) - tooltipSize.Width;
					break;
				case KeyTipHorizontalAlignment.KeyTipRightAtTargetRight:
					x = targetSize.Width - tooltipSize.Width;
					break;
				default:
					x = (targetSize.Width / 2) - (tooltipSize.Width / 2);
					break;
			}

			// The offset is relative to the adorned target and rounded to whole units, with halves
			// rounded away from zero.
			this.VisualKeyTip.RenderTransform = new TranslateTransform(Math.Round(x + args.HorizontalOffset, MidpointRounding.AwayFromZero), Math.Round(y + args.VerticalOffset, MidpointRounding.AwayFromZero));
		}

		/// <summary>
		/// Removes the displayed KeyTip.
		/// </summary>
		public void Hide() {
			if (this.Container == null || this.VisualKeyTip == null)
				return;

			// The container is removed from the layer it was added to, and its adorner settings
			// are cleared so it can be collected.
			if (this.Container.Parent is AdornerLayer adornerLayer)
				adornerLayer.Children.Remove(this.Container);

			this.Container.ClearValue(AdornerLayer.AdornedElementProperty);
			this.Container.ClearValue(AdornerLayer.IsClipEnabledProperty);
			this.Container = null;
			this.VisualKeyTip = null;
		}

		/// <summary>
		/// Displays the KeyTip in the adorner layer of its placement target.
		/// </summary>
		public void Show() {
			// KeyTipOpening lets handlers hide the KeyTip, change the placement target, or set
			// alignment and offsets.
			KeyTipOpeningEventArgs args = new KeyTipOpeningEventArgs() { PlacementTarget = this.TargetElement };
			this.TargetElement.RaiseEvent(args);
			if (!args.IsVisible)
				return;

			InputElement placementTarget = args.PlacementTarget ?? this.TargetElement;
			AdornerLayer? adornerLayer = AdornerLayer.GetAdornerLayer(placementTarget);
			if (adornerLayer == null)
				return;

			this.VisualKeyTip = new KeyTip() {
				HorizontalAlignment = HorizontalAlignment.Left,
				IsEnabled = this.TargetElement.IsEffectivelyEnabled,
				Text = this.FullText,
				VerticalAlignment = VerticalAlignment.Top,
			};

			Canvas canvas = new Canvas();
			canvas.Children.Add(this.VisualKeyTip);
			canvas.SetValue(AdornerLayer.AdornedElementProperty, placementTarget);
			// Clipping is disabled so a KeyTip may extend past its target's bounds.
			canvas.SetValue(AdornerLayer.IsClipEnabledProperty, false);
			adornerLayer.Children.Add(canvas);
			this.Container = canvas;

			this.UpdatePosition(args);
		}

		/// <summary>
		/// The comparison ignores case, although both sides are normally upper case already.
		/// </summary>
		public bool StartsWith(string text) => this.FullText.StartsWith(text, StringComparison.InvariantCultureIgnoreCase);

		public override string ToString() => $"{GetType().Name}[TargetElement='{this.TargetElement}']";
	}

	/// <summary>
	/// A level of KeyTips, owned by a visual.
	/// </summary>
	private class KeyTipScopeItem {

		private List<InputElement>? elements;
		private List<Action>? popScopeActions;

		public KeyTipScopeItem(Visual scopeOwnerObject) {
			this.ScopeOwnerObject = scopeOwnerObject ?? throw new ArgumentNullException(nameof(scopeOwnerObject));
			// The element focused when the scope is created is what Close refocuses when the scope
			// has no pop actions.
			this.FocusedElement = TopLevel.GetTopLevel(scopeOwnerObject)?.FocusManager?.GetFocusedElement();
		}

		/// <summary>
		/// Gets the elements whose descendants provide the KeyTips of the scope.
		/// </summary>
		public IEnumerable<InputElement> Elements {
			get {
				if (this.elements != null) {
					foreach (InputElement element in this.elements)
						yield return element;
				}
			}
		}

		/// <summary>
		/// Gets the element that was focused when the scope was created.
		/// </summary>
		public IInputElement? FocusedElement { get; private set; }

		/// <summary>
		/// Gets whether keyboard focus is within the scope outside the main focus scope.
		/// </summary>
		public bool RequiresFocusRestore {
			get {
				foreach (InputElement element in this.Elements) {
					// Focus restore is needed only when focus sits inside the scope, or its
					// external toolbar host, outside the main focus scope.
					if (element.IsKeyboardFocusWithin && !BarsFocusManager.IsInMainFocusScope(element))
						return true;

					if (element is Ribbon ribbon && ribbon.ExternalQuickAccessToolBarHost?.IsKeyboardFocusWithin == true)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Gets the scope owner.
		/// </summary>
		public Visual ScopeOwnerObject { get; private set; }

		public void AddElement(InputElement keyTipSourceElement, Action? popScopeAction) {
			if (keyTipSourceElement == null)
				throw new ArgumentNullException(nameof(keyTipSourceElement));

			this.elements ??= [];
			this.elements.Add(keyTipSourceElement);

			if (popScopeAction != null) {
				this.popScopeActions ??= [];
				this.popScopeActions.Add(popScopeAction);
			}
		}

		/// <summary>
		/// Closes the scope, running its pop actions or else restoring the prior focus.
		/// </summary>
		public void Close() {
			// Pop actions take priority over restoring focus to the element focused when the scope
			// was created.
			if (this.popScopeActions?.Any() == true) {
				foreach (Action action in this.popScopeActions)
					action();
			}
			else
				this.FocusedElement?.Focus();
		}

		public override string ToString() => $"{GetType().Name}[ScopeOwnerObject='{this.ScopeOwnerObject}']";
	}
}
