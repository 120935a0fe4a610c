using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Manages focus for bars.
/// </summary>
internal static class BarsFocusManager {
	#region Private Fields

	private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarsFocusManager));
	/// <summary>
	/// A weak reference lets the tracked element be garbage collected once its tree lets go of it,
	/// so this field never keeps a closed window's controls alive.
	/// </summary>
	private static WeakReference? previouslyFocusedElementWeakReference;
	/// <summary>
	/// Each top level gets one GotFocus handler, shared by all root bar controls under it; the
	/// handler is removed when the last of those controls is unregistered.
	/// </summary>
	private static readonly Dictionary<TopLevel, IList<Control>> rootedControlCollectionsByVisualRoot = new();

	#endregion

	#region Public Properties

	/// <summary>
	/// Gets or sets the previously focused element within the main focus scope.
	/// </summary>
	public static IInputElement? PreviouslyFocusedElement
		{
		get
			{
			if (previouslyFocusedElementWeakReference == null)
				return null;
			// A collected target clears the field, so later reads skip the dead reference.
			if (!previouslyFocusedElementWeakReference.IsAlive) {
				previouslyFocusedElementWeakReference = null;
				return null;
				}
			return previouslyFocusedElementWeakReference.Target as IInputElement;
			}

		private set
			{
			previouslyFocusedElementWeakReference = value != null ? new WeakReference(value) : null;
			}
		}

	#endregion

	#region Private Methods

	private static void AddHandlerForElement(TopLevel visualRoot, Control element) {
		if (!rootedControlCollectionsByVisualRoot.TryGetValue(visualRoot, out var rootedControls)) {
			rootedControls = new List<Control>();
			rootedControlCollectionsByVisualRoot[visualRoot] = rootedControls;

			// The handler is attached only when the first control for this root arrives, and
			// handledEventsToo is true so focus changes are seen even after another handler marks
			// them handled.
			visualRoot.AddHandler(InputElement.GotFocusEvent, Element_GotFocus, RoutingStrategies.Bubble, true);
			}
		else if (rootedControls.Contains(element))
			return;

		rootedControls.Add(element);
		}

	/// <summary>
	/// Is the input element a candidate for focus.
	/// </summary>
	/// <param name="element">The element to check.</param>
	/// <returns><see langword="true"/> if it's a candidate for focus; otherwise, <see langword="false"/>.</returns>
	private static bool IsElementCandidateForFocus(IInputElement element) {
		if (!element.IsEffectivelyVisible)
			return false;
		if (!element.IsEffectivelyEnabled || !element.Focusable)
			return false;

		// Input elements that are not Controls are never focus candidates.
		var control = element as Control;
		if (control is not { IsLoaded: true })
			return false;

		return true;
		}

	/// <summary>
	/// Takes any action needed when trying to focus an element within a bars based UI.
	/// </summary>
	/// <param name="element">The element whose focus is to be changed.</param>
	private static void PerformActionsForFocusRestoration(StyledElement? element) {
		using var _ = logger?.BeginScope();

		// Try to find and restore an ancestor bar object of this element
		while (element != null) {
			// Menus, menu items and ribbon groups pass the walk on to their parent, while a
			// context menu and a quick access toolbar jump to their placement target and Ribbon
			// instead.
			switch (element) {
				case MenuBase menuBase:
					if (menuBase.IsOpen)
						menuBase.Close();
					if (menuBase is ContextMenu contextMenu) {
						// Do the same thing, but to the context menu's target
						element = contextMenu.PlacementTarget;
						continue;
						}
					break;
				case MenuItem menuItem:
					if (menuItem.IsSubMenuOpen)
						menuItem.Close();
					break;
				case RibbonGroup ribbonGroup:
					if (ribbonGroup.IsPopupOpen)
						ribbonGroup.IsPopupOpen = false;
					break;
				case RibbonQuickAccessToolBar quickAccessToolBar:
					if (quickAccessToolBar.InlineOverflowButton?.Flyout is Flyout { IsOpen: true } flyout)
						flyout.Hide();
					// Do the same thing, but to the RibbonQuickAccessToolBar's Ribbon
					element = quickAccessToolBar.Ribbon;
					continue;
				// A Ribbon or standalone toolbar ends the walk whether or not it had a popup open.
				case Ribbon ribbon:
					if (ribbon.IsMinimizedPopupOpen) {
						ribbon.CloseMinimizedPopup(false);
						return;
						}
					return;
				case StandaloneToolBar standaloneToolBar:
					if (standaloneToolBar.IsOverflowPopupOpen) {
						standaloneToolBar.IsOverflowPopupOpen = false;
						return;
						}
					return;
				}

			element = element.Parent;
			}
		}

	/// <summary>
	/// Occurs when the element to which this manager is attached receives focus.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">An <see cref="GotFocusEventArgs"/> that contains the event data.</param>
	private static void Element_GotFocus(object? sender, GotFocusEventArgs e) {
		// Attempt to track focus when there's an input root
		if (e.Source is IInputElement inputRoot) {
			// The loop body runs at most once: the source is kept only when it lies in the main
			// focus scope, and otherwise nothing is recorded.
			while (inputRoot != null) {
				if (IsInMainFocusScope(inputRoot))
					break;
				inputRoot = null;
				}
			// Re-focusing the same element does not replace the stored reference.
			if (inputRoot == null || inputRoot == PreviouslyFocusedElement)
				return;

			PreviouslyFocusedElement = inputRoot;
			}
		}

	/// <summary>
	/// Removes a control from the focus manager event handling.
	/// </summary>
	/// <param name="element">The element to remove.</param>
	private static void RemoveHandlerForElement(Control element) {
		// The dictionary is copied because an entry may be removed while it is being walked.
		foreach (var rootInfo in rootedControlCollectionsByVisualRoot.ToArray()) {
			var rootedControls = rootInfo.Value;

			foreach (var rootedControl in rootedControls) {
				if (rootedControl != element)
					continue;

				// The inner loop must end right after this removal, since enumerating a List after
				// changing it throws.
				rootedControls.Remove(element);
				if (!rootedControls.Any()) {
					var visualRoot = rootInfo.Key;
					_ = rootedControlCollectionsByVisualRoot.Remove(visualRoot);
					visualRoot.RemoveHandler(InputElement.GotFocusEvent, Element_GotFocus);
					}

				break;
				}
			}
		}

	#endregion

	#region Public Methods

	/// <summary>
	/// Gets the focused element in the input root the control belongs to, if any.
	/// </summary>
	/// <param name="control">The <see cref="Control"/>.</param>
	/// <returns>The focused element, if any.</returns>
	public static IInputElement? GetFocusedElementInInputRoot(this Control control) {
		// Get the input root, if any
		if (TopLevel.GetTopLevel(control) is not { } topLevel) {
			return null;
		}

		// Get the focused element
		if (topLevel.FocusManager == null) {
			return null;
		}

		return topLevel.FocusManager.GetFocusedElement();
	}

	/// <summary>
	/// Determines if the focused element is a bar-based MenuItem or popup button (which are actionable).
	/// </summary>
	/// <param name="inputRoot">The input root to test, if any.</param>
	/// <returns><see langword="true"/> if the focus is on an actionable item; otherwise, <see langword="false"/>.</returns>
	public static bool IsFocusedOnActionableButtonOrMenuItem(IInputRoot? inputRoot) {
		var focusManager = inputRoot?.FocusManager;
		var focusedElement = focusManager?.GetFocusedElement();
		// Only enabled popup buttons and menu items count; a null root or no focused element gives
		// false.
		if (focusedElement is BarPopupButtonBase popRibbonButton)
			return popRibbonButton.IsEffectivelyEnabled;
		if (focusedElement is MenuItem menuItem)
			return menuItem.IsEffectivelyEnabled;
		return false;
	}

	/// <summary>
	/// Determines if an element is in the main focus scope.
	/// </summary>
	/// <param name="element">The element to test.</param>
	/// <returns><see langword="true" /> if it is within the main focus scope; otherwise, <see langword="false"/>.</returns>
	public static bool IsInMainFocusScope(IInputElement? element) {
		// This flag means "outside the main focus scope"; the result is its inverse.
		var returnValue = false;

		// Root bar controls, menu items and bar menu panels are never in the main focus scope
		if ((element is IRootBarControl) || (element is MenuItem) || (element is BarMenuPanel))
			returnValue = true;

		else if (element is Visual elementVisual) {
			if (element is BarGalleryItem) {
				// A gallery item is outside the main focus scope when hosted in a menu gallery or within a root bar control
				var parentVisual = elementVisual.Parent as Visual;
				if (parentVisual is BarMenuGallery)
					returnValue = true;
				else
					returnValue = (parentVisual != null) && (BarsHelper.GetRootBarControlVisualAncestor(parentVisual) != null);
				}

			else if (BarsHelper.GetRootBarControlVisualAncestor(elementVisual) != null)
				returnValue = true;

			else {
				// Walk up the visual tree.  If we find a RibbonQuickAccessToolBarHost or BarMenuControlWrapper (for a context menu
				// on a control), then we are not in the main focus scope
				foreach (var visual in elementVisual.GetVisualAncestors()) {
					if ((visual is RibbonQuickAccessToolBarHost) || (visual is BarMenuControlWrapper)) {
						returnValue = true;
						break;
						}
					}
				}
			}

		return !returnValue;
		}

	/// <summary>
	/// Notifies that a root bar control's visual parent was changed.
	/// </summary>
	/// <param name="rootBarControl">The root bar control.</param>
	public static void NotifyRootBarControlVisualParentChanged(Control rootBarControl) {
		// Removing before re-adding means a control that moved to another top level is registered
		// only under its new root, and a detached control is left unregistered.
		RemoveHandlerForElement(rootBarControl);

		if (TopLevel.GetTopLevel(rootBarControl) is { } visualRoot)
			AddHandlerForElement(visualRoot, rootBarControl);
		}

	/// <summary>
	/// Restores the focus back to the previously focused element within the main focus scope.
	/// </summary>
	/// <returns><see langword="true"/> if focus was restored; otherwise, <see langword="false"/>.</returns>
	public static bool RestoreFocusToMainFocusScope() {
		using var _ = logger?.BeginScope();

		if (PreviouslyFocusedElement is { } element) {
			// the element itself
			if (IsElementCandidateForFocus(element)) {
				return element.Focus();
				}

			// Search up the parent chain for a better focus candidate
			var visual = element as StyledElement;
			// Walks logical parents, not visual ones, and focuses the first ancestor that is
			// visible, enabled, focusable and loaded.
			while (visual != null) {
				if (visual is IInputElement visualElement) {
					if (IsElementCandidateForFocus(visualElement)) {
						return visualElement.Focus();
						}
					}

				visual = visual.Parent;
				}
			}

		return false;
		}

	/// <summary>
	/// Restores the focus to the previously focused element if the specified element is not within the main focus scope.
	/// </summary>
	/// <param name="element">The element to test.</param>
	/// <returns><see langword="true"/> if focus was restored; otherwise, <see langword="false"/>.</returns>
	public static bool RestoreFocusToMainFocusScope(IInputElement? element) {
		using var _ = logger?.BeginScope();

		if (!IsInMainFocusScope(element)) {
			// Focus is moved back before popups are closed, and the popups are closed even when no
			// focus target was found.
			var returnValue = RestoreFocusToMainFocusScope();
			PerformActionsForFocusRestoration(element as StyledElement);
			return returnValue;
			}

		return false;
		}

	#endregion
}
