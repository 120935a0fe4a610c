using System;
using System.IO;
using System.Windows.Input;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>Represents a recently accessed document within a <see cref="RecentDocumentControl" />.</summary>
public class RecentDocumentItem : Button
{
  /// <summary>Identifies the <see cref="Description" /> property.</summary>
  public static readonly StyledProperty<string?> DescriptionProperty =
    AvaloniaProperty.Register<RecentDocumentItem, string?>(nameof(Description));

  /// <summary>Identifies the <see cref="DocumentName" /> property.</summary>
  public static readonly StyledProperty<string?> DocumentNameProperty =
    AvaloniaProperty.Register<RecentDocumentItem, string?>(nameof(DocumentName),
      coerce: (obj, b)
        =>
      {
        // Attempt to grab a default name from the location, but only if the name hasn't previously been set
        if (obj is not RecentDocumentItem c || b is not null)
          return b;

        // Failures while reading the location are swallowed, and the name falls back to the
        // incoming value, which is null at this point.
        try
        {
          // The location is read from the instance at coerce time. The static constructor
          // re-coerces this property whenever Location changes, so a derived name follows the
          // location until a name is set explicitly.
          Uri? locationUri = c.Location;
          if (locationUri?.IsAbsoluteUri == true)
            return Path.GetFileName(locationUri.LocalPath);

          // A relative URI, such as a plain document token, is shown as its raw text.
          if (locationUri is not null)
            return locationUri.ToString();
        }
        catch (ArgumentException)
        {
        }
        catch (InvalidOperationException)
        {
        }

        // Reached when there is no location or reading it failed, so the name stays null.
        return b;
      });

  /// <summary>Identifies the <see cref="IsPinned" /> property.</summary>
  public static readonly StyledProperty<bool> IsPinnedProperty =
    AvaloniaProperty.Register<RecentDocumentItem, bool>(nameof(IsPinned));

  /// <summary>Identifies the <see cref="KeyTipText" /> property.</summary>
  public static readonly StyledProperty<string?> KeyTipTextProperty =
    KeyTipService.KeyTipTextProperty.AddOwner<RecentDocumentItem>();

  /// <summary>Identifies the <see cref="LargeIcon" /> property.</summary>
  public static readonly StyledProperty<object?> LargeIconProperty =
    AvaloniaProperty.Register<RecentDocumentItem, object?>(nameof(LargeIcon));

  /// <summary>Identifies the <see cref="LastOpenedDateTime" /> property.</summary>
  public static readonly StyledProperty<DateTime> LastOpenedDateTimeProperty =
    AvaloniaProperty.Register<RecentDocumentItem, DateTime>(nameof(LastOpenedDateTime), DateTime.Now);

  /// <summary>Identifies the <see cref="Location" /> property.</summary>
  public static readonly StyledProperty<Uri?> LocationProperty =
    AvaloniaProperty.Register<RecentDocumentItem, Uri?>(nameof(Location));

  /// <summary>Identifies the <see cref="PinButtonTheme" /> property.</summary>
  public static readonly StyledProperty<ControlTheme?> PinButtonThemeProperty =
    AvaloniaProperty.Register<RecentDocumentItem, ControlTheme?>(nameof(PinButtonTheme));

  /// <summary>Identifies the <see cref="SmallIcon" /> property.</summary>
  public static readonly StyledProperty<object?> SmallIconProperty =
    AvaloniaProperty.Register<RecentDocumentItem, object?>(nameof(SmallIcon));

  /// <summary>
  /// Created on first use by TogglePinCommand and then reused, so each item exposes a single
  /// command instance.
  /// </summary>
  private ICommand? m_togglePinCommand;

  static RecentDocumentItem()
  {
    // Watch the indicated properties for changes
    LocationProperty.Changed.AddClassHandler<RecentDocumentItem>((x, e)
      => x.CoerceValue(DocumentNameProperty));
    // Direct and Bubble routing means this handler also sees key tip events from descendants. The
    // virtual handlers therefore compare the source with this item before acting.
    KeyTipService.KeyTipInvokedEvent.AddClassHandler<RecentDocumentItem>((x, e) => x.OnKeyTipInvoked(e),
      RoutingStrategies.Direct | RoutingStrategies.Bubble);
    KeyTipService.KeyTipOpeningEvent.AddClassHandler<RecentDocumentItem>((x, e) => x.OnKeyTipOpening(e),
      RoutingStrategies.Direct | RoutingStrategies.Bubble);
  }

  /// <summary>Initializes a new instance of the <see cref="RecentDocumentItem" /> class.</summary>
  public RecentDocumentItem() => ContextRequested += RecentDocumentItem_ContextRequested;

