namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Interactivity;

/// <summary>
/// Provides event data for a <see cref="BarMenuFlyout"/> or <see cref="BarMainMenu"/> related event.
/// </summary>
public class BarMenuEventArgs : CancelRoutedEventArgs
{
    /// <summary>
    /// Kind is fixed at construction; handlers may replace Menu and Owner.
    /// </summary>
    private readonly BarMenuKind kind;
    private AvaloniaObject? menu;
    private object? owner;

    /// <summary>
    /// Initializes a new instance of the <see cref="BarMenuEventArgs"/> class.
    /// </summary>
    public BarMenuEventArgs(BarMenuKind kind)
    {
        this.kind = kind;
    }

    /// <summary>
    /// Gets the items associated with the menu.
    /// </summary>
    public ItemCollection? Items => (this.Menu as MenuFlyout)?.Items ?? (this.Menu as ItemsControl)?.Items;

    /// <summary>
    /// Gets the kind of menu associated with the event.
    /// </summary>
    public BarMenuKind Kind => this.kind;

    /// <summary>
    /// Gets or sets the AvaloniaObject used for the menu.
    /// </summary>
    public AvaloniaObject? Menu
    {
        // Items reads from this value: a MenuFlyout's items first, then an ItemsControl's,
        // otherwise null.
        get => this.menu;
        set => this.menu = value;
    }

    /// <summary>
    /// Gets or sets the object for which the context menu is displayed.
    /// </summary>
    public object? Owner
    {
        get => this.owner;
        set => this.owner = value;
    }
}
