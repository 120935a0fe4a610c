using System;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {

	/// <summary>
	/// Provides an abstract base class from which bar gallery controls, such as the <see cref="BarGallery" />, should inherit.
	/// </summary>
	public abstract class BarGalleryBase : SelectingItemsControl, ICommandSource, ISupportsCoerceLabel {
		private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarGalleryBase));

		#region Private Types

		/// <summary>
		/// The states of the item preview.
		/// </summary>
		private enum PreviewState {
			/// <summary>
			/// No timer running and no preview shown.
			/// </summary>
			None,
			/// <summary>
			/// Waiting for the first preview after a highlight.
			/// </summary>
			InitialDelay,
			/// <summary>
			/// A preview is showing and the next one waits for the between delay.
			/// </summary>
			BetweenDelay,
			/// <summary>
			/// A preview is showing and the timer is stopped.
			/// </summary>
			Previewing,
		}

		#endregion

		#region Private Fields

		private bool ignoreHighlightPropertyChanges;
		private PreviewState previewState;
		/// <summary>
		/// Item to preview when the timer fires. It is cleared on every reset.
		/// </summary>
		private object? highlightedItemWhenPreviewStarted;
		private DispatcherTimer? previewTimer;
		/// <summary>
		/// Starts true, so the control is enabled until a command reports it cannot execute.
		/// </summary>
		private bool controlAllowsSelection = true;

		#endregion

		#region Routed Events and Properties

		/// <summary>
		/// Identifies the <see cref="HighlightedItemChanged" /> routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> HighlightedItemChangedEvent =
			RoutedEvent.Register<BarGalleryBase, RoutedEventArgs>(nameof(HighlightedItemChanged), RoutingStrategies.Bubble);

		/// <summary>
		/// Identifies the <see cref="BetweenPreviewDelay" /> property.
		/// </summary>
		public static readonly StyledProperty<int> BetweenPreviewDelayProperty =
			AvaloniaProperty.Register<BarGalleryBase, int>(nameof(BetweenPreviewDelay), 0);

		/// <summary>
		/// Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar" /> property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty =
			BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarGalleryBase>(new StyledPropertyMetadata<bool>(true));

		/// <summary>
		/// Identifies the <see cref="Command" /> property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> CommandProperty =
			AvaloniaProperty.Register<BarGalleryBase, ICommand?>(nameof(Command), enableDataValidation: true);

		/// <summary>
		/// Identifies the <see cref="CommandParameter" /> property.
		/// </summary>
		public static readonly StyledProperty<object?> CommandParameterProperty =
			AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(CommandParameter));

		/// <summary>
		/// Identifies the <see cref="HighlightedItem" /> property.
		/// </summary>
		public static readonly StyledProperty<object?> HighlightedItemProperty =
			AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(HighlightedItem));

		/// <summary>
		/// Identifies the <see cref="InitialPreviewDelay" /> property.
		/// </summary>
		public static readonly StyledProperty<int> InitialPreviewDelayProperty =
			AvaloniaProperty.Register<BarGalleryBase, int>(nameof(InitialPreviewDelay), 300);

		/// <summary>
		/// Identifies the <see cref="IsSelectionSupported" /> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsSelectionSupportedProperty =
			AvaloniaProperty.Register<BarGalleryBase, bool>(nameof(IsSelectionSupported), true);

		/// <summary>
		/// Identifies the item container template selector property.
		/// </summary>
		public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty =
			BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="ItemSpacing" /> property.
		/// </summary>
		public static readonly StyledProperty<double> ItemSpacingProperty =
			AvaloniaProperty.Register<BarGalleryBase, double>(nameof(ItemSpacing), 0.0);

		/// <summary>
		/// Identifies the <see cref="Key" /> property.
		/// </summary>
		public static readonly StyledProperty<string?> KeyProperty =
			BarControlService.KeyProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="Label" /> property.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty =
			BarControlService.LabelProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="LargeIcon" /> property.
		/// </summary>
		public static readonly StyledProperty<object?> LargeIconProperty =
			BarControlService.LargeIconProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="MediumIcon" /> property.
		/// </summary>
		public static readonly StyledProperty<object?> MediumIconProperty =
			BarControlService.MediumIconProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="MinItemHeight" /> property.
		/// </summary>
		public static readonly StyledProperty<double> MinItemHeightProperty =
			AvaloniaProperty.Register<BarGalleryBase, double>(nameof(MinItemHeight), 16.0);

		/// <summary>
		/// Identifies the <see cref="MinItemWidth" /> property.
		/// </summary>
		public static readonly StyledProperty<double> MinItemWidthProperty =
			AvaloniaProperty.Register<BarGalleryBase, double>(nameof(MinItemWidth), 16.0);

		/// <summary>
		/// Identifies the <see cref="PreviewedItem" /> property.
		/// </summary>
		public static readonly StyledProperty<object?> PreviewedItemProperty =
			AvaloniaProperty.Register<BarGalleryBase, object?>(nameof(PreviewedItem));

		/// <summary>
		/// Identifies the <see cref="SmallIcon" /> property.
		/// </summary>
		public static readonly StyledProperty<object?> SmallIconProperty =
			BarControlService.SmallIconProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="StaysOpenOnClick" /> property.
		/// </summary>
		public static readonly StyledProperty<bool> StaysOpenOnClickProperty =
			AvaloniaProperty.Register<BarGalleryBase, bool>(nameof(StaysOpenOnClick), false);

		/// <summary>
		/// Identifies the <see cref="Title" /> property.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty =
			BarControlService.TitleProperty.AddOwner<BarGalleryBase>();

		/// <summary>
		/// Identifies the <see cref="UseAccentedItemBorder" /> property.
		/// </summary>
		public static readonly StyledProperty<bool> UseAccentedItemBorderProperty =
			AvaloniaProperty.Register<BarGalleryBase, bool>(nameof(UseAccentedItemBorder), false);

		#endregion

		#region Object Lifetime

		/// <summary>
		/// Initializes the <see cref="BarGalleryBase" /> class.
		/// </summary>
		static BarGalleryBase() {
			// IsEnabled is forced to false whenever the command refuses execution for the current
			// selection. Otherwise the value requested by styles or bindings passes through
			// unchanged.
			IsEnabledProperty.OverrideMetadata<BarGalleryBase>(new StyledPropertyMetadata<bool>(true, BindingMode.Default, CoerceIsEnabled));

			CommandProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnCommandPropertyValueChanged(e));
			HighlightedItemProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnHighlightedItemPropertyValueChanged(e));
			IsKeyboardFocusWithinProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnIsKeyboardFocusWithinChanged(e));
			IsSelectionSupportedProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnIsSelectionSupportedPropertyValueChanged(e));
			// A new selector only takes effect when containers are rebuilt.
			ItemContainerTemplateSelectorProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.RefreshContainers());
			ItemSpacingProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnItemSpacingPropertyValueChanged(e));
			MinItemHeightProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnMinItemHeightPropertyValueChanged(e));
			MinItemWidthProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnMinItemWidthPropertyValueChanged(e));
			PreviewedItemProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.OnPreviewedItemPropertyValueChanged(e));
			// Existing containers get the new value here, and new ones get it when prepared.
			UseAccentedItemBorderProperty.Changed.AddClassHandler<BarGalleryBase>((x, e) => x.RefreshAccentedBorders());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarGalleryBase" /> class.
		/// </summary>
		protected BarGalleryBase() {
			QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);

			this.CoerceValue(KeyProperty);
			this.SelectionChanged += this.OnSelectionChanged;
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the <see cref="HighlightedItem" /> property value changes.
		/// </summary>
		public event EventHandler<RoutedEventArgs> HighlightedItemChanged {
			// Handlers are added for both direct and bubbling routes of the event.
			add => this.AddHandler(HighlightedItemChangedEvent, value, RoutingStrategies.Direct | RoutingStrategies.Bubble);
			remove => this.RemoveHandler(HighlightedItemChangedEvent, value);
		}

		#endregion

		#region ICommandSource

		void ICommandSource.CanExecuteChanged(object sender, EventArgs e) {
			this.OnCommandCanExecuteChanged(sender, e);
		}

		/// <summary>
		/// Callers that go through ICommandSource get the selected item as the parameter, not the
		/// CommandParameter property value.
		/// </summary>
		object? ICommandSource.CommandParameter => base.SelectedItem;

		#endregion

		#region Private Event Handlers

		/// <summary>
		/// Occurs when the command's ability to execute changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event parameters.</param>
		private void OnCommandCanExecuteChanged(object? sender, EventArgs e) {
			this.UpdateIsEnabled();
		}

		/// <summary>
		/// Occurs when the selection changes.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event parameters.</param>
		private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) {
			// SelectionChanged bubbles, so changes raised by nested selecting controls are ignored
			// here.
			if (e.Source != this)
				return;

			// When selection is unsupported, any selection is cleared at once. That raises a
			// second SelectionChanged, which passes through here with a null item.
			if ((!this.IsSelectionSupported) && (base.SelectedItem != null))
				base.SelectedItem = null;

			// CanExecute is evaluated against the selected item, so the enabled state can change
			// with every selection.
			this.UpdateIsEnabled();
		}

		#endregion

		#region Private Methods

		private static bool CoerceIsEnabled(AvaloniaObject obj, bool value) {
			// A false here wins over any requested value. The IsCommandEnabled setter re-runs this
			// coercion after controlAllowsSelection changes.
			if (!((BarGalleryBase) obj).controlAllowsSelection) return false;
			return value;
		}

		/// <summary>
		/// Gets or sets whether the command allows the control to be enabled.
		/// </summary>
		private bool IsCommandEnabled {
			get => controlAllowsSelection;
			set {
				if (controlAllowsSelection == value)
					return;
				this.controlAllowsSelection = value;
				this.CoerceValue(IsEnabledProperty);
			}
		}

		/// <summary>
		/// Clears the preview and the previewed item.
		/// </summary>
		private void ClearPreview() {
			// The timer is stopped and the state reset before PreviewedItem is cleared, so no
			// later tick can bring a preview back. Clearing PreviewedItem also sends CancelPreview
			// for the old item.
			this.ResetPreviewTimer(PreviewState.None);
			this.PreviewedItem = null;
		}

		/// <summary>
		/// Transfers the accented border setting to all item containers.
		/// </summary>
		private void RefreshAccentedBorders() {
			BarsHelper.TransferPropertyValueToItemsControlChildren<BarGalleryItem>(this, BarGalleryItem.UseAccentedBorderProperty, _ => this.UseAccentedItemBorder);
		}

		/// <summary>
		/// Requests a preview of the specified item.
		/// </summary>
		/// <param name="item">The item to preview.</param>
		private void RequestPreview(object? item) {
			// A null highlight never starts a timer. Clearing the preview goes through
			// ClearPreview instead.
			if (item == null)
				return;

			// A tick previews this recorded item, not whatever is highlighted when the timer
			// fires.
			highlightedItemWhenPreviewStarted = item;
			// While a delay is already running, only the pending item is replaced and the timer
			// keeps its schedule. Once a preview is showing, the next one waits
			// BetweenPreviewDelay instead of the longer initial delay.
			switch (previewState) {
				case PreviewState.None:
					this.StartPreviewTimer(PreviewState.InitialDelay);
					break;
				case PreviewState.Previewing:
					this.StartPreviewTimer(PreviewState.BetweenDelay);
					break;
			}
		}

		/// <summary>
		/// Stops the preview timer and optionally updates the preview state.
		/// </summary>
		/// <param name="state">The new preview state, if any.</param>
		private void ResetPreviewTimer(PreviewState? state = null) {
			// The pending item is dropped even when the state is left unchanged.
			highlightedItemWhenPreviewStarted = null;
			if (state.HasValue)
				previewState = state.Value;

			// The timer is null until the first preview request, so nothing needs stopping before
			// that.
			if (previewTimer?.IsEnabled ?? false)
				previewTimer.Stop();
		}

		/// <summary>
		/// Restarts the initial preview delay while it is pending.
		/// </summary>
		private void RestartInitialPreviewDelay() {
			if (previewState == PreviewState.InitialDelay)
				this.StartPreviewTimer(PreviewState.InitialDelay);
		}

		/// <summary>
		/// Starts the preview timer for the specified state.
		/// </summary>
		/// <param name="state">The preview state to apply.</param>
		private void StartPreviewTimer(PreviewState state) {
			if (this.previewTimer != null) {
				if (this.previewTimer.IsEnabled)
					this.previewTimer.Stop();
			}
			else {
				// The timer is created once and reused, so the Tick handler is attached exactly
				// once.
				this.previewTimer = new DispatcherTimer();
				this.previewTimer.Tick += this.PreviewTimer_Tick;
			}

			this.previewState = state;
			int interval = ((state == PreviewState.InitialDelay) ? this.InitialPreviewDelay : this.BetweenPreviewDelay);
			// Zero or negative delays are raised to 1 ms. For example, the default
			// BetweenPreviewDelay of 0 gives 1 ms, and InitialPreviewDelay 300 gives 300 ms.
			this.previewTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(1, interval));
			this.previewTimer.Start();
		}

		/// <summary>
		/// Updates the enabled state based on the command.
		/// </summary>
		private void UpdateIsEnabled() {
			// Without a command the control is never disabled by this logic.
			if (this.Command == null)
				this.IsCommandEnabled = true;
			else
				this.IsCommandEnabled = QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.CanExecute(this.Command, base.SelectedItem);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Highlights the item.
		/// </summary>
		/// <param name="item">The item to highlight.</param>
		internal void HighlightItem(object? item) {
			// Set the highlighted item
			this.HighlightedItem = item;

			// Clear any preview if nothing is highlighted
			if (item == null) {
				this.ClearPreview();
				return;
			}

			// When no BarGalleryItem container exists for the item, the highlight is still set but
			// nothing is scrolled.
			var container = (this.ContainerFromItem(item) as BarGalleryItem);
			if (container == null)
				return;

			// Bring into view
			container.BringIntoView();
		}


		/// <summary>
		/// Highlights the next item, based on navigation direction.
		/// </summary>
		/// <param name="direction">The <see cref="NavigationDirection" />.</param>
		/// <param name="canFocusExternal">Whether the next highlighted item can receive focus outside of the bar gallery.</param>
		/// <returns>An object representing the newly highlighted item or <c>null</c> if there is no highlighted item.</returns>
		internal object? HighlightNextItem(NavigationDirection direction, bool canFocusExternal) {
			// An empty gallery returns null and leaves the highlight untouched.
			if (this.Items.Count <= 0)
				return null;

			// The starting point falls back to the selected item when nothing is highlighted.
			object? itemBeingHighlighted = this.HighlightedItem;
			if (itemBeingHighlighted == null)
				itemBeingHighlighted = this.SelectedItem;

			var itemBeingHighlightedContainer = (itemBeingHighlighted != null) ? (this.ContainerFromItem(itemBeingHighlighted) as BarGalleryItem) : null;
			if (itemBeingHighlightedContainer != null) {
				// Spatial navigation among containers is tried first. Its result is accepted only
				// if the container belongs to this gallery and its item is in Items.
				var nextContainer = KeyboardNavigationHelper.GetNext(itemBeingHighlightedContainer, direction, this) as Control;
				if ((nextContainer != null) && (ItemsControl.ItemsControlFromItemContainer(nextContainer) == this)) {
					// Items that are their own containers map to no separate item, so the
					// container itself stands in for the item.
					var nextItem = this.ItemFromContainer(nextContainer) ?? nextContainer;
					if ((nextItem != null) && this.Items.Contains(nextItem)) {
						this.HighlightItem(nextItem);
						return nextItem;
					}
				}
			}

			// Previous, First, Left and Up move backward. Every other direction, including Last,
			// moves forward.
			bool goingForward;
			switch (direction) {
				case NavigationDirection.Previous:
				case NavigationDirection.First:
				case NavigationDirection.Left:
				case NavigationDirection.Up:
					goingForward = false;
					break;
				default:
					goingForward = true;
					break;
			}

			// With no starting item this is -1, and SelectedIndex may also be -1. Going forward,
			// -1 then means Skip(0), which is the first item. Going backward, the wrap takes the
			// last item.
			int itemBeingHighlightedIndex = this.Items.IndexOf(itemBeingHighlighted);
			if (itemBeingHighlightedIndex == -1)
				itemBeingHighlightedIndex = this.SelectedIndex;

			object? containerFromThis = null;
			if (goingForward) {
				if (itemBeingHighlightedIndex < this.Items.Count - 1)
					containerFromThis = this.Items.Skip(itemBeingHighlightedIndex + 1).FirstOrDefault(i => !(i is CollectionViewGroup));

				// At the end of the list, focus may move to the next element in the top level.
				// Null is returned when focus actually left the gallery.
				if (canFocusExternal && (containerFromThis == null)) {
					var topLevel = TopLevel.GetTopLevel(this);
					var visualChildOutsidePanel = (topLevel != null) ? (KeyboardNavigationHelper.GetNext(this, direction, topLevel)) : null;
					if ((visualChildOutsidePanel != null) && visualChildOutsidePanel.Focus())
						return null;
				}

				// Wrap around to the first item
				if ((containerFromThis == null) && (itemBeingHighlightedIndex > 0))
					containerFromThis = this.Items.Take(itemBeingHighlightedIndex).FirstOrDefault(i => !(i is CollectionViewGroup));
			}
			else {
				if (itemBeingHighlightedIndex > 0)
					containerFromThis = this.Items.Take(itemBeingHighlightedIndex).LastOrDefault(i => !(i is CollectionViewGroup));

				if (canFocusExternal && (containerFromThis == null)) {
					var topLevel = TopLevel.GetTopLevel(this);
					var visualChildOutsidePanel = (topLevel != null) ? (KeyboardNavigationHelper.GetNext(this, direction, topLevel)) : null;
					if ((visualChildOutsidePanel != null) && visualChildOutsidePanel.Focus())
						return null;
				}

				// Wrap around to the last item
				if ((containerFromThis == null) && (itemBeingHighlightedIndex < this.Items.Count - 1))
					containerFromThis = this.Items.Skip(itemBeingHighlightedIndex + 1).LastOrDefault(i => !(i is CollectionViewGroup));
			}

			// Select the next item
			if (containerFromThis != null)
				this.HighlightItem(containerFromThis);

			// This is an item, not a container, or null when nothing was found or focus left the
			// gallery.
			return containerFromThis;
		}

		/// <summary>
		/// Invokes the command for an item.
		/// </summary>
		/// <param name="container">The <see cref="BarGalleryItem" />.</param>
		internal void NotifyItemClick(BarGalleryItem container) {
			// Get the item for the container
			object? item = this.ItemFromContainer(container);

			// Transfer to gallery
			this.SelectItemAndExecuteCommand(item);
		}

		/// <summary>
		/// Selects the item and executes its command.
		/// </summary>
		/// <param name="item">The item to select.</param>
		/// <returns>
		/// <c>true</c> if the command was handled; otherwise, <c>false</c>.
		/// </returns>
		internal bool SelectItemAndExecuteCommand(object? item) {
			// Set the selected item
			this.SelectedItem = item;

			// Execute
			return QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.Invoke(this.Command, item, CommandOperation.Execute);
		}

		/// <summary>
		/// Updates the highlighted item based on the item's highlight status.
		/// </summary>
		/// <param name="container">The item.</param>
		/// <param name="isHighlighted">Whether the item is highlighted.</param>
		internal void UpdateHighlightedItem(BarGalleryItem container, bool isHighlighted) {
			// An unhighlight only clears the property if it still points at this container's item.
			// A late notification from an old container therefore cannot wipe out a newer
			// highlight.
			object? item = this.ItemFromContainer(container);
			if (isHighlighted)
				this.HighlightedItem = item;
			else {
				if (this.HighlightedItem == item)
					this.HighlightedItem = null;
			}
		}

		#endregion

		#region Property Changed Handlers

		/// <summary>
		/// Called when the value of the <see cref="CommandProperty" /> changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		private void OnCommandPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
			// Subscriptions are changed here only while attached. The attach and detach overrides
			// handle them otherwise, so a control off the logical tree keeps no CanExecuteChanged
			// handler on the command.
			if (((ILogical) this).IsAttachedToLogicalTree) {
				// Unsubscribe from old command
				var (oldCommand, newCommand) = e.GetOldAndNewValue<ICommand?>();
				if (oldCommand != null)
					oldCommand.CanExecuteChanged -= this.OnCommandCanExecuteChanged;

				// Subscribe to new command
				if (newCommand != null)
					newCommand.CanExecuteChanged += this.OnCommandCanExecuteChanged;
			}

			// The enabled state and the coerced tooltip, label and key tip values are refreshed
			// for the new command.
			this.UpdateIsEnabled();
			ScreenTipService.RequestCoerceToolTipPropertyValue(this);
			BarControlService.RequestCoerceLabelPropertyValue(this);
			if (this is ISupportsCoerceKeyTipText)
				KeyTipService.RequestCoerceKeyTipTextPropertyValue(this);
		}

		/// <summary>
		/// Called when the value of the <see cref="HighlightedItemProperty" /> changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		private void OnHighlightedItemPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
			// Changes made while containers are being updated are not handled again. They neither
			// touch containers, restart the preview nor raise HighlightedItemChanged.
			if (ignoreHighlightPropertyChanges)
				return;

			var oldSelectedItem = e.OldValue;
			var newSelectedItem = e.NewValue;
			try {
				ignoreHighlightPropertyChanges = true;

				// Unhighlight old item
				if (oldSelectedItem != null) {
					if (ContainerFromItem(oldSelectedItem) is BarGalleryItem oldContainer)
						oldContainer.HasHighlight = false;
				}

				// Highlight new selected item
				if (newSelectedItem != null) {
					if (ContainerFromItem(newSelectedItem) is BarGalleryItem newContainer)
						newContainer.HasHighlight = true;
				}
				this.RequestPreview(newSelectedItem);
			}
			finally {
				// The guard is released even if a container update throws.
				ignoreHighlightPropertyChanges = false;
			}

			// Raised only for the outer change, after the guard is released.
			OnHighlightedItemChanged();
		}

		/// <summary>
		/// Called when the <see cref="InputElement.IsKeyboardFocusWithin" /> property value changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		protected virtual void OnIsKeyboardFocusWithinChanged(AvaloniaPropertyChangedEventArgs e) {
			// Check for no longer focused, which should clear any preview
			if (false.Equals(e.NewValue))
				this.ClearPreview();
		}

		/// <summary>
		/// Called when the value of the <see cref="IsSelectionSupportedProperty" /> property changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		private void OnIsSelectionSupportedPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
			// Turning selection support off drops the current selection immediately.
			if ((e.NewValue is bool isSelectionSupported) && (!isSelectionSupported))
				base.SelectedItem = null;
		}

		/// <summary>
		/// Called when the value of the <see cref="ItemSpacingProperty" /> property changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		protected virtual void OnItemSpacingPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) { }

		/// <summary>
		/// Called when the value of the <see cref="MinItemHeightProperty" /> changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		protected virtual void OnMinItemHeightPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) { }

		/// <summary>
		/// Called when the value of the <see cref="MinItemWidthProperty" /> changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		protected virtual void OnMinItemWidthPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) { }

		/// <summary>
		/// Called when the value of the <see cref="PreviewedItemProperty" /> changes.
		/// </summary>
		/// <param name="e">The event parameters.</param>
		private void OnPreviewedItemPropertyValueChanged(AvaloniaPropertyChangedEventArgs e) {
			var previewedItem = e.NewValue;
			var oldValue = e.OldValue;
			// The old item's preview is cancelled before the new one starts. Setting the value to
			// null only cancels. Both calls use Command, not CommandParameter.
			if (oldValue != null)
				QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.Invoke(this.Command, oldValue, CommandOperation.CancelPreview);
			if (previewedItem != null)
				QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.Invoke(this.Command, previewedItem, CommandOperation.Preview);
		}

		/// <summary>
		/// Called when the preview timer ticks.
		/// </summary>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="e">The event parameters.</param>
		private void PreviewTimer_Tick(object? sender, EventArgs e) {
			var oldPreviewState = previewState;
			// A tick outside a delay state only stops the timer.
			if ((oldPreviewState != PreviewState.InitialDelay) && (oldPreviewState != PreviewState.BetweenDelay)) {
				this.ResetPreviewTimer();
				return;
			}

			// Preview the pending item
			var previewedItem = highlightedItemWhenPreviewStarted ?? this.HighlightedItem;
			// Resetting first makes the timer one-shot. Previewing is entered only if there is
			// something to preview.
			this.ResetPreviewTimer(previewedItem != null ? PreviewState.Previewing : PreviewState.None);
			this.PreviewedItem = previewedItem;
		}

		#endregion

		#region Overridden Methods

		/// <summary>
		/// Undoes the effects of the PrepareContainerForItemOverride method.
		/// </summary>
		/// <param name="container">The container element.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			// Transfer properties
			BarsHelper.ClearCommonParentElementPropertyBindings(container, []);

			// Update highlighted status
			if (container is BarGalleryItem container1)
				this.UpdateHighlightedItem(container1, false);

			// The highlight is released before base cleanup, while the container still maps to its
			// item.
			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Creates or identifies the element used to display the specified item.
		/// </summary>
		/// <param name="item">The data item.</param>
		/// <param name="index">The index of the data item.</param>
		/// <param name="recycleKey">The key identifying the kind of container to create.</param>
		/// <returns>A <see cref="Control" />.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
	        var selector = BarControlService.GetItemContainerTemplateSelector(this);
	        var container = selector != null ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null;
	        // Used when there is no selector or the selector produces no container.
	        if (container == null) {
		        return new BarGalleryItem();
	        }

	        return container;
        }

		/// <summary>
		/// Determines whether a container should be created for the specified item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The index of the item.</param>
		/// <param name="recycleKey">The recycle key.</param>
		/// <returns>
		/// <c>true</c> if the item is not a <see cref="Visual" />; otherwise <c>false</c>.
		/// </returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
			// Visual items act as their own containers and take no recycle key.
			if (item is Visual) {
				recycleKey = null;
				return false;
			}

			recycleKey = ItemsControl.DefaultRecycleKey;
			return true;
		}


		/// <summary>
		/// Called when the control is added to a tree that has a valid logical parent.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnAttachedToLogicalTree(e);
			// Resubscribes on attach, mirroring the detach override. UpdateIsEnabled catches any
			// CanExecute change missed while detached.
			if (this.Command != null) {
				this.Command.CanExecuteChanged += this.OnCommandCanExecuteChanged;
				this.UpdateIsEnabled();
			}
		}

		/// <summary>
		/// Called when the control is removed from a tree that has a valid logical parent.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnDetachedFromLogicalTree(e);

			if (this.Command != null) {
				this.Command.CanExecuteChanged -= this.OnCommandCanExecuteChanged;
			}
		}

		/// <summary>
		/// Called when the control is removed from a tree that has a valid visual parent.
		/// </summary>
		/// <param name="e">The event args.</param>
		protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
			// Reset state back to non-highlighted
			this.HighlightedItem = null;
			// Setting HighlightedItem to null does not stop a running timer, so the preview is
			// cleared explicitly. A reattached gallery then starts again with the initial delay.
			this.ClearPreview();

			base.OnDetachedFromVisualTree(e);
		}

		/// <summary>
		/// Raises the <see cref="HighlightedItemChanged" /> event.
		/// </summary>
		protected virtual void OnHighlightedItemChanged() {
			// Source is this gallery, and the event bubbles from here.
			RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = HighlightedItemChangedEvent, Source = this };
			base.RaiseEvent(args);
		}

		/// <summary>
		/// Handles pointer exited to stop the preview.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnPointerExited(PointerEventArgs e) {
			base.OnPointerExited(e);
			// Derived classes can keep a preview alive after the pointer leaves.
			if (!this.CanStopPreviewingOnMouseLeave)
				return;
			this.ClearPreview();
		}

		/// <summary>
		/// Handles pointer moved to restart a pending initial preview delay.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnPointerMoved(PointerEventArgs e) {
			base.OnPointerMoved(e);
			this.RestartInitialPreviewDelay();
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		/// <param name="container">The container.</param>
		/// <param name="item">The item.</param>
		/// <param name="index">The index.</param>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
			// Transfer properties
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, []);
			// Pushes the current accent setting to each new container. RefreshAccentedBorders
			// covers later changes to the property.
			BarsHelper.TransferPropertyValueToControlChild<BarGalleryItem>(container, BarGalleryItem.UseAccentedBorderProperty, this.UseAccentedItemBorder);

			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString(){
			return $"{GetType().FullName}[Label='{this.Label}', Items.Count={this.Items.Count}]";
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Scrolls the selected item into view.
		/// </summary>
		/// <param name="canFocus">Whether the control can have its focus changed as a result of the action.</param>
		public void ScrollToSelectedItem(bool canFocus) {
			var item = this.SelectedItem;
			if (item != null) {
				// Scrolls and focuses only when a BarGalleryItem container exists for the selected
				// item.
				if ((this.ContainerFromItem(item) is BarGalleryItem container)) {
					container.BringIntoView();
					if (canFocus)
						container.Focus();
				}
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the delay, in milliseconds, before previewing another item once a preview is active.
		/// </summary>
		public int BetweenPreviewDelay {
			get { return base.GetValue(BetweenPreviewDelayProperty); }
			set { base.SetValue(BetweenPreviewDelayProperty, value); }
		}


		/// <summary>
		/// Gets or sets a value indicating whether the control can be added to the Ribbon QuickAccessToolBar.
		/// </summary>
		public bool CanCloneToRibbonQuickAccessToolBar {
			get { return base.GetValue(CanCloneToRibbonQuickAccessToolBarProperty); }
			set { base.SetValue(CanCloneToRibbonQuickAccessToolBarProperty, value); }
		}


		/// <summary>
		/// Gets a value indicating whether previewing stops when the pointer leaves the control.
		/// </summary>
		protected virtual bool CanStopPreviewingOnMouseLeave => true;

		/// <summary>
		/// Gets or sets the command to run when the control is activated.
		/// </summary>
		public ICommand? Command {
			get { return base.GetValue(CommandProperty); }
			set { base.SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// Gets or sets the parameter to pass to the <see cref="Command" /> property.
		/// </summary>
		public object? CommandParameter {
			get { return base.GetValue(CommandParameterProperty); }
			set { base.SetValue(CommandParameterProperty, value); }
		}

		/// <summary>
		/// Gets the currently highlighted item.
		/// </summary>
		public object? HighlightedItem {
			get { return base.GetValue(HighlightedItemProperty); }
			// Changed only through highlighting logic inside the gallery.
			private set { base.SetValue(HighlightedItemProperty, value); }
		}

		/// <summary>
		/// Gets or sets the initial preview delay for the control.
		/// </summary>
		public int InitialPreviewDelay {
			get { return base.GetValue(InitialPreviewDelayProperty); }
			set { base.SetValue(InitialPreviewDelayProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether item selection is supported.
		/// </summary>
		public bool IsSelectionSupported {
			get { return base.GetValue(IsSelectionSupportedProperty); }
			set { base.SetValue(IsSelectionSupportedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the amount of space (in pixels) to leave between items.
		/// </summary>
		public double ItemSpacing {
			get { return base.GetValue(ItemSpacingProperty); }
			set { base.SetValue(ItemSpacingProperty, value); }
		}

		/// <summary>
		/// Gets or sets the key string.
		/// </summary>
		public string? Key
{
			get { return base.GetValue(KeyProperty); }
			set { base.SetValue(KeyProperty, value); }
		}

		/// <summary>
		/// Gets or sets the label of the control.
		/// </summary>
		public string? Label {
			get { return base.GetValue(LabelProperty); }
			set { base.SetValue(LabelProperty, value); }
		}

		/// <summary>
		/// Gets or sets the large icon for the control.
		/// </summary>
		public object? LargeIcon {
			get { return base.GetValue(LargeIconProperty); }
			set { base.SetValue(LargeIconProperty, value); }
		}

		/// <summary>
		/// Gets or sets the medium icon for the control.
		/// </summary>
		public object? MediumIcon {
			get { return base.GetValue(MediumIconProperty); }
			set { base.SetValue(MediumIconProperty, value); }
		}

		/// <summary>
		/// Gets or sets the minimum height for each item.
		/// </summary>
		public double MinItemHeight {
			get { return base.GetValue(MinItemHeightProperty); }
			set { base.SetValue(MinItemHeightProperty, value); }
		}

		/// <summary>
		/// Gets or sets the minimum width for each item.
		/// </summary>
		public double MinItemWidth {
			get { return base.GetValue(MinItemWidthProperty); }
			set { base.SetValue(MinItemWidthProperty, value); }
		}

		/// <summary>
		/// Gets the currently previewed item.
		/// </summary>
		public object? PreviewedItem {
			get { return base.GetValue(PreviewedItemProperty); }
			// Set only by the preview timer and cleared by ClearPreview.
			private set { base.SetValue(PreviewedItemProperty, value); }
		}

		/// <summary>
		/// Gets or sets the small icon for the control.
		/// </summary>
		public object? SmallIcon {
			get { return base.GetValue(SmallIconProperty); }
			set { base.SetValue(SmallIconProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item will remain open when it is clicked.
		/// </summary>
		public bool StaysOpenOnClick {
			get { return base.GetValue(StaysOpenOnClickProperty); }
			set { base.SetValue(StaysOpenOnClickProperty, value); }
		}

		/// <summary>
		/// Gets or sets the title to use when hosted in the quick access toolbar.
		/// </summary>
		public string? Title {
			get { return base.GetValue(TitleProperty); }
			set { base.SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use an accented border around each item.
		/// </summary>
		public bool UseAccentedItemBorder {
			get { return base.GetValue(UseAccentedItemBorderProperty); }
			set { base.SetValue(UseAccentedItemBorderProperty, value); }
		}

		#endregion

	}
}
