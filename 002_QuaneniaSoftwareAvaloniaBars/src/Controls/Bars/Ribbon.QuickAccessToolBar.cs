namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
    using System;
    using System.Linq;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Presenters;
    using global::Avalonia.Data;
    using global::Avalonia.Input;
    using global::Avalonia.Layout;
    using global::Avalonia.VisualTree;
    using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
    using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
    using QuaneniaSoftware.UI.Avalonia.Controls.Converters;
    using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
    using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
    using QuaneniaSoftware.UI.Avalonia.Input;
    
    /// <summary>
    ///  is the root element of a ribbon-style interface.
    /// </summary>
    public partial class Ribbon : global::Avalonia.Controls.Primitives.SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {
        /// <summary>
        ///  Called when the QuickAccessToolBar property changes.
        /// </summary>
        private void OnQuickAccessToolBarChanged(AvaloniaPropertyChangedEventArgs e) {
            // The old tool bar's parent bindings and the values bound from the ribbon are cleared,
            // so it no longer follows this ribbon.
            if (e.OldValue is RibbonQuickAccessToolBar oldValue) {
                BarsHelper.ClearCommonParentElementPropertyBindings(oldValue);

                // Clear the data context that was assigned from the content
                if (isQuickAccessToolBarDataContextFromContent) {
                    oldValue.DataContext = null;
                }
                oldValue.ClearValue(RibbonQuickAccessToolBar.AllowLabelsProperty);
                oldValue.ClearValue(RibbonQuickAccessToolBar.LocationProperty);
                oldValue.ClearValue(ThemeProperty);
            }
            // The new tool bar receives the common parent bindings, and its labels, location and
            // theme follow the ribbon one way.
            if (e.NewValue is RibbonQuickAccessToolBar newValue) {
                // Copy common parent element bindings from this element to the new tool bar
                BarsHelper.BindToCommonPropertiesFromParentElement(newValue, this);
                newValue.BindToProperty(RibbonQuickAccessToolBar.AllowLabelsProperty, this, AllowLabelsOnQuickAccessToolBarProperty, BindingMode.OneWay);
                newValue.BindToProperty(RibbonQuickAccessToolBar.LocationProperty, this, QuickAccessToolBarLocationProperty, BindingMode.OneWay);
                newValue.BindToProperty(Control.ThemeProperty, this, QuickAccessToolBarThemeProperty, BindingMode.OneWay);
            }
            // CoerceQuickAccessToolBarMode depends on whether a tool bar exists, so the mode is
            // recoerced after every tool bar change.
            this.CoerceValue(QuickAccessToolBarModeProperty);
        }

        /// <summary>
        ///  Called when the location of the quick access tool bar changes.
        /// </summary>
        private void OnQuickAccessToolBarLocationChanged() {
            // The host moves first, then the separator and state are updated, and the event is
            // raised last so handlers see the new placement.
            UpdateQuickAccessToolBarHost(true);
            UpdateIsQuickAccessToolBarSeparatorVisible();
            UpdateQuickAccessToolBarLocationState();
            RaiseQuickAccessToolBarLocationChangedEvent();
        }

        /// <summary>
        ///  Called when the mode of the quick access tool bar changes.
        /// </summary>
        private void OnQuickAccessToolBarModeChanged() {
            UpdateQuickAccessToolBarHost(true);
            UpdateIsQuickAccessToolBarSeparatorVisible();
            UpdateQuickAccessToolBarModeState();
            RaiseQuickAccessToolBarModeChangedEvent();
        }

        /// <summary>
        ///  Updates the quick access tool bar from the content to display in it.
        /// </summary>
        private void UpdateQuickAccessToolBar() {
            var content = QuickAccessToolBarContent;
            // The flag is reset first and set again only when this method builds a tool bar and
            // assigns its DataContext.
            isQuickAccessToolBarDataContextFromContent = false;

            // Content that is already a tool bar is used as is. Any other content is wrapped by
            // the container from the template selector, with the content as DataContext. With no
            // selector, or a container of another type, the tool bar becomes null.
            if (content is RibbonQuickAccessToolBar quickAccessToolBar) {
                QuickAccessToolBar = quickAccessToolBar;
            }
            else {
                var itemContainerTemplateSelector = ItemContainerTemplateSelector;
                var createdToolBar = (itemContainerTemplateSelector is not null ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, content) : null) as RibbonQuickAccessToolBar;
                if (createdToolBar != null) {
                    createdToolBar.DataContext = content;
                    isQuickAccessToolBarDataContextFromContent = true;
                    QuickAccessToolBar = createdToolBar;
                }
                else {
                    QuickAccessToolBar = null;
                }
            }

            // The host is refreshed even when the tool bar is unchanged.
            UpdateQuickAccessToolBarHost(true);
        }

        /// <summary>
        ///  Places the quick access tool bar into the host that matches its mode and location, and removes it from all other hosts.
        /// </summary>
        /// <param name="attach"><c>true</c> to place the quick access tool bar into its host; <c>false</c> to remove it from all hosts.</param>
        private void UpdateQuickAccessToolBarHost(bool attach = true) {
            // A host is chosen only in Visible mode. For Above, the external title-bar host is
            // preferred over the presenter above.
            var quickAccessToolBar = QuickAccessToolBar;
            Control? host = null;

            if (attach && quickAccessToolBar != null && QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible) {
                if (QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above) {
                    host = (Control?)ExternalQuickAccessToolBarHost ?? QuickAccessToolBarAbovePresenter;
                }
                else {
                    host = QuickAccessToolBarBelowPresenter;
                }
            }

            // Detach from the hosts that are not used
            var externalHost = ExternalQuickAccessToolBarHost;
            // Assigning false replaces the visibility binding installed below, and ClearValue then
            // drops that local value. A detached host is therefore left hidden, empty and unbound.
            if (externalHost != null && externalHost != host) {
                externalHost.IsVisible = false;
                externalHost.Child = null;
                externalHost.ClearValue(Visual.IsVisibleProperty);
            }
            var abovePresenter = QuickAccessToolBarAbovePresenter;
            if (abovePresenter != null && abovePresenter != host) {
                abovePresenter.IsVisible = false;
                abovePresenter.Content = null;
                abovePresenter.ClearValue(Visual.IsVisibleProperty);
            }
            var belowPresenter = QuickAccessToolBarBelowPresenter;
            if (belowPresenter != null && belowPresenter != host) {
                belowPresenter.IsVisible = false;
                belowPresenter.Content = null;
                belowPresenter.ClearValue(Visual.IsVisibleProperty);
            }

            if (host == null) {
                return;
            }

            // When the host already holds this tool bar, nothing is reassigned or rebound.
            var isChanged = false;
            if (host is Decorator decorator) {
                isChanged = decorator.Child != quickAccessToolBar;
            }
            else if (host is ContentPresenter presenter) {
                isChanged = presenter.Content != quickAccessToolBar;
            }
            if (!isChanged) {
                return;
            }

            if (quickAccessToolBar != null) {
                // The tool bar learns whether it is in the title bar before it is attached, so its
                // window state is current on arrival.
                quickAccessToolBar.IsInWindowTitleBar = host == ExternalQuickAccessToolBarHost;
                UpdateQuickAccessToolBarWindowState();
            }

            if (host is Decorator hostDecorator) {
                hostDecorator.Child = quickAccessToolBar;
            }
            else if (host is ContentPresenter hostPresenter) {
                hostPresenter.Content = quickAccessToolBar;
            }

            // The host is visible only while IsCollapsed is not true.
            host.BindToProperty(Visual.IsVisibleProperty, this, IsCollapsedProperty, BindingMode.OneWay, new ComparisonConverter() { Operator = ComparisonConverterOperator.NotEqual, CompareTo = true }, null);
        }

        /// <summary>
        ///  Discovers the external quick access toolbar host that occurs in the visual tree.
        /// </summary>
        private void DiscoverExternalQuickAccessToolBarHost() {
            RibbonQuickAccessToolBarHost? host = null;
            if (AncestorTopLevel != null && AllowExternalQuickAccessToolBarHost) {
                // Takes the first RibbonQuickAccessToolBarHost among the top level's visual
                // descendants. The result is null when external hosting is disallowed or there is
                // no top level, and a null host detaches any current one.
                host = AncestorTopLevel.GetVisualDescendants().OfType<RibbonQuickAccessToolBarHost>().FirstOrDefault();
            }
            if (host != ExternalQuickAccessToolBarHost) {
                ExternalQuickAccessToolBarHost = host;
                if (QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above) {
                    UpdateQuickAccessToolBarHost(true);
                }
            }
        }
    }
}

