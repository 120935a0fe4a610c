using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using System;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// Represents a simple textbox within a Bars UI.
	/// </summary>
	public class BarTextBox : TextBox, ICommandSource, IVariantSizeItem, ISupportsCoerceKeyTipText, ISupportsCoerceLabel, ISupportsStarSizing {
		private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarTextBox));
		/// <summary>
		/// Text as it was at focus or at the last commit. It is the baseline for detecting changes
		/// and for the Escape revert.
		/// </summary>
		private string cachedText;
		/// <summary>
		/// Starts true, so the box is enabled until a command reports it cannot execute.
		/// </summary>
		private bool isEnabled = true;

		#region Static Properties

		/// <summary>Identifies the <see cref="CanCloneToRibbonQuickAccessToolBar"/> property.</summary>
		public static readonly StyledProperty<bool> CanCloneToRibbonQuickAccessToolBarProperty =
			BarControlService.CanCloneToRibbonQuickAccessToolBarProperty.AddOwner<BarTextBox>(new StyledPropertyMetadata<bool>(true));

		/// <summary>
		/// Identifies the <see cref="Command"/> property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> CommandProperty =
			AvaloniaProperty.Register<BarTextBox, ICommand?>(nameof(Command), enableDataValidation: true);

		/// <summary>
		/// Identifies the <see cref="CommandParameter"/> property.
		/// </summary>
		public static readonly StyledProperty<object?> CommandParameterProperty =
			AvaloniaProperty.Register<BarTextBox, object?>(nameof(CommandParameter));

		/// <summary>
		/// Identifies the <see cref="IsStarSizingAllowed"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsStarSizingAllowedProperty =
			AvaloniaProperty.Register<BarTextBox, bool>(nameof(IsStarSizingAllowed));

		/// <summary>Identifies the <see cref="Key"/> property.</summary>
		public static readonly StyledProperty<string?> KeyProperty =
			BarControlService.KeyProperty.AddOwner<BarTextBox>(null);

		/// <summary>Identifies the <see cref="KeyTipText"/> property.</summary>
		public static readonly StyledProperty<string?> KeyTipTextProperty =
			KeyTipService.KeyTipTextProperty.AddOwner<BarTextBox>();

		/// <summary>Identifies the <see cref="Label"/> property.</summary>
		public static readonly StyledProperty<string?> LabelProperty =
			BarControlService.LabelProperty.AddOwner<BarTextBox>();

		/// <summary>Identifies the <see cref="PlaceholderText"/> property.</summary>
		public static readonly StyledProperty<string?> PlaceholderTextProperty =
			AvaloniaProperty.Register<BarTextBox, string?>(nameof(PlaceholderText));

		/// <summary>
		/// Identifies the <see cref="RequestedWidth"/> property.
		/// </summary>
		public static readonly StyledProperty<double> RequestedWidthProperty =
			AvaloniaProperty.Register<BarTextBox, double>(nameof(RequestedWidth), 110, validate: DoubleExtensions.IsNonnegative);

		/// <summary>Identifies the <see cref="ScreenTipFooter"/> property.</summary>
		public static readonly StyledProperty<object?> ScreenTipFooterProperty =
			ScreenTipService.ScreenTipFooterProperty.AddOwner<BarTextBox>();

		/// <summary>Identifies the <see cref="ScreenTipHeader"/> property.</summary>
		public static readonly StyledProperty<object?> ScreenTipHeaderProperty =
			ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarTextBox>();

		/// <summary>Identifies the <see cref="SmallIcon"/> property.</summary>
		public static readonly StyledProperty<object?> SmallIconProperty =
			BarControlService.SmallIconProperty.AddOwner<BarTextBox>();

		/// <summary>Identifies the <see cref="Title"/> property.</summary>
		public static readonly StyledProperty<string?> TitleProperty =
			BarControlService.TitleProperty.AddOwner<BarTextBox>();

		/// <summary>Identifies the <see cref="ToolBarItemCollapseBehavior"/> property.</summary>
		public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty =
			BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarTextBox>();

		/// <summary>Identifies the <see cref="VariantSize"/> property.</summary>
		public static readonly StyledProperty<VariantSize> VariantSizeProperty =
			BarControlService.VariantSizeProperty.AddOwner<BarTextBox>();

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes static members of the <see cref="BarTextBox"/> class.
		/// </summary>
		static BarTextBox() {
			BarControlService.HasExternalHeaderProperty.OverrideDefaultValue<BarTextBox>(true);
			BarControlService.PanelSpacingSuggestionProperty.OverrideDefaultValue<BarTextBox>(PanelSpacingSuggestion.Both);
			// Coercion forces IsEnabled to false while the command cannot execute, whatever value
			// was requested. Otherwise the requested value passes through.
			InputElement.IsEnabledProperty.OverrideMetadata<BarTextBox>(new StyledPropertyMetadata<bool>(true, coerce: (o, v) => ((BarTextBox)o).IsInternalEnabled ? v : false));
			// A Collapsed variant size hides the box regardless of the requested visibility.
			IsVisibleProperty.OverrideMetadata<BarTextBox>(new StyledPropertyMetadata<bool>(true, coerce: (o, v) => ((BarTextBox)o).VariantSize != VariantSize.Collapsed ? v : false));

			CommandProperty.Changed.AddClassHandler<BarTextBox>((x, e) => {
				// Handlers are only swapped while attached. Detached instances subscribe in
				// OnAttachedToLogicalTree, so the subscription lives only between attach and
				// detach.
				if (((ILogical)x).IsAttachedToLogicalTree) {
					var (oldValue, newValue) = e.GetOldAndNewValue<ICommand?>();

					if (oldValue is not null)
						oldValue.CanExecuteChanged -= x.OnCommandCanExecuteChanged;
					if (newValue is not null)
						newValue.CanExecuteChanged += x.OnCommandCanExecuteChanged;
				}

				// Enabled state is re-evaluated even when detached, so it is correct as soon as
				// the box is attached.
				x.OnCommandCanExecuteChanged();

				// The tooltip, label and key tip may be derived from the command, so they are
				// re-coerced whenever it changes.
				ScreenTipService.RequestCoerceToolTipPropertyValue(x);
				BarControlService.RequestCoerceLabelPropertyValue(x);

				KeyTipService.RequestCoerceKeyTipTextPropertyValue(x);
			});

			// CanExecute depends on the parameter too, so a parameter change re-evaluates the
			// enabled state.
			CommandParameterProperty.Changed.AddClassHandler<BarTextBox>((x, _) => x.OnCommandCanExecuteChanged());

			ScreenTipService.ConfigureScreenTipProperties<BarTextBox>();

			// Also handles Direct routing, so requests raised directly on the box reach this
			// handler as well as bubbled ones.
			ContextRequestedEvent.AddClassHandler<BarTextBox>(OnContextRequested, RoutingStrategies.Bubble | RoutingStrategies.Direct);
			KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarTextBox>(OnKeyTipInvoked);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarTextBox"/> class.
		/// </summary>
		public BarTextBox() {
			AssemblyInfo.Instance.ValidateLicense(this);

			CoerceValue(KeyProperty);
		}

		#endregion
		
		#region Event Handlers

		/// <summary>
		/// Called when <see cref="ICommandSource">command source</see> can execute changes (reevaluation).
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		void ICommandSource.CanExecuteChanged(object? sender, EventArgs e) {
			// Explicit reevaluation requests share the path used by the command's own
			// CanExecuteChanged event.
			this.OnCommandCanExecuteChanged();
		}

		#endregion

		#region IVariantSizeItem Implementation

		/// <summary>
		/// Returns the number of variant steps for the specified variant size.
		/// </summary>
		/// <param name="variantSize">The <see cref="VariantSize"/> for which to calculate the number of variant steps.</param>
		/// <returns>An integer value indicating the number of variant steps for the specified variant size.</returns>
		int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

		/// <summary>
		/// Returns a value indicating if the <see cref="IVariantSizeItem"/> supports the specified variant size.
		/// </summary>
		/// <param name="container">The <see cref="IVariantSizeItemContainer"/> in which the item is located.</param>
		/// <param name="variantSize">The variant size to check for support.</param>
		/// <returns>
		/// <see langword="true"/> if the variant size is suppported; otherwise, <see langword="false"/>.
		/// </returns>
		bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
			// In a Simplified ribbon layout, support follows ToolBarItemCollapseBehavior, with
			// AlwaysSmall as the item's own behavior. Elsewhere, only sizes ordered at or below
			// Small are supported.
			if ((container is AvaloniaObject containerObject) && (Ribbon.GetLayoutMode(containerObject) == RibbonLayoutMode.Simplified))
				return BarControlService.IsToolBarVariantSizeSupportedByBehavior(this.ToolBarItemCollapseBehavior, ItemVariantBehavior.AlwaysSmall, variantSize);

			return variantSize <= VariantSize.Small;
		}

		/// <summary>
		/// Measures the item for the specified container and available size.
		/// </summary>
		/// <param name="container">The <see cref="IVariantSizeItemContainer"/> in which the item is being measured.</param>
		/// <param name="availableSize">The available size that the object can give to child objects. Positive infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
		/// <returns>
		/// The size that the object determines it needs during layout.
		/// </returns>
		Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
			// A null container would fail in the CreateSize and GetSizeAscent calls below, so it
			// is rejected up front.
			if (container == null)
				throw new ArgumentNullException(nameof(container));

			// The first extent is unbounded so MeasureOverride's own width decides. The other
			// extent is limited to the container's ascent of the available size.
			this.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
			return this.DesiredSize;
		}

		/// <summary>
		/// Gets or sets the currently active variant step index.
		/// </summary>
		int IVariantSizeItem.VariantStepIndex {
			// There is always exactly one variant step, matching GetVariantStepCount, so index 0
			// is fixed and writes are ignored.
			get { return 0; }
			set { }
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a value indicating whether the item can be cloned down to the Ribbon QAT overflow menu within a <see cref="Ribbon"/> control (<see langword="true"/>) or hidden (<see langword="false"/>).
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the item can be cloned down to the Ribbon QAT overflow menu within a <see cref="Ribbon"/> control; otherwise, <see langword="false"/>.
		/// </value>
		public bool CanCloneToRibbonQuickAccessToolBar {
			get { return this.GetValue(BarTextBox.CanCloneToRibbonQuickAccessToolBarProperty); }
			set { this.SetValue(BarTextBox.CanCloneToRibbonQuickAccessToolBarProperty, value); }
		}

		/// <summary>
		/// Gets or sets the command associated with the textbox.
		/// </summary>
		/// <value>The command associated with the textbox.</value>
		/// <remarks>
		/// The command is executed when the text is committed, either by pressing Enter or when focus is lost after the text changed.
		/// </remarks>
		public ICommand? Command {
			get { return this.GetValue(BarTextBox.CommandProperty); }
			set { this.SetValue(BarTextBox.CommandProperty, value); }
		}

		/// <summary>
		/// Gets or sets the parameter for the command.
		/// </summary>
		/// <value>The parameter for the command.</value>
		public object? CommandParameter {
			get { return this.GetValue(BarTextBox.CommandParameterProperty); }
			set { this.SetValue(BarTextBox.CommandParameterProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the item is allowed to use <c>*</c> for sizing.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the item is allowed to use <c>*</c> for sizing; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsStarSizingAllowed {
			get { return this.GetValue(BarTextBox.IsStarSizingAllowedProperty); }
			set { this.SetValue(BarTextBox.IsStarSizingAllowedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the key of the control.
		/// </summary>
		/// <value>The key of the control.</value>
		public string? Key {
			get { return this.GetValue(BarTextBox.KeyProperty); }
			set { this.SetValue(BarTextBox.KeyProperty, value); }
		}

		/// <summary>Gets or sets the text, without access key markup, that is displayed in the key tip.</summary>
		/// <value>The Key Tip text, without access key markup.</value>
		public string? KeyTipText {
			get { return this.GetValue(BarTextBox.KeyTipTextProperty); }
			set { this.SetValue(BarTextBox.KeyTipTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets the text used in other areas when this item is on a <see cref="RibbonGroup"/> or <see cref="ToolBar"/>.
		/// </summary>
		/// <value>
		/// The label.
		/// </value>
		public string? Label {
			get { return this.GetValue(BarTextBox.LabelProperty); }
			set { this.SetValue(BarTextBox.LabelProperty, value); }
		}

		/// <summary>
		/// Measures the textbox using its explicit or requested width.
		/// </summary>
		/// <param name="constraint">The available size.</param>
		/// <returns>The desired size of the textbox.</returns>
		protected override Size MeasureOverride(Size constraint) {
			double width;
			// An explicit Width (non-NaN) takes priority over RequestedWidth.
			if (!double.IsNaN(this.Width))
				width = this.Width;
			else
				width = CalculateInternalWidth();
			// The base measure is confined to the chosen width, so long text cannot widen the box.
			constraint = constraint.WithWidth(width);

			var result = base.MeasureOverride(constraint);
			// The returned width is always exactly the chosen width. Only the height comes from
			// content, rounded using RoundMode.AwayFromZero.
			return new Size(width,  result.Height.Round(RoundMode.AwayFromZero));
		}

		/// <summary>
		/// Invoked after the <see cref="Control"/> has been added to the logical tree.
		/// </summary>
		/// <param name="e">
		/// 	The event args.
		/// </param>
		protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnAttachedToLogicalTree(e);

			// CanExecute may have changed while detached, so the box subscribes and refreshes
			// immediately on attach.
			if (this.Command != null) {
				this.Command.CanExecuteChanged += OnCommandCanExecuteChanged;
				this.OnCommandCanExecuteChanged();
			}
		}


		/// <summary>
		/// Returns an automation peer for use by the accessibility framework.
		/// </summary>
		/// <returns>The requested automation peer.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new BarTextBoxAutomationPeer(this);
		}

		/// <summary>
		/// Invoked after the <see cref="Control"/> has been removed from the logical tree.
		/// </summary>
		/// <param name="e">
		/// 	The event args.
		/// </param>
		protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
			base.OnDetachedFromLogicalTree(e);

			if (this.Command != null) {
				// Pairs with the subscription made on attach, so a detached box receives no
				// further CanExecuteChanged calls.
				this.Command.CanExecuteChanged -= OnCommandCanExecuteChanged;
			}
		}

		/// <summary>
		/// Invoked when an unhandled <see cref="InputElement.GotFocusEvent"/> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
		/// </summary>
		/// <param name="e">A <see cref="GotFocusEventArgs"/> that contains the event data.</param>
		protected override void OnGotFocus(GotFocusEventArgs e) {
			base.OnGotFocus(e);
			
			// Snapshots the text on focus. Edits made afterwards count as changes for commit and
			// Escape.
			this.cachedText = this.Text;
		}

		/// <summary>
		/// Occurs when the key tip of the element is invoked.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) { }

		/// <summary>
		/// Invoked when an unhandled <see cref="InputElement.LostFocusEvent"/> reaches an element in its route that is derived from this class.
		/// </summary>
		/// <param name="e">A <see cref="RoutedEventArgs"/> that contains the event data.</param>
		protected override void OnLostFocus(RoutedEventArgs e) {
			base.OnLostFocus(e);

			// Leaving focus commits only when the text differs from the snapshot. Unchanged text
			// does not invoke the command.
			if (HasTextChanged())
				InvokeCommand();
		}

		/// <summary>
		/// Invoked before an <see cref="T:Avalonia.Input.InputElement.KeyDown" /> event occurs.
		/// </summary>
		/// <param name="e">A <see cref="KeyEventArgs" /> that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);

			if (e.Handled)
				return;

			// Keys that bubble up from inner template parts are ignored. Only keys raised on the
			// box itself commit or revert.
			if (e.Source == this) {
				switch (e.Key) {
					case global::Avalonia.Input.Key.Enter:
						// Enter always commits, even with unchanged text, and then returns focus
						// to the main focus scope.
						InvokeCommand();
						BarsFocusManager.RestoreFocusToMainFocusScope(this);
						e.Handled = true;
						break;
					case global::Avalonia.Input.Key.Escape:
						// Escape reverts only with no modifiers and only when the text changed. In
						// every other case it stays unhandled and keeps routing.
						if ((e.KeyModifiers == KeyModifiers.None) && HasTextChanged()) {
							RestoreCachedText();
							e.Handled = true;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the placeholder text to display when the text box is empty.
		/// </summary>
		/// <value>The placeholder text to display when the text box is empty.</value>
		public string? PlaceholderText {
			get { return this.GetValue(BarTextBox.PlaceholderTextProperty); }
			set { this.SetValue(BarTextBox.PlaceholderTextProperty, value); }
		}

		/// <summary>
		/// Gets or sets the width of the textbox.
		/// </summary>
		/// <value>The width of the textbox.</value>
		public double RequestedWidth {
			get { return this.GetValue(RequestedWidthProperty); }
			set { this.SetValue(RequestedWidthProperty, value); }
		}

		/// <summary>
		/// Gets or sets the content displayed at the bottom of the screen tip.
		/// </summary>
		public object? ScreenTipFooter {
			get { return this.GetValue(BarTextBox.ScreenTipFooterProperty); }
			set { this.SetValue(BarTextBox.ScreenTipFooterProperty, value); }
		}

		/// <summary>
		/// Gets or sets the content displayed at the top of the screen tip.
		/// </summary>
		public object? ScreenTipHeader {
			get { return this.GetValue(BarTextBox.ScreenTipHeaderProperty); }
			set { this.SetValue(BarTextBox.ScreenTipHeaderProperty, value); }
		}

		/// <summary>
		/// Gets or sets the small icon view; this is typically used in menu layout where space is at a premium on smaller resolutions.
		/// </summary>
		/// <value>The small icon.</value>
		public object? SmallIcon {
			get { return this.GetValue(BarTextBox.SmallIconProperty); }
			set { this.SetValue(BarTextBox.SmallIconProperty, value); }
		}

		/// <summary>
		/// Gets or sets the title text to display within the textbox.
		/// </summary>
		/// <value>The title text to display within the textbox.</value>
		public string? Title {
			get { return this.GetValue(BarTextBox.TitleProperty); }
			set { this.SetValue(BarTextBox.TitleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the <see cref="ItemCollapseBehavior "/> for the textbox.
		/// </summary>
		/// <value>
		/// The <see cref="ItemCollapseBehavior"/> for the textbox.
		/// </value>
		public ItemCollapseBehavior ToolBarItemCollapseBehavior {
			get { return this.GetValue(BarTextBox.ToolBarItemCollapseBehaviorProperty); }
			set { this.SetValue(BarTextBox.ToolBarItemCollapseBehaviorProperty, value); }
		}

		/// <summary>
		/// Returns the type name and label.
		/// </summary>
		/// <returns>The type name and label.</returns>
		public override string ToString() => this.GetType().FullName + "[Label='" + this.Label + "']";

		/// <summary>
		/// Gets or sets the <see cref="VariantSize"/> for the item.
		/// </summary>
		/// <value>
		/// The <see cref="VariantSize"/> for the item.
		/// </value>
		public VariantSize VariantSize {
			get { return this.GetValue(BarTextBox.VariantSizeProperty); }
			set { this.SetValue(BarTextBox.VariantSizeProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control is enabled based on its command.
		/// </summary>
		private bool IsInternalEnabled {
			get { return this.isEnabled; }
			set {
				// Re-coerces IsEnabled only on an actual change, because the coercion reads this
				// value.
				if (this.isEnabled != value) {
					this.isEnabled = value;
					this.CoerceValue(InputElement.IsEnabledProperty);
				}
			}
		}

		/// <summary>
		/// Calculates the internal width from the requested width and the current layout scale unit.
		/// </summary>
		/// <returns>The internal width.</returns>
		private double CalculateInternalWidth() {
			var requestedWidth = this.RequestedWidth;

			// Example at ScaleUnit 4 with the default 110: 110 × 0.9285714285714286 ≈ 102.14,
			// minus (4 − 2) × 2 = 4, gives ≈ 98.14. The result is clamped so it never goes below
			// 0.
			if (LayoutSettings.Instance.ScaleUnit == 4)
				return Math.Max(0, (requestedWidth * 0.9285714285714286) - ((LayoutSettings.Instance.ScaleUnit - 2) * 2));

			// Example at ScaleUnit 8: 110 + 8 − 2 = 116. Any other scale unit uses RequestedWidth
			// unchanged.
			if (LayoutSettings.Instance.ScaleUnit == 8)
				return requestedWidth + LayoutSettings.Instance.ScaleUnit - 2;
			return requestedWidth;
		}

		/// <summary>
		/// Caches the text.
		/// </summary>
		private void CacheText() {
			this.cachedText = this.Text;
		}

		/// <summary>
		/// Executes code when the associated <see cref="ICommand"/> changes in execution ability.
		/// </summary>
		private void OnCommandCanExecuteChanged() {
			// No command means always enabled. Otherwise the box is enabled only when the command
			// can execute with the current parameter.
			this.IsInternalEnabled = (this.Command == null)
			  ? true
			  : QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.CanExecute(this.Command, this.CommandParameter);
		}

		/// <summary>
		/// Handles the <see cref="ICommand.CanExecuteChanged"/> event of the associated command.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Information about the event.</param>
		private void OnCommandCanExecuteChanged(object? sender, EventArgs e) {
			this.OnCommandCanExecuteChanged();
		}

		/// <summary>
		/// Handles when the textbox requests a context menu.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Information about the event args.</param>
		private static void OnContextRequested(object? sender, ContextRequestedEventArgs e) {
			if (sender is TextBox textBox) {
				// A request positioned inside the text area, meaning the bounds shrunk by border
				// plus padding, is left to the text box's own menu. Requests on the border or
				// padding, or with no position, go to the root bar control.
				if (e.TryGetPosition(textBox, out var position)) {
					var bounds = new Rect(textBox.Bounds.Size);
					var padding = new Thickness(-textBox.BorderThickness.Left - textBox.Padding.Left, -textBox.BorderThickness.Top - textBox.Padding.Top, -textBox.BorderThickness.Right - textBox.Padding.Right, -textBox.BorderThickness.Bottom - textBox.Padding.Bottom);
					// Inflating by negative thickness shrinks the rectangle inward.
					bounds = bounds.Inflate(padding);

					if (bounds.Contains(position))
						return;
				}
				
				var rootBarControl = BarControlService.GetRootBarControl(textBox);
				if (rootBarControl == null)
					return;

				// The event is marked handled only if the root bar control actually opened a menu.
				if (rootBarControl.OpenContextMenuForElement(textBox))
					e.Handled = true;
			}
		}

		/// <summary>
		/// Handles when a key tip has been invoked by the user through a shortcut gesture.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">Information about the event.</param>
		private static void OnKeyTipInvoked(object? sender, RoutedEventArgs e) {
			if (sender is BarTextBox barTextBox)
				barTextBox.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
		}

		/// <summary>
		/// Restores the cached text.
		/// </summary>
		private void RestoreCachedText() {
			this.Text = this.cachedText!;
			// Selects the reverted text, so typing again replaces it.
			this.SelectAll();
		}

		/// <summary>
		/// Returns a value indicating if text has changed.</summary>
		/// <returns>A value indicating if text has changed.</returns>
		private bool HasTextChanged() => (this.cachedText != this.Text);

		/// <summary>
		/// Invokes the command if it can execute.
		/// </summary>
		private bool InvokeCommand() {
			// Caching first makes the committed text the new baseline, so a following Escape or
			// focus loss sees no change.
			this.CacheText();
			// The binding source is updated before the command runs, so a bound source holds the
			// committed text when the command executes.
			this.UpdateTextBindingSource();

			if (QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.Invoke(this.Command, this.CommandParameter, CommandOperation.Execute))
				return true;

			return false;
		}

		/// <summary>
		/// Pushes the current text to the source of any binding on the text property.
		/// </summary>
		private void UpdateTextBindingSource() {
			// With no binding on Text, nothing is pushed.
			var bindingExpression = BindingOperations.GetBindingExpressionBase(this, TextBox.TextProperty);
			if (bindingExpression != null)
				bindingExpression.UpdateSource();
		}

		#endregion

	}

}
