using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;

namespace QuaneniaSoftware.Properties.Bars {
    [DebuggerNonUserCode()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    public class Resources {
        
        private static ResourceManager resourceMan;
        
        private static CultureInfo resourceCulture;
        
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    resourceMan = new ResourceManager("QuaneniaSoftware.Properties.Bars.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string UIApplicationButtonText {
            get {
                return ResourceManager.GetString("UIApplicationButtonText", resourceCulture);
            }
        }

        public static string UIBarGalleryMoreButtonText {
            get {
                return ResourceManager.GetString("UIBarGalleryMoreButtonText", resourceCulture);
            }
        }

        public static string UIBarGalleryScrollDownButtonText {
            get {
                return ResourceManager.GetString("UIBarGalleryScrollDownButtonText", resourceCulture);
            }
        }

        public static string UIBarGalleryScrollUpButtonText {
            get {
                return ResourceManager.GetString("UIBarGalleryScrollUpButtonText", resourceCulture);
            }
        }

        public static string UIExternalHeaderFormatText {
            get {
                return ResourceManager.GetString("UIExternalHeaderFormatText", resourceCulture);
            }
        }

        public static string UINamedColorShadeDarkerFormatText {
            get {
                return ResourceManager.GetString("UINamedColorShadeDarkerFormatText", resourceCulture);
            }
        }

        public static string UINamedColorShadeLighterFormatText {
            get {
                return ResourceManager.GetString("UINamedColorShadeLighterFormatText", resourceCulture);
            }
        }

        public static string UIRecentDocumentControlDateTimeColumnText {
            get {
                return ResourceManager.GetString("UIRecentDocumentControlDateTimeColumnText", resourceCulture);
            }
        }

        public static string UIRecentDocumentControlNameColumnText {
            get {
                return ResourceManager.GetString("UIRecentDocumentControlNameColumnText", resourceCulture);
            }
        }

        public static string UIRecentDocumentGroupFutureText {
            get {
                return ResourceManager.GetString("UIRecentDocumentGroupFutureText", resourceCulture);
            }
        }

        public static string UIRecentDocumentGroupOlderText {
            get {
                return ResourceManager.GetString("UIRecentDocumentGroupOlderText", resourceCulture);
            }
        }

        public static string UIRecentDocumentGroupOtherText {
            get {
                return ResourceManager.GetString("UIRecentDocumentGroupOtherText", resourceCulture);
            }
        }

        public static string UIRecentDocumentGroupPinnedText {
            get {
                return ResourceManager.GetString("UIRecentDocumentGroupPinnedText", resourceCulture);
            }
        }

        public static string UIRecentDocumentGroupTodayText {
            get {
                return ResourceManager.GetString("UIRecentDocumentGroupTodayText", resourceCulture);
            }
        }

        public static string UIRecentDocumentGroupYesterdayText {
            get {
                return ResourceManager.GetString("UIRecentDocumentGroupYesterdayText", resourceCulture);
            }
        }

        public static string UIRecentDocumentItemMenuItemOpenText {
            get {
                return ResourceManager.GetString("UIRecentDocumentItemMenuItemOpenText", resourceCulture);
            }
        }

        public static string UIRecentDocumentItemMenuItemPinText {
            get {
                return ResourceManager.GetString("UIRecentDocumentItemMenuItemPinText", resourceCulture);
            }
        }

        public static string UIRecentDocumentItemMenuItemUnpinText {
            get {
                return ResourceManager.GetString("UIRecentDocumentItemMenuItemUnpinText", resourceCulture);
            }
        }

        public static string UIRibbonGroupOverflowButtonText {
            get {
                return ResourceManager.GetString("UIRibbonGroupOverflowButtonText", resourceCulture);
            }
        }

        public static string UIRibbonMenuHeaderCustomizeQatText {
            get {
                return ResourceManager.GetString("UIRibbonMenuHeaderCustomizeQatText", resourceCulture);
            }
        }

        public static string UIRibbonMenuHeaderRibbonLayoutText {
            get {
                return ResourceManager.GetString("UIRibbonMenuHeaderRibbonLayoutText", resourceCulture);
            }
        }

        public static string UIRibbonMenuHeaderShowRibbonText {
            get {
                return ResourceManager.GetString("UIRibbonMenuHeaderShowRibbonText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemAddGalleryToQatText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemAddGalleryToQatText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemAddGroupToQatText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemAddGroupToQatText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemAddToQatText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemAddToQatText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemAllFilterText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemAllFilterText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemAlwaysShowRibbonText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemAlwaysShowRibbonText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemClassicRibbonText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemClassicRibbonText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemCollapseRibbonText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemCollapseRibbonText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemHideQatItemLabelsText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemHideQatItemLabelsText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemHideQatText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemHideQatText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemMinimizeText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemMinimizeText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemRemoveFromQatText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemRemoveFromQatText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemShowAboveRibbonText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemShowAboveRibbonText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemShowBelowRibbonText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemShowBelowRibbonText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemShowQatItemLabelsText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemShowQatItemLabelsText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemShowQatText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemShowQatText", resourceCulture);
            }
        }

        public static string UIRibbonMenuItemSimplifiedRibbonText {
            get {
                return ResourceManager.GetString("UIRibbonMenuItemSimplifiedRibbonText", resourceCulture);
            }
        }

        public static string UIRibbonOptionsButtonDescription {
            get {
                return ResourceManager.GetString("UIRibbonOptionsButtonDescription", resourceCulture);
            }
        }

        public static string UIRibbonOptionsButtonText {
            get {
                return ResourceManager.GetString("UIRibbonOptionsButtonText", resourceCulture);
            }
        }

        public static string UIRibbonQatCustomizeButtonText {
            get {
                return ResourceManager.GetString("UIRibbonQatCustomizeButtonText", resourceCulture);
            }
        }

        public static string UIRibbonQatOverflowButtonText {
            get {
                return ResourceManager.GetString("UIRibbonQatOverflowButtonText", resourceCulture);
            }
        }

        public static string UIRibbonTabItemOverflowButtonText {
            get {
                return ResourceManager.GetString("UIRibbonTabItemOverflowButtonText", resourceCulture);
            }
        }

        public static string UIStandaloneToolBarOverflowButtonText {
            get {
                return ResourceManager.GetString("UIStandaloneToolBarOverflowButtonText", resourceCulture);
            }
        }
    }
}