#region bindings

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Presenters;
    using global::Avalonia.Data;
    using System.Linq;
    using QuaneniaSoftware.UI.Avalonia.Input;
    
    /// <summary>
    ///  is the root element of a ribbon-style interface.
    /// </summary>
    public partial class Ribbon {
        /// <summary>
        ///  Gets or sets the quick access tool bar presenter that exists above the ribbon.
        /// </summary>
        private ContentPresenter QuickAccessToolBarAbovePresenter {
            get => this.quickAccessToolBarAbovePresenter;
            set => this.quickAccessToolBarAbovePresenter = value;
        }

        /// <summary>
        ///  Gets or sets the quick access tool bar presenter that exists below the ribbon.
        /// </summary>
        private ContentPresenter QuickAccessToolBarBelowPresenter {
            get => this.quickAccessToolBarBelowPresenter;
            set => this.quickAccessToolBarBelowPresenter = value;
        }

        /// <summary>
        ///  Gets the quick access tools bar contained by this ribbon.
        /// </summary>
        internal RibbonQuickAccessToolBar QuickAccessToolBar {
            get => GetValue(QuickAccessToolBarProperty);
            private set => SetValue(QuickAccessToolBarProperty, value);
        }

        /// <summary>
        ///  Adds the specified element to the quick access tool bar, if possible, and shows a hidden quick access tool bar.
        /// </summary>
        /// <param name="element">The element being added.</param>
        public void AddToQuickAccessToolBar(AvaloniaObject? element) {
            // Passing true performs the add, and false only tests it. The mode is switched from
            // Hidden to Visible only after a successful add. SetCurrentValue changes it without
            // replacing a binding on the mode.
            var isAdded = QuickAccessToolBar?.TryAddElement(element, true) == true;
            if (isAdded && QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden) {
                SetCurrentValue(QuickAccessToolBarModeProperty, RibbonQuickAccessToolBarMode.Visible);
            }
        }

        /// <summary>
        ///  Gets a command that adds an element to the quick access toolbar contained by this .
        /// </summary>
        public System.Windows.Input.ICommand AddToQuickAccessToolBarCommand => this.addToQuickAccessToolBarCommand ??= new DelegateCommand<AvaloniaObject>(this.AddQuickAccessToolBarCommand, this.CanExecuteAddToQuickAccessToolBarCommand);

        /// <summary>
        ///  Gets or sets if the ribbon allows an external QAT host.
        /// </summary>
        public bool AllowExternalQuickAccessToolBarHost {
            get => GetValue(AllowExternalQuickAccessToolBarHostProperty);
            set => SetValue(AllowExternalQuickAccessToolBarHostProperty, value);
        }

        /// <summary>
        ///  Gets or sets whether the quick access tool bar will allow labels to be shown, regardless
        ///  of the minimized state of the .
        /// </summary>
        public bool AllowLabelsOnQuickAccessToolBar {
            get => GetValue(AllowLabelsOnQuickAccessToolBarProperty);
            set => SetValue(AllowLabelsOnQuickAccessToolBarProperty, value);
        }

        /// <summary>
        ///  Returns a value indicating whether the specified element would fit into the quick access toolbar.
        /// </summary>
        /// <param name="element">The element being tested.</param>
        /// <returns>
        ///  <c>true</c> if the element would fit; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanAddToQuickAccessToolBar(AvaloniaObject? element) {
            // Passing false only tests the add, so the tool bar is not changed.
            return QuickAccessToolBar?.TryAddElement(element, false) == true;
        }

        /// <summary>
        ///  Returns a value indicating whether the specified element would be removed from the quick access toolbar.
        /// </summary>
        /// <param name="element">The element being tested.</param>
        /// <returns>
        ///  <c>true</c> if the element exists and would be removed; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanRemoveFromQuickAccessToolBar(AvaloniaObject? element) {
            // Passing false only tests the removal, so the tool bar is not changed.
            return QuickAccessToolBar?.TryRemoveElement(element, false) == true;
        }

        /// <summary>
        ///  Gets a value indicating whether the quick access tool bar separator should be visible.
        /// </summary>
        public bool IsQuickAccessToolBarSeparatorVisible {
            get => GetValue(IsQuickAccessToolBarSeparatorVisibleProperty);
            private set => SetValue(IsQuickAccessToolBarSeparatorVisibleProperty, value);
        }

        /// <summary>
        ///  Gets or sets the content to display in the quick access tool bar.
        /// </summary>
        public object QuickAccessToolBarContent {
            get => GetValue(QuickAccessToolBarContentProperty);
            set => SetValue(QuickAccessToolBarContentProperty, value);
        }

        /// <summary>
        ///  Gets or sets the location of the quick access tool bar.
        /// </summary>
        public RibbonQuickAccessToolBarLocation QuickAccessToolBarLocation {
            get => GetValue(QuickAccessToolBarLocationProperty);
            set => SetValue(QuickAccessToolBarLocationProperty, value);
        }

        /// <summary>
        ///  Gets or sets the quick access tool bar mode.
        /// </summary>
        public RibbonQuickAccessToolBarMode QuickAccessToolBarMode {
            get => GetValue(QuickAccessToolBarModeProperty);
            set => SetValue(QuickAccessToolBarModeProperty, value);
        }

        /// <summary>
        ///  Gets or sets the theme that will be applied to the Quick Access Toolbar (QAT).
        /// </summary>
        public global::Avalonia.Styling.ControlTheme? QuickAccessToolBarTheme {
            get => GetValue(QuickAccessToolBarThemeProperty);
            set => SetValue(QuickAccessToolBarThemeProperty, value);
        }

        /// <summary>
        ///  Removes the specified element from the quick access tool bar, if possible.
        /// </summary>
        /// <param name="element">The element being removed.</param>
        public void RemoveFromQuickAccessToolBar(AvaloniaObject? element) {
            var quickAccessToolBar = QuickAccessToolBar;
            if (quickAccessToolBar == null) {
                return;
            }

            quickAccessToolBar.TryRemoveElement(element, true);
        }

        /// <summary>
        ///  Gets a command that removes an element from the quick access toolbar contained by this .
        /// </summary>
        public System.Windows.Input.ICommand RemoveFromQuickAccessToolBarCommand => this.removeFromQuickAccessToolBarCommand ??= new DelegateCommand<AvaloniaObject>(this.RemoveQuickAccessToolBarCommand, this.CanExecuteRemoveFromQuickAccessToolBarCommand);

        /// <summary>
        ///  Gets a command that sets either if the quick access tool bar is below the ribbon or above the ribbon.
        /// </summary>
        public System.Windows.Input.ICommand SetQuickAccessToolBarLocationCommand => this.setQuickAccessToolBarLocationCommand ??= new DelegateCommand<RibbonQuickAccessToolBarLocation>(this.SetQuickAccessToolBarLocationCommandExecute);

        /// <summary>
        ///  Gets a command that sets the quick access tool bar mode.
        /// </summary>
        public System.Windows.Input.ICommand SetQuickAccessToolBarModeCommand => this.setQuickAccessToolBarModeCommand ??= new DelegateCommand<RibbonQuickAccessToolBarMode>(this.SetQuickAccessToolBarModeCommandExecute);

        /// <summary>
        ///  Gets a command that toggles whether the quick access tool bar allows labels when minimized.
        /// </summary>
        public System.Windows.Input.ICommand ToggleAllowLabelsOnQuickAccessToolBarCommand => this.toggleAllowLabelsOnQuickAccessToolBarCommand ??= new DelegateCommand<object>(this.ToggleAllowLabelsOnQuickAccessToolBarCommandExecute);

        /// <summary>
        ///  Called when the TabRowToolBar property changes.
        /// </summary>
        private void OnTabRowToolBarChanged(AvaloniaPropertyChangedEventArgs e) {
            // Mirrors the quick access tool bar handling, but only the theme is bound from the
            // ribbon.
            if (e.OldValue is RibbonTabRowToolBar oldValue) {
                BarsHelper.ClearCommonParentElementPropertyBindings(oldValue);
                // Clear the data context that was assigned from the content
                if (isTabRowToolBarDataContextFromContent) {
                    oldValue.DataContext = null;
                }
                oldValue.ClearValue(ThemeProperty);
            }

            if (e.NewValue is RibbonTabRowToolBar newValue) {
                // Copy common parent element bindings from from this element to that element
                BarsHelper.BindToCommonPropertiesFromParentElement(newValue, this);
                newValue.BindToProperty(Control.ThemeProperty, this, TabRowToolBarThemeProperty, BindingMode.OneWay);
            }
        }

        /// <summary>
        ///  Gets the tab row tools bar contained by this ribbon.
        /// </summary>
        internal RibbonTabRowToolBar TabRowToolBar {
            get => GetValue(TabRowToolBarProperty);
            private set => SetValue(TabRowToolBarProperty, value);
        }

        /// <summary>
        ///  Gets the presenter that contains the tab row tools bar.
        /// </summary>
        internal ContentPresenter TabRowToolBarPresenter {
            get => this.tabRowToolBarPresenter;
            private set => this.tabRowToolBarPresenter = value;
        }

        /// <summary>
        ///  Updates the content being hosted by the tab row tool bar presenter.
        /// </summary>
        private void UpdateTabRowToolBar() {
            object? content = TabRowToolBarContent;
            isTabRowToolBarDataContextFromContent = false;

            if (content is RibbonTabRowToolBar tabRowToolBar) {
                TabRowToolBar = tabRowToolBar;
            }
            else {
                var itemContainerTemplateSelector = ItemContainerTemplateSelector;
                var createdToolBar = (itemContainerTemplateSelector is not null ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, content) : null) as RibbonTabRowToolBar;
                if (createdToolBar != null) {
                    createdToolBar.DataContext = content;
                    isTabRowToolBarDataContextFromContent = true;
                    TabRowToolBar = createdToolBar;
                }
                else {
                    TabRowToolBar = null;
                }
            }

            // The tool bar properties are updated even before the template supplies a presenter.
            var presenter = TabRowToolBarPresenter;
            if (presenter is null) {
                return;
            }

            // When no tool bar could be made, the raw content is presented, so content of another
            // type still shows.
            presenter.Content = TabRowToolBar ?? content;
        }

        /// <summary>
        ///  Gets or sets the content to display in the tab row tool bar.
        /// </summary>
        public object? TabRowToolBarContent {
            get => GetValue(TabRowToolBarContentProperty);
            set => SetValue(TabRowToolBarContentProperty, value);
        }

        /// <summary>
        ///  Gets or sets the theme that will be applied to the tab row tool bar.
        /// </summary>
        public global::Avalonia.Styling.ControlTheme? TabRowToolBarTheme {
            get => GetValue(TabRowToolBarThemeProperty);
            set => SetValue(TabRowToolBarThemeProperty, value);
        }
    }
}

