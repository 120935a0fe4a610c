namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;

using Primitives;

/// <summary>
/// Provides screen tip functionality for Bars controls.
/// </summary>
internal class ScreenTipProvider {

	/// <summary>
	/// Gets the display string of the input gesture associated with the specified element, or <c>null</c> if there is no display string.
	/// </summary>
	/// <param name="element">The element to evaluate.</param>
	/// <returns>The display string of the input gesture associated with the specified element, or <c>null</c> if there is no display string.</returns>
	private static string? GetInputGestureText(AvaloniaObject element) {
		if (BarControlService.GetIsInputGestureTextVisible(element)) { 
			// The display string is trimmed first, so a whitespace-only string counts as empty and
			// gives null. For example, " Ctrl+S " becomes " (Ctrl+S)". The leading space lets
			// callers append the result straight to a header.
			var inputGestureText = BarControlService.Current.InputGestureDisplayStringProvider.GetDisplayString(element)?.Trim();
			if (!string.IsNullOrEmpty(inputGestureText))
				return " (" + inputGestureText + ")";
		}

		return null;
	}

	/// <summary>
	/// Gets the root bar control that owns the specified control or the control's template parent.
	/// </summary>
	/// <param name="control">The control to start the search with.</param>
	/// <returns>The root bar control that owns the specified control or the control's template parent.</returns>
	private static IRootBarControl? GetRootBarControlForControlOrTemplateParent(Control control) {
		var result = BarControlService.GetRootBarControl(control);
		if (result is null && control is TemplatedControl templatedControl && templatedControl.TemplatedParent is not null)
			result = BarControlService.GetRootBarControl(templatedControl.TemplatedParent);

		return result;
	}
	
	/// <summary>
	/// Indicates if the specified element, or its template parent, is currently being used in a ribbon quick access toolbar.
	/// </summary>
	/// <param name="control">The element to start checking with.</param>
	/// <returns><c>true</c> if the specified element, or its template parent, is currently being used in a ribbon quick access toolbar; otherwise <c>false</c>.</returns>
	private static bool IsInRibbonQuickAccessToolBarOrTemplateParentIsInRibbonQuickAccessToolBar(Control control) {
		var result = BarControlService.GetIsInRibbonQuickAccessToolBar(control);
		if (!result && control is TemplatedControl templatedControl && templatedControl.TemplatedParent is not null)
			result = BarControlService.GetIsInRibbonQuickAccessToolBar(templatedControl.TemplatedParent);

		return result;
	}

	/// <summary>
	/// Returns the screen tip to use for an element whose screen tip content property has been set.
	/// </summary>
	/// <param name="element">The element to evaluate.</param>
	/// <param name="screenTipContent">The screen tip content to use in the screen tip.</param>
	/// <returns>The screen tip to use for the element.</returns>
	public virtual ScreenTip? CreateScreenTipUsingContent(AvaloniaObject element, object? screenTipContent) {
		// Treat empty string as null so the header can be promoted to content
		if (screenTipContent is string s && string.IsNullOrWhiteSpace(s))
			screenTipContent = null;

		var addInputGestureText = false;
		var isFallbackValue = false;

		// An explicit ScreenTipHeader wins. Only when it is null does the label-derived title
		// become the header, and isFallbackValue records that so a bare label is not promoted to
		// content below.
		var headerObject = ScreenTipService.GetScreenTipHeader(element);
		if (headerObject is null) {
			isFallbackValue = true;
			headerObject = BarControlService.CoerceTitleFromLabel(element);
		}

		// Only string headers are trimmed and get gesture text; other header objects pass through
		// unchanged. A header that is empty after trimming becomes null.
		if (headerObject is string headerString) {
			headerString = headerString?.Trim() ?? string.Empty;
			headerObject = string.IsNullOrEmpty(headerString) ? null : headerString;
			if (headerObject is not null) {
				var inputGestureText = GetInputGestureText(element);
				if (!string.IsNullOrWhiteSpace(inputGestureText)) {
					addInputGestureText = true;
					headerObject = headerObject?.ToString() + inputGestureText;
				}
			}
		}

		// With neither a header nor content there is nothing to show, so null is returned and no
		// screen tip is created.
		if (headerObject is not null || screenTipContent is not null) {
			// Promote the header to content if no content exists and the header was set explicitly
			// or had input gesture text appended
			if (
				screenTipContent is null &&
				headerObject is not null &&
				(
					!isFallbackValue || 
					addInputGestureText
				)
			) {
				// Example: an explicit header "Save" with no content and gesture Ctrl+S gives
				// content "Save (Ctrl+S)" and a null header. A fallback label "Save" with no
				// gesture text stays as the header and the content stays null.
				screenTipContent = headerObject;
				headerObject = null;
			}

			var result = new ScreenTip(true) {
				Header = headerObject,
				Content = screenTipContent,
				Footer = ScreenTipService.GetScreenTipFooter(element),
			};

			return result;
		}

		return null;
	}

	/// <summary>
	/// Indicates if the specified element has a popup that's currently open (indicating a tooltip should not be shown).
	/// </summary>
	/// <param name="element">The element to evaluate.</param>
	/// <returns><c>true</c> if the element has a popup open; otherwise <c>false</c>.</returns>
	protected virtual bool ElementHasPopupOpen(AvaloniaObject element) {
		if (element is BarPopupButtonBase button) {
			if (button.IsOpen)
				return true;
		}
		else if (element is MenuItem menuItem)
			return menuItem.IsSubMenuOpen;

		return false;
	}

	/// <summary>
	/// Indicates if the tool tip to display for the specified element is enabled.
	/// </summary>
	/// <param name="element">The element to evaluate.</param>
	/// <param name="toolTip">The tooltip to display for the element.</param>
	/// <returns><c>true</c> if the tool tip is enabled; otherwise <c>false</c>.</returns>
	public virtual bool IsToolTipEnabled(AvaloniaObject element, object? toolTip) {
		if (ElementHasPopupOpen(element))
			return false;

		// When the label is visible and the tip is the implicitly created one whose header equals
		// label plus gesture text, the tip repeats what is already on screen and is disabled. The
		// header is rebuilt here only for that comparison. An empty label gets no gesture text
		// appended.
		if (BarControlService.GetIsLabelVisible(element) && toolTip is ScreenTip screenTip) {
			var headerObject = BarControlService.CoerceTitleFromLabel(element);
			if (!string.IsNullOrEmpty(headerObject))
				headerObject += GetInputGestureText(element);
			if (screenTip.IsImplicitlyCreatedWithHeaderText(headerObject))
				return false;
		}

		return true;
	}

}
