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
	
	private static Int32 focusRequestVersion;

	/// <summary>
	/// Resolves the element that should receive focus when the specified element is an item within an items control.
	/// </summary>
	private static InputElement ResolveItemsControlFocusTarget(InputElement e) {
		if (e == null) {
			return e;
		}

		if (e.GetVisualParent() is not Panel parentPanel) {
			return e;
		}

		if (parentPanel.GetVisualParent() is not ItemsPresenter itemsPresenter) {
			return e;
		}

		var itemsControl = itemsPresenter.FindAncestorOfType<ItemsControl>();
		if (itemsControl == null) {
			return e;
		}

		if (itemsControl is SelectingItemsControl) {
			if (e is Control control && !SelectingItemsControl.GetIsSelected(control)) {
				e = itemsControl;
			}
			return e;
		}

		try {
			if (ControlAutomationPeer.CreatePeerForElement(itemsControl) is ISelectionProvider selectionProvider) {
				var selection = selectionProvider.GetSelection();
				if (selection != null) {
					var contentControl = e as ContentControl;
					Object content = contentControl?.Content ?? e;

					if (selection.OfType<ControlAutomationPeer>().Any(x => Object.ReferenceEquals(x.Owner, content))) {
						var container = GetTabOnceActiveElement(itemsControl) as ContentControl;

						if (container != null
							&& !Object.ReferenceEquals(container, contentControl)
							&& Object.ReferenceEquals(ItemsControl.ItemsControlFromItemContainer(container), itemsControl)
							&& selection.OfType<ControlAutomationPeer>().Any(x => Object.ReferenceEquals(x.Owner, container.Content))) {
							e = container;
						}
					}
				}
			}
		}
		catch {
		}

		return e;
	}

	/// <summary>
	/// Tries to focus the specified element, or a suitable element within it.
	/// </summary>
	private static bool TryFocusCore(InputElement targetElement, InputElement? fallbackElement) {
		if (targetElement is null) {
			throw new ArgumentNullException(nameof(targetElement));
		}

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

		InputElement? el = window.LastFocusedElement as InputElement;
		if (el != null && !Object.ReferenceEquals(window, el) && window.IsVisualAncestorOf(el)) {
			el = ResolveItemsControlFocusTarget(el);
			if (el != null && el.IsVisible) {
				return TryFocusCore(el, window);
			}
		}

		if (window.Content is InputElement r) {
			return TryFocusCore(r, window);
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
				Dispatcher.UIThread.InvokeAsync(() => {
					// Context has changed, abort
					if (contextId != focusRequestVersion) {
						return;
					}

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

	private static Control? GetTabOnceActiveElement(Control e) {
		if (e == null) return null;
		return KeyboardNavigation.GetTabOnceActiveElement(e) as Control;
	}

	private static InputElement UnwrapContent(InputElement e) {
		if (e is WindowControl windowControl) {
			if (windowControl.Content is InputElement content) {
				e = content;
			}
			return e;
		}

		if (e is ContentPresenter contentPresenter) {
			if (contentPresenter.Content is InputElement presentedInputElement) {
				e = presentedInputElement;
			}
		}

		return e;
	}

	/// <summary>
	/// Tries to focus the specified <see cref="InputElement"/> or a suitable element within it.
	/// </summary>
	public static Boolean Focus(InputElement e) => TryFocusCore(e, null);

	/// <summary>
	/// Returns the focused element for the <see cref="TopLevel"/>
	/// of the specified <see cref="Avalonia.Visual"/>; otherwise, <see langword="null"/>.
	/// </summary>
	public static IInputElement? GetFocusedElement(Avalonia.Visual e) {
		var topLevel = TopLevel.GetTopLevel(e);
		if (topLevel == null) {
			return null;
		}
		return topLevel.GetFocusedElement();
	}

	/// <summary>
	/// Returns a task containing the focused element for the <see cref="TopLevel"/>
	/// of the specified <see cref="Avalonia.Visual"/>; otherwise, <see langword="null"/>.
	/// </summary>
	public static Task<IInputElement?> GetFocusedElementAsync(Avalonia.Visual e) {
		return Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => GetFocusedElement(e)).GetTask();
	}

	/// <summary>
	/// Tries to focus the specified element.
	/// </summary>
	public static Boolean TryFocus(InputElement e) {
		if (e.Focus())
			return true;

		if (e.IsKeyboardFocusWithin)
			return true;

		return false;
	}

	/// <summary>
	/// Updates the active state of the specified container.
	/// </summary>
	public static void UpdateActiveState(DockContainer container) {
		if (container == null) throw new ArgumentNullException(nameof(container));

		var canActivate = container.DockHost?.DockSite;
		var isActive = (container as InputElement)?.IsKeyboardFocusWithin ?? false;
		if (canActivate is null) {
			container.IsActive = isActive;
			return;
		}

		canActivate.SetActiveContainer(container, isActive);
	}
}
