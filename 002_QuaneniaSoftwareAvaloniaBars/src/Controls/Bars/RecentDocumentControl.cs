using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a Microsoft Office like file menu recently used document control.
/// </summary>
public class RecentDocumentControl : ItemsControl {
	private CollectionView<RecentDocumentItem>? collectionView;

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.AllowGrouping"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> AllowGroupingProperty =
		AvaloniaProperty.Register<RecentDocumentControl, bool>(
			nameof(RecentDocumentControl.AllowGrouping),
			defaultValue: true
		);

	/// <summary>
	/// Identifies the <see cref="DateTimeColumnText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string> DateTimeColumnTextProperty =
		AvaloniaProperty.Register<RecentDocumentControl, string>(
			nameof(RecentDocumentControl.DateTimeColumnText),
			defaultValue: SR.GetString(SRName.UIRecentDocumentControlDateTimeColumnText)
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.GroupContainerTheme"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme> GroupContainerThemeProperty =
		AvaloniaProperty.Register<RecentDocumentControl, ControlTheme>(
			nameof(RecentDocumentControl.GroupContainerTheme)
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.GroupHeaderTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> GroupHeaderTemplateProperty =
		AvaloniaProperty.Register<RecentDocumentControl, IDataTemplate?>(
			nameof(RecentDocumentControl.GroupHeaderTemplate)
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.KeyTipText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string> KeyTipTextProperty =
		AvaloniaProperty.Register<RecentDocumentControl, string>(
			nameof(RecentDocumentControl.KeyTipText),
			defaultValue: "R",
			validate: ((Func<string, bool>)((KeyTipService.ValidateKeyTipTextPropertyValue)))
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.MaxDocumentCount"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> MaxDocumentCountProperty =
		AvaloniaProperty.Register<RecentDocumentControl, int>(
			nameof(RecentDocumentControl.MaxDocumentCount),
			defaultValue: 16
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.NameColumnText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string> NameColumnTextProperty =
		AvaloniaProperty.Register<RecentDocumentControl, string>(
			nameof(RecentDocumentControl.NameColumnText),
			defaultValue: SR.GetString(SRName.UIRecentDocumentControlNameColumnText)
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.OpenCommand"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<global::System.Windows.Input.ICommand?> OpenCommandProperty =
		AvaloniaProperty.Register<RecentDocumentControl, global::System.Windows.Input.ICommand?>(
			nameof(RecentDocumentControl.OpenCommand)
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.RecentDocumentTheme"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme> RecentDocumentThemeProperty =
		AvaloniaProperty.Register<RecentDocumentControl, ControlTheme>(
			nameof(RecentDocumentControl.RecentDocumentTheme)
		);

	/// <summary>
	/// Identifies the <see cref="RecentDocumentControl.UseLargeSize"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> UseLargeSizeProperty =
		AvaloniaProperty.Register<RecentDocumentControl, bool>(
			nameof(RecentDocumentControl.UseLargeSize),
			defaultValue: true
		);

	/// <summary>
	/// Initializes the <see cref="RecentDocumentControl"/> class.
	/// </summary>
	static RecentDocumentControl() {
		// Changing AllowGrouping reruns SetCollection, which switches ItemsSource between the
		// grouped and flat views.
		RecentDocumentControl.AllowGroupingProperty.Changed.AddClassHandler<RecentDocumentControl, bool>((x, args) => x.SetCollection());
		RecentDocumentControl.KeyTipTextProperty.Changed.AddClassHandler<RecentDocumentControl, string>((x, args) => x.OnKeyTipTextPropertyChanged());
		RecentDocumentControl.MaxDocumentCountProperty.Changed.AddClassHandler<RecentDocumentControl, int>((x, args) => x.OnMaxDocumentCountPropertyChanged());
		RecentDocumentControl.OpenCommandProperty.Changed.AddClassHandler<RecentDocumentControl, global::System.Windows.Input.ICommand?>((x, args) => x.OnOpenCommandPropertyChanged());
		return;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RecentDocumentControl"/> class.
	/// </summary>
	public RecentDocumentControl() {
		// Create collection
		this.SetCollection();
		return;
	}

	private CollectionView<RecentDocumentItem>? CreateCollectionFrom(global::System.Collections.IEnumerable source) {
		// A typed sequence is used directly; any other sequence is cast to RecentDocumentItem.
		var items = source as global::System.Collections.Generic.IEnumerable<RecentDocumentItem>;
		if (items == null) {
			try {
				items = source.Cast<RecentDocumentItem>();
			}
			catch (global::System.InvalidCastException ex) {
				throw new global::System.InvalidCastException("The Items or ItemsSource properties of RecentDocumentControl must be populated with RecentDocumentItem types only.", ex);
			}
		}
		// Pinned items sort first, then the most recently opened. The view is capped at
		// MaxDocumentCount and grouped by GetDateGroupName.
		return new CollectionView<RecentDocumentItem>(items) {
			MaxItemCount = this.MaxDocumentCount,
			SortDescriptions = {
				new SortDescription<RecentDocumentItem>(x => x.IsPinned ? 0 : 1, global::System.ComponentModel.ListSortDirection.Ascending),
				new SortDescription<RecentDocumentItem>(x => x.LastOpenedDateTime, global::System.ComponentModel.ListSortDirection.Descending),
			},
			GroupDescriptions = {
				new GroupDescription<RecentDocumentItem>(item => this.GetDateGroupName(item)),
			},
		};
	}

	/// <summary>
	/// A null item, or one with no date after DateTime.MinValue, goes to the Other group. Pinned
	/// items always go to Pinned, whatever their date.
	/// </summary>
	private string GetDateGroupName(RecentDocumentItem item) {
		if (item != null) {
			if (item.IsPinned)
				return SR.GetString(SRName.UIRecentDocumentGroupPinnedText);

			if (item.LastOpenedDateTime > global::System.DateTime.MinValue) {
				global::System.DateTime now = global::System.DateTime.Now.Date;
				// Whole calendar days are counted, so an item opened at 23:59 the previous day is
				// Yesterday. A later time today still counts as Today.
				int diffDays = (now.Subtract(item.LastOpenedDateTime.Date)).Days;
				switch (diffDays) {
					case 0:
						return SR.GetString(SRName.UIRecentDocumentGroupTodayText);
					case 1:
						return SR.GetString(SRName.UIRecentDocumentGroupYesterdayText);
				}
				// Only dates on a later calendar day reach this check, because day difference 0
				// returns first.
				if (item.LastOpenedDateTime > global::System.DateTime.Now)
					return SR.GetString(SRName.UIRecentDocumentGroupFutureText);

				return SR.GetString(SRName.UIRecentDocumentGroupOlderText);
			}

			return SR.GetString(SRName.UIRecentDocumentGroupOtherText);
		}

		return SR.GetString(SRName.UIRecentDocumentGroupOtherText);
	}

	/// <summary>
	/// The key tip text is pushed to the RecentDocumentItem children only when the property
	/// changes.
	/// </summary>
	private void OnKeyTipTextPropertyChanged() =>
		BarsHelper.TransferPropertyValueToItemsControlChildren<RecentDocumentItem>(this, KeyTipService.KeyTipTextProperty, x => this.KeyTipText);

	private void OnMaxDocumentCountPropertyChanged() {
		if (this.collectionView != null) {
			// The existing view is updated in place rather than rebuilt.
			this.collectionView.MaxItemCount = this.MaxDocumentCount;
			this.AccessibilityRefreshChildren();
		}
	}

	/// <summary>
	/// OpenCommand is pushed into each RecentDocumentItem child's Button.CommandProperty.
	/// </summary>
	private void OnOpenCommandPropertyChanged() =>
		BarsHelper.TransferPropertyValueToItemsControlChildren<RecentDocumentItem>(this, Button.CommandProperty, x => this.OpenCommand);

	private void AccessibilityRefreshChildren() {
		// The refresh only happens when the peer is a RecentDocumentControlAutomationPeer.
		if (global::Avalonia.Automation.Peers.ControlAutomationPeer.FromElement(this) is QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RecentDocumentControlAutomationPeer peer)
			peer.ResetChildrenCache();
	}

	private void ResetScrollPosition() {
		if (this.FindDescendantOfType<ScrollViewer>(false) is ScrollViewer scrollViewer)
			scrollViewer.ScrollToHome();
	}

	private void SetCollection() {
		// ItemsSource is overwritten below with the view or its Groups. So a new view is built
		// only when there is none yet or ItemsSource was replaced externally; otherwise the view
		// is refreshed instead of being wrapped in another view.
		if (this.collectionView == null || (this.collectionView != this.ItemsSource && this.collectionView.Groups != this.ItemsSource)) {
			// Items is used when no ItemsSource has been set.
			this.collectionView = this.CreateCollectionFrom(this.ItemsSource ?? this.Items!);
		}
		else {
			this.collectionView.Refresh();
		}

		// With grouping, the groups become the items; without it, the flat view does.
		var effectiveItemsSource = (this.AllowGrouping ? (System.Collections.IEnumerable?)this.collectionView!.Groups : this.collectionView);
		this.ItemsSource = effectiveItemsSource;

		this.AccessibilityRefreshChildren();
	}

	/// <summary>
	/// Gets or sets a value indicating whether document grouping is allowed.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if document grouping is allowed; otherwise, <see langword="false"/>.
	/// The default value is <see langword="true"/>.
	/// </value>
	public bool AllowGrouping {
		get => this.GetValue<bool>(RecentDocumentControl.AllowGroupingProperty);
		set => this.SetValue<bool>(RecentDocumentControl.AllowGroupingProperty, value);
	}

	/// <summary>
	/// Gets or sets the value for the date-time column header.
	/// </summary>
	/// <value>The value for the date and time column header.</value>
	public string DateTimeColumnText {
		get => this.GetValue<string>(RecentDocumentControl.DateTimeColumnTextProperty);
		set => this.SetValue<string>(RecentDocumentControl.DateTimeColumnTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="ControlTheme"/> that is applied to the group containers.
	/// </summary>
	/// <value>The <see cref="ControlTheme"/> that is applied to the group containers.</value>
	public ControlTheme GroupContainerTheme {
		get => this.GetValue<ControlTheme>(RecentDocumentControl.GroupContainerThemeProperty);
		set => this.SetValue<ControlTheme>(RecentDocumentControl.GroupContainerThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets the template used to display group headers.
	/// </summary>
	/// <value>The template used to display group headers.</value>
	public IDataTemplate? GroupHeaderTemplate {
		get => this.GetValue<IDataTemplate?>(RecentDocumentControl.GroupHeaderTemplateProperty);
		set => this.SetValue<IDataTemplate?>(RecentDocumentControl.GroupHeaderTemplateProperty, value);
	}

	/// <summary>
	/// Clears the specified container so it can be reused.
	/// </summary>
	/// <param name="container">The container to clear.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		if (container is Primitives.GroupItem groupItem) {
			// Clearing the source and header means a recycled group container keeps nothing from
			// its previous group.
			groupItem.ItemsSource = null;
			groupItem.Header = null;
		}
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Creates a <see cref="Primitives.GroupItem"/> container for a group, or a <see cref="RecentDocumentItem"/> container for any other item.
	/// </summary>
	protected override global::Avalonia.Controls.Control CreateContainerForItemOverride(object item, int index, object recycleKey) =>
		item is CollectionViewGroup ?
			new Primitives.GroupItem() :
			new RecentDocumentItem();

	/// <summary>
	/// Gets or sets the key tip text that is passed on to each document item.
	/// </summary>
	/// <value>The key tip text. The default value is <c>"R"</c>.</value>
	public string KeyTipText {
		get => this.GetValue<string>(RecentDocumentControl.KeyTipTextProperty);
		set => this.SetValue<string>(RecentDocumentControl.KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number of documents to display.
	/// </summary>
	/// <value>The maximum number of documents to display. The default value is <c>16</c>.</value>
	public int MaxDocumentCount {
		get => this.GetValue<int>(RecentDocumentControl.MaxDocumentCountProperty);
		set => this.SetValue<int>(RecentDocumentControl.MaxDocumentCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the value for the name column header.
	/// </summary>
	/// <value>The value for the name column header.</value>
	public string NameColumnText {
		get => this.GetValue<string>(RecentDocumentControl.NameColumnTextProperty);
		set => this.SetValue<string>(RecentDocumentControl.NameColumnTextProperty, value);
	}

	/// <summary>
	/// Determines if the specified item is (or is eligible to be) its own container.
	/// </summary>
	/// <param name="item">The item to check.</param>
	/// <param name="index">The item index.</param>
	/// <param name="recycleKey">An output value for the recycle key.</param>
	/// <returns>
	/// <see langword="true"/> if the item is (or is eligible to be) its own container; otherwise, <see langword="false"/>.
	/// </returns>
	protected override bool NeedsContainerOverride(object item, int index, out object? recycleKey) =>
		this.NeedsContainer<RecentDocumentItem>(item, out recycleKey);

	/// <summary>
	/// Called when the template is applied.
	/// </summary>
	/// <param name="e">The event args.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// Applying the template reruns SetCollection, which refreshes the existing view rather
		// than rebuilding it.
		this.SetCollection();
	}

	/// <summary>
	/// Called when the <see cref="Visual.AttachedToVisualTree"/> event occurs.
	/// </summary>
	/// <param name="e">The event args.</param>
	protected override void OnAttachedToVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);
		// Reset scroll position
		this.ResetScrollPosition();
	}

	/// <summary>
	/// Returns class-specific <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>
	/// The class-specific subclass of <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/>.
	/// </returns>
	protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() =>
		new global::QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RecentDocumentControlAutomationPeer(this);

	/// <summary>
	/// Gets or sets the command to invoke when a document is opened.
	/// </summary>
	/// <value>The command to invoke when a document is opened.</value>
	public global::System.Windows.Input.ICommand? OpenCommand {
		get => this.GetValue<global::System.Windows.Input.ICommand?>(RecentDocumentControl.OpenCommandProperty);
		set => this.SetValue<global::System.Windows.Input.ICommand?>(RecentDocumentControl.OpenCommandProperty, value);
	}

	/// <summary>
	/// Prepares the specified element that displays the specified item. This method is called just before an element is added to the live visual tree.
	/// </summary>
	/// <param name="container">The element that's used to display the specified item.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index of the item being displayed in the <see cref="ItemsControl.ItemsSource"/>.</param>
	protected override void PrepareContainerForItemOverride(global::Avalonia.Controls.Control container, object item, int index) {
		base.PrepareContainerForItemOverride(container, item, index);
		if (container is Primitives.GroupItem groupItem) {
			var collectionViewGroup = item as CollectionViewGroup;
			if (collectionViewGroup != null) {
				// The group name becomes the header, and the group's items become the container's
				// own item source.
				groupItem.Header = collectionViewGroup.Name;
				groupItem.ItemsSource = collectionViewGroup.Items;
			}
		}
		return;
	}

	/// <summary>
	/// Gets or sets the <see cref="ControlTheme"/> that is applied to the container element generated for each item in the underlying collection.
	/// </summary>
	/// <returns>
	/// The <see cref="ControlTheme"/> that is applied to the container element generated for each item in the underlying collection.
	/// </returns>
	public global::Avalonia.Styling.ControlTheme? RecentDocumentTheme {
		get => this.GetValue<global::Avalonia.Styling.ControlTheme?>(RecentDocumentControl.RecentDocumentThemeProperty);
		set => this.SetValue<global::Avalonia.Styling.ControlTheme?>(RecentDocumentControl.RecentDocumentThemeProperty, value);
	}

	/// <summary>
	/// Refreshes the collection.
	/// </summary>
	public void Refresh() {
		// This refreshes the existing view without rebuilding it. Does nothing when no view
		// exists.
		this.collectionView?.Refresh();
		this.AccessibilityRefreshChildren();
	}

	/// <summary>
	/// Gets or sets a value indicating whether to use large size rendering.
	/// </summary>
	public bool UseLargeSize {
		get => this.GetValue<bool>(RecentDocumentControl.UseLargeSizeProperty);
		set => this.SetValue<bool>(RecentDocumentControl.UseLargeSizeProperty, value);
	}
}