  /// <summary>
  /// Builds an Open item and a Pin or Unpin item, both sharing this item's CommandParameter. A
  /// non-Ribbon host always gets this default menu. A Ribbon may replace the menu or suppress it,
  /// and a suppressed menu is returned as null.
  /// </summary>
  internal MenuFlyout? GetRecentDocumentItemContextMenu(IRootBarControl? rootBarControl)
  {
    // Create the document menu
    BarMenuFlyout documentContextMenu = MenuHelper.CreateBarMenuFlyout(rootBarControl);

    // Create menu to open the document
    BarMenuItem openDocumentMenuItem = MenuHelper.CreateBarMenuItem("OpenRecentDocument",
      SR.GetString(SRName.UIRecentDocumentItemMenuItemOpenText), Command, CommandParameter);
    // Gesture text is hidden because these entries are reached through the document item itself.
    openDocumentMenuItem.IsInputGestureTextVisible = false;
    documentContextMenu.Items.Add(openDocumentMenuItem);

    // Create menu to pin/unpin the document
    BarMenuItem pinDocumentMenuItem = MenuHelper.CreateBarMenuItem(IsPinned ? "UnpinRecentDocument" : "PinRecentDocument",
      SR.GetString(IsPinned
        ? SRName.UIRecentDocumentItemMenuItemUnpinText
        : SRName.UIRecentDocumentItemMenuItemPinText), TogglePinCommand, CommandParameter);
    pinDocumentMenuItem.IsInputGestureTextVisible = false;
    documentContextMenu.Items.Add(pinDocumentMenuItem);

    // Indicate that we're opening the context menu
    if (rootBarControl is not Ribbon ribbon)
      return documentContextMenu;

    // When the opening event returns false, null is returned and no menu is shown.
    return ribbon.RaiseMenuOpeningEvent(BarMenuKind.RecentDocumentItemContextMenu, documentContextMenu,
        this, out MenuFlyout? customContextMenu)
      ? customContextMenu
      : null;
  }

  private void RecentDocumentItem_ContextRequested(object? sender, ContextRequestedEventArgs e)
  {
    // A request already handled lower in the route, for example by a custom context menu, is left
    // alone.
    if (e.Handled)
      return;

    // Locate the root bar control that hosts this item
    IRootBarControl? rootBarControl = this.FindAncestorOfType<IRootBarControl>()
      ?? this.FindAncestorOfType<RibbonBackstage>()?.Ribbon;

    // The host lookup can find nothing. The default menu is still built with a null host in that
    // case.
    MenuFlyout? contextMenu = GetRecentDocumentItemContextMenu(rootBarControl);
    contextMenu?.ShowAt(this, true);
  }

  /// <summary>Gets or sets the description.</summary>
  /// <value>The description.</value>
  /// <remarks>
  /// This is similar to <see cref="Button.ToolTip" />, but is used in some layouts to display additional information
  /// next to the document name.
  /// </remarks>
  public string? Description
  {
    get => GetValue(DescriptionProperty);
    set => SetValue(DescriptionProperty, value);
  }

  /// <summary>Gets or sets the document name.</summary>
  /// <value>The document name.</value>
  public string? DocumentName
  {
    get => GetValue(DocumentNameProperty);
    set => SetValue(DocumentNameProperty, value);
  }

  /// <summary>Gets or sets whether the document is pinned.</summary>
  /// <value>A <see cref="bool" /> value indicating whether the document is pinned.</value>
  public bool IsPinned
  {
    get => GetValue(IsPinnedProperty);
    set => SetValue(IsPinnedProperty, value);
  }

  /// <summary>Gets or sets the key tip text.</summary>
  /// <value>The key tip text.</value>
  public string? KeyTipText
  {
    get => GetValue(KeyTipTextProperty);
    set => SetValue(KeyTipTextProperty, value);
  }

  /// <summary>Gets or sets the large icon.</summary>
  /// <value>The large icon.</value>
  public object? LargeIcon
  {
    get => GetValue(LargeIconProperty);
    set => SetValue(LargeIconProperty, value);
  }

  /// <summary>Gets or sets the last time that the document was opened.</summary>
  /// <value>The last time that the document was opened.</value>
  public DateTime LastOpenedDateTime
  {
    get => GetValue(LastOpenedDateTimeProperty);
    set => SetValue(LastOpenedDateTimeProperty, value);
  }

  /// <summary>Gets or sets the location of the document.</summary>
  /// <value>The location of the document.</value>
  /// <remarks>
  /// This is used by the workspace to know how to open the document. It may or may not be an actual fully qualified
  /// URI, depending on the application's workspace implementation of how to restore a document. For example, it may
  /// just be the document ID or some other token. If it is a fully qualified URI, it can be set to a file URI and the
  /// workspace can simply pass this URI to <see cref="System.Diagnostics.Process.Start(string)" />.
  /// </remarks>
  public Uri? Location
  {
    get => GetValue(LocationProperty);
    set => SetValue(LocationProperty, value);
  }

