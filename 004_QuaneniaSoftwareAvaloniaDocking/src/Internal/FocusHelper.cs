namespace QuaneniaSoftware.Internal;

using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using UI.Avalonia.Controls;
using UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides internal focus utilities for use by the Docking assembly.
/// </summary>
internal abstract class FocusHelper {
	
	/// <summary>
	/// Bumped on every TryFocusOrQueue call and reset to 0 past 1,000,000. A queued retry runs only
	/// if no newer request has been made since it was queued.
	/// </summary>
	private static Int32 focusRequestVersion;

	/// <summary>
	/// Resolves the element that should receive focus when the specified element is an item within an items control.
	/// </summary>
	private static InputElement ResolveItemsControlFocusTarget(InputElement element) {
		if (element == null) {
			return element;
		}

		if (element.GetVisualParent() is not Panel parentPanel) {
			return element;
		}

		if (parentPanel.GetVisualParent() is not ItemsPresenter itemsPresenter) {
			return element;
		}

		var itemsControl = itemsPresenter.FindAncestorOfType<ItemsControl>();
		if (itemsControl == null) {
			return element;
		}

		// For selecting controls, focus on an unselected item is moved to the items control
		// itself. A selected item keeps focus.
		if (itemsControl is SelectingItemsControl) {
			if (element is Control control && !SelectingItemsControl.GetIsSelected(control)) {
				element = itemsControl;
			}
			return element;
		}

		// Any exception from the automation peer query is swallowed, and the element is returned
		// unchanged.
		try {
			if (ControlAutomationPeer.CreatePeerForElement(itemsControl) is ISelectionProvider selectionProvider) {
				var selection = selectionProvider.GetSelection();
				if (selection != null) {
					var contentControl = element as ContentControl;
					// Selection peers are matched against the item's content when the element is a
					// ContentControl, otherwise against the element itself.
					Object content = contentControl?.Content ?? element;

					if (selection.OfType<ControlAutomationPeer>().Any(x => Object.ReferenceEquals(x.Owner, content))) {
						var container = GetTabOnceActiveElement(itemsControl) as ContentControl;

						// Focus moves to the tab-once container only when it is a different item
						// of this same items control and its content is also selected.
						if (container != null
							&& !Object.ReferenceEquals(container, contentControl)
							&& Object.ReferenceEquals(ItemsControl.ItemsControlFromItemContainer(container), itemsControl)
							&& selection.OfType<ControlAutomationPeer>().Any(x => Object.ReferenceEquals(x.Owner, container.Content))) {
							element = container;
						}
					}
				}
			}
		}
		catch {
		}

		return element;
	}

	/// <summary>
	/// Tries to focus the specified element, or a suitable element within it.
	/// </summary>
	private static bool TryFocusCore(InputElement targetElement, InputElement? fallbackElement) {
		if (targetElement is null) {
			throw new ArgumentNullException(nameof(targetElement));
		}

		// WindowControl and ContentPresenter wrappers are unwrapped, so that their DockingWindow
		// or DockHost content takes the dedicated paths.
		var element = UnwrapContent(targetElement);

		bool result;
		if (element is DockingWindow window) {
			result = TryFocusDockingWindow(window);
		}
		else if (element is DockHost dockHost) {
			result = TryFocusDockHost(dockHost);
		}
		else {
			result = TryFocusOrQueue(element, fallbackElement);
		}

		if (result == true) {
			return true;
		}

		// Least preferred is the target element itself
		if (Object.ReferenceEquals(element, targetElement) || !targetElement.Focusable) {
			return false;
		}

		return TryFocus(targetElement);
	}

	/// <summary>
	/// Tries to focus the specified <see cref="DockHost"/> or its most recently active docking window.
	/// </summary>
	private static bool TryFocusDockHost(DockHost dockHost) {
		if (dockHost == null) throw new ArgumentNullException(nameof(dockHost));

		if (dockHost.IsFocusWithin()) {
			return true;
		}

		var nodes = DockTreeHelper.GetDescendantNodes<DockingWindow>(dockHost, null);
		if (nodes == null) {
			return false;
		}

		// The most recently active window wins. An empty tree gives null and a false result.
		var lastFocusedWindow = nodes.Select(x => x.GetNode()).OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();
		if (lastFocusedWindow != null) {
			return TryFocusDockingWindow(lastFocusedWindow);
		}

		return false;
	}

	/// <summary>
	/// Tries to focus the specified <see cref="DockingWindow"/> or an element within it.
	/// </summary>
	private static bool TryFocusDockingWindow(DockingWindow window) {
		if (window == null) throw new ArgumentNullException(nameof(window));

		InputElement? lastFocusedElement = window.LastFocusedElement as InputElement;
		// The remembered element is reused only while it is still inside this window and is not
		// the window itself.
		if (lastFocusedElement != null && !Object.ReferenceEquals(window, lastFocusedElement) && window.IsVisualAncestorOf(lastFocusedElement)) {
			lastFocusedElement = ResolveItemsControlFocusTarget(lastFocusedElement);
			if (lastFocusedElement != null && lastFocusedElement.IsVisible) {
				return TryFocusCore(lastFocusedElement, window);
			}
		}

		if (window.Content is InputElement content) {
			return TryFocusCore(content, window);
		}

		return TryFocusOrQueue(window, null);
	}