#endregion bindings

#region properties

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Data;
    using global::Avalonia.Input;
    using System;
    using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
    using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
    
    /// <summary>
    ///  is the root element of a ribbon-style interface.
    /// </summary>
    public partial class Ribbon {
        /// <summary>
        ///  Gets or sets the element that represents the ancestor visual top level.
        /// </summary>
        internal TopLevel? AncestorTopLevel {
            get => this.ancestorTopLevel;
            private set {
                // An unchanged value is ignored. The old window is unsubscribed before switching,
                // so activation handlers are attached only once.
                if (this.ancestorTopLevel == value) {
                    return;
                }

                if (this.ancestorTopLevel is WindowBase ancestorWindow) {
                    ancestorWindow.Activated -= this.OnWindowActivationChanged;
                    ancestorWindow.Deactivated -= this.OnWindowActivationChanged;
                }
                this.ancestorTopLevel = value;
                if (this.ancestorTopLevel is WindowBase revisedAncestorWindow) {
                    revisedAncestorWindow.Activated += this.OnWindowActivationChanged;
                    revisedAncestorWindow.Deactivated += this.OnWindowActivationChanged;
                    if (revisedAncestorWindow is RibbonWindow) {
                        // Style priority lets a local value of AllowExternalQuickAccessToolBarHost
                        // still override this default.
                        this.SetValue(AllowExternalQuickAccessToolBarHostProperty, true, BindingPriority.Style);
                    }
                }
                // The top level changed, so the external host must be searched for again.
                this.DiscoverExternalQuickAccessToolBarHost();
            }
        }
        /// <summary>
        ///  Gets or sets the element that represents a user hosted adapter that provides a reference to a 
        ///  associated with a quick access tool bar located above the ribbon.
        /// </summary>
        internal RibbonQuickAccessToolBarHost? ExternalQuickAccessToolBarHost {
            get => this.externalQuickAccessToolBarHost;
            set {
                if (this.externalQuickAccessToolBarHost == value) {
                    return;
                }

                if (this.externalQuickAccessToolBarHost != null) {
                    this.externalQuickAccessToolBarHost.ClearValue(StyledElement.DataContextProperty);
                    this.externalQuickAccessToolBarHost.ContextRequested -= this.OnExternalQuickAccessToolBarHostContextRequested;
                    this.externalQuickAccessToolBarHost.KeyDown -= this.OnExternalQuickAccessToolBarHostKeyDown;
                }
                // The old host is emptied while the field still points to it. The tool bar is
                // placed again once the new host is assigned.
                UpdateQuickAccessToolBarHost(false);
                this.externalQuickAccessToolBarHost = value;
                UpdateQuickAccessToolBarHost(true);
                if (this.externalQuickAccessToolBarHost != null) {
                    // The new host follows the ribbon's DataContext one way and forwards context
                    // requests and keys to the ribbon. The old host's subscriptions are removed
                    // above, so handlers never accumulate.
                    this.externalQuickAccessToolBarHost.BindToProperty(StyledElement.DataContextProperty, this, StyledElement.DataContextProperty, BindingMode.OneWay);
                    this.externalQuickAccessToolBarHost.ContextRequested += this.OnExternalQuickAccessToolBarHostContextRequested;
                    this.externalQuickAccessToolBarHost.KeyDown += this.OnExternalQuickAccessToolBarHostKeyDown;
                }
            }
        }

        /// <summary>
        ///  Called when the ancestor window is activated or deactivated.
        /// </summary>
        private void OnWindowActivationChanged(object? sender, EventArgs e) {
            UpdateQuickAccessToolBarWindowState();
        }
    }
}
#endregion properties
