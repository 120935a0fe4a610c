namespace QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Specifies the names of the localized strings of the Bars assembly.
/// </summary>
public enum SRName
{
	/// <summary>The text of the ribbon application button.</summary>
	UIApplicationButtonText,
	/// <summary>The text of the more button of a gallery.</summary>
	UIBarGalleryMoreButtonText,
	/// <summary>The text of the scroll-down button of a gallery.</summary>
	UIBarGalleryScrollDownButtonText,
	/// <summary>The text of the scroll-up button of a gallery.</summary>
	UIBarGalleryScrollUpButtonText,
	/// <summary>The text of the format of an external header (a control label).</summary>
	UIExternalHeaderFormatText,
	/// <summary>The text of the format of a darker colour shade name.</summary>
	UINamedColorShadeDarkerFormatText,
	/// <summary>The text of the format of a lighter colour shade name.</summary>
	UINamedColorShadeLighterFormatText,
	/// <summary>The text of the date column of the recent documents.</summary>
	UIRecentDocumentControlDateTimeColumnText,
	/// <summary>The text of the name column of the recent documents.</summary>
	UIRecentDocumentControlNameColumnText,
	/// <summary>The text of the recent document group of future dates.</summary>
	UIRecentDocumentGroupFutureText,
	/// <summary>The text of the recent document group of older dates.</summary>
	UIRecentDocumentGroupOlderText,
	/// <summary>The text of the recent document group of other dates.</summary>
	UIRecentDocumentGroupOtherText,
	/// <summary>The text of the recent document group of pinned documents.</summary>
	UIRecentDocumentGroupPinnedText,
	/// <summary>The text of the recent document group of today.</summary>
	UIRecentDocumentGroupTodayText,
	/// <summary>The text of the recent document group of yesterday.</summary>
	UIRecentDocumentGroupYesterdayText,
	/// <summary>The text of the open menu item of a recent document.</summary>
	UIRecentDocumentItemMenuItemOpenText,
	/// <summary>The text of the pin menu item of a recent document.</summary>
	UIRecentDocumentItemMenuItemPinText,
	/// <summary>The text of the unpin menu item of a recent document.</summary>
	UIRecentDocumentItemMenuItemUnpinText,
	/// <summary>The text of the overflow button of a ribbon group.</summary>
	UIRibbonGroupOverflowButtonText,
	/// <summary>The text of the quick access toolbar customize menu heading.</summary>
	UIRibbonMenuHeaderCustomizeQatText,
	/// <summary>The text of the ribbon layout menu heading.</summary>
	UIRibbonMenuHeaderRibbonLayoutText,
	/// <summary>The text of the show ribbon menu heading.</summary>
	UIRibbonMenuHeaderShowRibbonText,
	/// <summary>The text of the add gallery to quick access toolbar menu item.</summary>
	UIRibbonMenuItemAddGalleryToQatText,
	/// <summary>The text of the add group to quick access toolbar menu item.</summary>
	UIRibbonMenuItemAddGroupToQatText,
	/// <summary>The text of the add popup to quick access toolbar menu item.</summary>
	UIRibbonMenuItemAddPopupToQatText,
	/// <summary>The text of the add to quick access toolbar menu item.</summary>
	UIRibbonMenuItemAddToQatText,
	/// <summary>The text of the all filter menu item.</summary>
	UIRibbonMenuItemAllFilterText,
	/// <summary>The text of the always show ribbon menu item.</summary>
	UIRibbonMenuItemAlwaysShowRibbonText,
	/// <summary>The text of the classic ribbon menu item.</summary>
	UIRibbonMenuItemClassicRibbonText,
	/// <summary>The text of the collapse ribbon menu item.</summary>
	UIRibbonMenuItemCollapseRibbonText,
	/// <summary>The text of the hide quick access toolbar labels menu item.</summary>
	UIRibbonMenuItemHideQatItemLabelsText,
	/// <summary>The text of the hide quick access toolbar menu item.</summary>
	UIRibbonMenuItemHideQatText,
	/// <summary>The text of the hide quick access toolbar labels menu item.</summary>
	UIRibbonMenuItemHideQuickAccessToolBarLabelsText,
	/// <summary>The text of the hide quick access toolbar menu item.</summary>
	UIRibbonMenuItemHideQuickAccessToolBarText,
	/// <summary>The text of the minimize ribbon menu item.</summary>
	UIRibbonMenuItemMinimizeText,
	/// <summary>The text of the remove from quick access toolbar menu item.</summary>
	UIRibbonMenuItemRemoveFromQatText,
	/// <summary>The text of the show quick access toolbar above the ribbon menu item.</summary>
	UIRibbonMenuItemShowAboveRibbonText,
	/// <summary>The text of the show quick access toolbar below the ribbon menu item.</summary>
	UIRibbonMenuItemShowBelowRibbonText,
	/// <summary>The text of the show quick access toolbar labels menu item.</summary>
	UIRibbonMenuItemShowQatItemLabelsText,
	/// <summary>The text of the show quick access toolbar menu item.</summary>
	UIRibbonMenuItemShowQatText,
	/// <summary>The text of the show quick access toolbar above the ribbon menu item.</summary>
	UIRibbonMenuItemShowQuickAccessToolBarAboveText,
	/// <summary>The text of the show quick access toolbar below the ribbon menu item.</summary>
	UIRibbonMenuItemShowQuickAccessToolBarBelowText,
	/// <summary>The text of the show quick access toolbar labels menu item.</summary>
	UIRibbonMenuItemShowQuickAccessToolBarLabelsText,
	/// <summary>The text of the show quick access toolbar menu item.</summary>
	UIRibbonMenuItemShowQuickAccessToolBarText,
	/// <summary>The text of the simplified ribbon menu item.</summary>
	UIRibbonMenuItemSimplifiedRibbonText,
	/// <summary>The text of the description of the ribbon options button.</summary>
	UIRibbonOptionsButtonDescription,
	/// <summary>The text of the ribbon options button.</summary>
	UIRibbonOptionsButtonText,
	/// <summary>The text of the quick access toolbar customize button.</summary>
	UIRibbonQatCustomizeButtonText,
	/// <summary>The text of the quick access toolbar overflow button.</summary>
	UIRibbonQatOverflowButtonText,
	/// <summary>The text of the overflow button of a ribbon tab.</summary>
	UIRibbonTabItemOverflowButtonText,
	/// <summary>The text of the overflow button of a standalone toolbar.</summary>
	UIStandaloneToolBarOverflowButtonText,
}