	/// <summary>
	/// Tries to focus the specified element, queueing a later attempt if it cannot be focused yet.
	/// </summary>
	private static Boolean TryFocusOrQueue(InputElement targetElement, InputElement? fallbackElement = null) {
		if (targetElement == null) throw new ArgumentNullException(nameof(targetElement));

		// Give focus to the target element
		focusRequestVersion = focusRequestVersion > 1000000 ? 0 : focusRequestVersion + 1;
		if (!targetElement.IsFocusWithin()) {
			if (!TryFocusDescendant(targetElement)) {
				// Could not focus, so queue up for later and focus fallback element

				var contextId = focusRequestVersion;
				// The retry runs at Render priority, after the current work. This call still
				// returns false, even if the later attempt succeeds.
				Dispatcher.UIThread.InvokeAsync(() => {
					// Context has changed, abort
					if (contextId != focusRequestVersion) {
						return;
					}

					// Layout is updated first so that descendants created since the first attempt
					// can be found.
					targetElement.UpdateLayout();

					// Now, see if we can focus the target element
					var candidate = ResolveItemsControlFocusTarget(targetElement);
					if (candidate is null || TryFocusDescendant(candidate)) {
						return;
					}

					if (fallbackElement is not null) {
						TryFocusDescendant(fallbackElement);
					}
				}, DispatcherPriority.Render);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Tries to focus the specified element or one of its descendants.
	/// </summary>
	private static bool TryFocusDescendant(InputElement targetElement) {
		if (targetElement == null) throw new ArgumentNullException(nameof(targetElement));

		// Order of preference: the element as a tab stop, then the items control's tab-once
		// container, then the first tab-stop descendant, then the first focusable descendant. Last
		// comes the element itself when it is not a tab stop, since the tab-stop case was already
		// tried.
		if (targetElement.IsTabStop && TryFocus(targetElement))
			return true;

		if (targetElement is ItemsControl itemsControl) {
			var container = GetTabOnceActiveElement(itemsControl);
			if (container?.IsTabStop == true) {
				if (TryFocus(container))
					return true;
			}
		}

		InputElement? first;
		first = targetElement.GetFirstTabStopVisualDescendant();
		if (first is not null) {
			if (TryFocus(first))
				return true;
		}

		first = targetElement.GetFirstFocusableVisualDescendant();
		if (first is not null) {
			if (TryFocus(first))
				return true;
		}

		if (!targetElement.IsTabStop) {
			if (TryFocus(targetElement))
				return true;
		}
		return false;
	}

	private static Control? GetTabOnceActiveElement(Control control) {
		if (control == null) return null;
		return KeyboardNavigation.GetTabOnceActiveElement(control) as Control;
	}

	private static InputElement UnwrapContent(InputElement element) {
		if (element is WindowControl windowControl) {
			if (windowControl.Content is InputElement content) {
				element = content;
			}
			return element;
		}

		if (element is ContentPresenter contentPresenter) {
			if (contentPresenter.Content is InputElement presentedInputElement) {
				element = presentedInputElement;
			}
		}

		return element;
	}

	/// <summary>
	/// Tries to focus the specified <see cref="InputElement"/> or a suitable element within it.
	/// </summary>
	public static Boolean Focus(InputElement element) => TryFocusCore(element, null);

	/// <summary>
	/// Returns the focused element for the <see cref="TopLevel"/>
	/// of the specified <see cref="Avalonia.Visual"/>; otherwise, <see langword="null"/>.
	/// </summary>
	public static IInputElement? GetFocusedElement(Avalonia.Visual visual) {
		var topLevel = TopLevel.GetTopLevel(visual);
		if (topLevel == null) {
			return null;
		}
		return topLevel.GetFocusedElement();
	}

	/// <summary>
	/// Returns a task containing the focused element for the <see cref="TopLevel"/>
	/// of the specified <see cref="Avalonia.Visual"/>; otherwise, <see langword="null"/>.
	/// </summary>
	public static Task<IInputElement?> GetFocusedElementAsync(Avalonia.Visual visual) {
		return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => GetFocusedElement(visual)).GetTask();
	}

	/// <summary>
	/// Tries to focus the specified element.
	/// </summary>
	public static Boolean TryFocus(InputElement element) {
		if (element.Focus())
			return true;

		// Counted as success when keyboard focus is already inside the element, even though
		// Focus() returned false.
		if (element.IsKeyboardFocusWithin)
			return true;

		return false;
	}

	/// <summary>
	/// Updates the active state of the specified container.
	/// </summary>
	public static void UpdateActiveState(DockContainer container) {
		if (container == null) throw new ArgumentNullException(nameof(container));

		var dockSite = container.DockHost?.DockSite;
		// A container that is not an InputElement counts as inactive. Without a dock site the
		// container keeps its own flag; otherwise the site decides.
		var isActive = (container as InputElement)?.IsKeyboardFocusWithin ?? false;
		if (dockSite is null) {
			container.IsActive = isActive;
			return;
		}

		dockSite.SetActiveContainer(container, isActive);
	}
}