  /// <summary>Notifies that the document has been opened.</summary>
  /// <param name="lastOpenedDateTime">
  /// A <see cref="System.Nullable{T}" /> representing the last time that the document was opened.  When not set, the
  /// value will be <see cref="DateTime.Now" />.
  /// </param>
  /// <remarks>
  /// Since the <see cref="LastOpenedDateTime" /> property is not two-way bound, this method can be called to update the
  /// value of the property without directly setting it.  This will also queue the recent documents list to refresh
  /// (since the dates will have changed and the re-sorting should occur).
  /// </remarks>
  public void NotifyDocumentOpened(DateTime? lastOpenedDateTime = null)
    => SetCurrentValue(LastOpenedDateTimeProperty, lastOpenedDateTime ?? DateTime.Now);

  /// <summary>Opens the document through the command and closes the backstage that hosts it.</summary>
  protected override void OnClick()
  {
    // The base click runs the command first. The backstage is closed afterwards, so the command
    // still runs while the item sits inside it.
    base.OnClick();
    if (this.FindAncestorOfType<RibbonBackstage>() is { } backstage)
      backstage.IsOpen = false;
  }

  /// <summary>Provides the behavior for the Automation Peer.</summary>
  /// <returns>The class-specific <see cref="AutomationPeer" /> subclass to return.</returns>
  protected override AutomationPeer OnCreateAutomationPeer() => new RecentDocumentItemAutomationPeer(this);

  /// <summary>Raises the <see cref="KeyTipService.KeyTipInvokedEvent" /> event.</summary>
  /// <param name="e">A <see cref="KeyTipInvokedEventArgs" /> that contains the event data.</param>
  protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
  {
    // Key tips that bubble up from descendants are ignored. Only a key tip aimed at this item
    // clicks it.
    if (e.Source == this)
    {
      e.Handled = true;
      e.CanRestoreFocus = true;
      OnClick();
    }
  }

  /// <summary>Raises the <see cref="KeyTipService.KeyTipOpeningEvent" /> event.</summary>
  /// <param name="e">A <see cref="KeyTipOpeningEventArgs" /> that contains the event data.</param>
  protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e)
  {
    if (e.Source == this)
    {
      e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft;
      e.HorizontalOffset = 32;
      e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetTop;
    }
  }

  /// <summary>This method is invoked when the <see cref="AvaloniaObject.PropertyChanged" /> event occurs.</summary>
  /// <param name="change">The event args.</param>
  protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
  {
    base.OnPropertyChanged(change);

    // Only pin state and last-opened time affect filtering and sort order, so other property
    // changes skip the refresh.
    if (change.Property == IsPinnedProperty || change.Property == LastOpenedDateTimeProperty)
    {
      // Refresh the host control (so documents are re-filtered/sorted)
      RecentDocumentControl? recentDocumentControl = ItemsControl.ItemsControlFromItemContainer(this)?.FindAncestorOfType<RecentDocumentControl>(true);
      // Nothing is refreshed when the item is not a container inside a RecentDocumentControl, for
      // example a standalone item.
      recentDocumentControl?.Refresh();
    }
  }

  /// <summary>Gets or sets the <see cref="ControlTheme">ControlTheme</see> applied to the pin button.</summary>
  /// <value>
  /// The <see cref="ControlTheme">ControlTheme</see> applied to the pin button or <c>null</c> for the default theme.
  /// </value>
  public ControlTheme? PinButtonTheme
  {
    get => GetValue(PinButtonThemeProperty);
    set => SetValue(PinButtonThemeProperty, value);
  }

  /// <summary>Gets or sets the small icon.</summary>
  /// <value>The small icon.</value>
  public object? SmallIcon
  {
    get => GetValue(SmallIconProperty);
    set => SetValue(SmallIconProperty, value);
  }

  /// <summary>Toggles the <see cref="IsPinned" /> property.</summary>
  public void TogglePin() => SetCurrentValue(IsPinnedProperty, !IsPinned);

  /// <summary>Gets the command bound the <see cref="TogglePin" /> method.</summary>
  /// <value>The command bound the <see cref="TogglePin" /> method.</value>
  public ICommand TogglePinCommand => m_togglePinCommand ??= new DelegateCommand<object?>(_ => TogglePin());

  /// <summary>Returns a string representation of this object.</summary>
  /// <returns>A string representation of this object.</returns>
  public override string ToString()
    => $"{GetType().FullName}[IsPinned='{IsPinned}', LastOpenedDateTime='{LastOpenedDateTime}', Location='{Location}']";
}
