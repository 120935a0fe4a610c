using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// A title bar whose commands minimize, maximize, restore and close the hosting <see cref="WindowControl"/>,
/// or the hosting <see cref="Window"/> when there is none.
/// </summary>
/// <remarks>
/// A right click raises <see cref="MenuOpening"/> and then opens the resulting menu.
/// </remarks>
[PseudoClasses(PC_Maximized, PC_Minimized, PC_Normal)]
public class ChromedTitleBar : TemplatedControl
{
	private const string PC_Maximized = ":maximized";
	private const string PC_Minimized = ":minimized";
	private const string PC_Normal = ":normal";

	private AvaloniaObject? host;
	private readonly DelegateCommand<object?> maximizeCommand;
	private readonly DelegateCommand<object?> minimizeCommand;
	private readonly DelegateCommand<object?> restoreCommand;

	#region Properties

	/// <summary>
	/// Identifies the <see cref="CloseCommand"/> styled property.
	/// </summary>
	public static readonly StyledProperty<ICommand?> CloseCommandProperty =
		AvaloniaProperty.Register<ChromedTitleBar, ICommand?>(nameof(CloseCommand));

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonAllowed"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsCloseButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonAllowed"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMaximizeButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonAllowed"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMinimizeButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonAllowed"/> styled property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty =
		AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsRestoreButtonAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="MaximizeCommand"/> direct property.
	/// </summary>
	public static readonly DirectProperty<ChromedTitleBar, ICommand?> MaximizeCommandProperty =
		AvaloniaProperty.RegisterDirect<ChromedTitleBar, ICommand?>(nameof(MaximizeCommand), owner => owner.MaximizeCommand);

	/// <summary>
	/// Identifies the <see cref="MinimizeCommand"/> direct property.
	/// </summary>
	public static readonly DirectProperty<ChromedTitleBar, ICommand?> MinimizeCommandProperty =
		AvaloniaProperty.RegisterDirect<ChromedTitleBar, ICommand?>(nameof(MinimizeCommand), owner => owner.MinimizeCommand);

	/// <summary>
	/// Identifies the <see cref="RestoreCommand"/> direct property.
	/// </summary>
	public static readonly DirectProperty<ChromedTitleBar, ICommand?> RestoreCommandProperty =
		AvaloniaProperty.RegisterDirect<ChromedTitleBar, ICommand?>(nameof(RestoreCommand), owner => owner.RestoreCommand);

	/// <summary>
	/// Identifies the <see cref="Title"/> styled property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty =
		AvaloniaProperty.Register<ChromedTitleBar, string?>(nameof(Title));

	/// <summary>
	/// Gets or sets the <see cref="ICommand"/> that closes the window; by default it closes the host.
	/// </summary>
	/// <value>The <see cref="ICommand"/> that closes the window.</value>
	public ICommand? CloseCommand
	{
		get => this.GetValue(CloseCommandProperty);
		set => this.SetValue(CloseCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the close button is allowed and visible.
	/// </summary>
	/// <value><see langword="true"/> if the close button is allowed and visible; otherwise, <see langword="false"/>.</value>
	public bool IsCloseButtonAllowed
	{
		get => this.GetValue(IsCloseButtonAllowedProperty);
		set => this.SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the maximize button is allowed and visible.
	/// </summary>
	/// <value><see langword="true"/> if the maximize button is allowed and visible; otherwise, <see langword="false"/>.</value>
	public bool IsMaximizeButtonAllowed
	{
		get => this.GetValue(IsMaximizeButtonAllowedProperty);
		set => this.SetValue(IsMaximizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the minimize button is allowed and visible.
	/// </summary>
	/// <value><see langword="true"/> if the minimize button is allowed and visible; otherwise, <see langword="false"/>.</value>
	public bool IsMinimizeButtonAllowed
	{
		get => this.GetValue(IsMinimizeButtonAllowedProperty);
		set => this.SetValue(IsMinimizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the restore button is allowed and visible.
	/// </summary>
	/// <value><see langword="true"/> if the restore button is allowed and visible; otherwise, <see langword="false"/>.</value>
	public bool IsRestoreButtonAllowed
	{
		get => this.GetValue(IsRestoreButtonAllowedProperty);
		set => this.SetValue(IsRestoreButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets the <see cref="ICommand"/> that maximizes the host.
	/// </summary>
	/// <value>The <see cref="ICommand"/> that maximizes the host.</value>
	public ICommand? MaximizeCommand => this.maximizeCommand;

	/// <summary>
	/// Gets the <see cref="ICommand"/> that minimizes the host.
	/// </summary>
	/// <value>The <see cref="ICommand"/> that minimizes the host.</value>
	public ICommand? MinimizeCommand => this.minimizeCommand;

	/// <summary>
	/// Gets the <see cref="ICommand"/> that restores the host to its normal state.
	/// </summary>
	/// <value>The <see cref="ICommand"/> that restores the host to its normal state.</value>
	public ICommand? RestoreCommand => this.restoreCommand;

	/// <summary>
	/// Gets or sets the title displayed in the title bar.
	/// </summary>
	/// <value>The title displayed in the title bar.</value>
	public string? Title
	{
		get => this.GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	#endregion

	/// <summary>
	/// Initializes a new instance of the <see cref="ChromedTitleBar"/> class.
	/// </summary>
	public ChromedTitleBar()
	{
		this.maximizeCommand = this.CreateStateCommand(WindowState.Maximized);
		this.minimizeCommand = this.CreateStateCommand(WindowState.Minimized);
		this.restoreCommand = this.CreateStateCommand(WindowState.Normal);
		this.SetCurrentValue(CloseCommandProperty, new DelegateCommand<object?>(_ => this.CloseHost(), _ => this.host is not null));
	}

	/// <summary>
	/// Occurs before the title bar menu opens; handlers can set <see cref="MenuEventArgs.Menu"/>, or set
	/// <see cref="RoutedEventArgs.Handled"/> to keep it from opening.
	/// </summary>
	public event EventHandler<MenuEventArgs>? MenuOpening;

	#region Host

	/// <summary>
	/// Finds the element whose window state the commands change.
	/// </summary>
	/// <returns>The closest ancestor <see cref="WindowControl"/>, otherwise the hosting <see cref="Window"/>.</returns>
	internal virtual AvaloniaObject? FindHost()
		=> (AvaloniaObject?)this.FindAncestorOfType<WindowControl>() ?? TopLevel.GetTopLevel(this) as Window;

	/// <summary>
	/// Gets or sets the element whose window state the commands change.
	/// </summary>
	private AvaloniaObject? Host
	{
		get => this.host;
		set
		{
			if (this.host == value)
				return;

			if (this.host is not null)
				this.host.PropertyChanged -= this.Host_PropertyChanged;

			this.host = value;

			if (this.host is not null)
				this.host.PropertyChanged += this.Host_PropertyChanged;

			this.OnHostStateChanged();
			(this.CloseCommand as DelegateCommand<object?>)?.RaiseCanExecuteChanged();
		}
	}

	/// <summary>
	/// Gets the window state property of the host.
	/// </summary>
	private StyledProperty<WindowState>? HostStateProperty => this.host switch
	{
		WindowControl => WindowControl.WindowStateProperty,
		Window => Window.WindowStateProperty,
		_ => null,
	};

	/// <summary>
	/// Closes the host.
	/// </summary>
	private void CloseHost()
	{
		if (this.host is WindowControl windowControl)
			windowControl.Close();
		else
			(this.host as Window)?.Close();
	}

	/// <summary>
	/// Creates a command that sets the window state of the host, which can execute while the host is in another state.
	/// </summary>
	/// <param name="state">The window state to set.</param>
	/// <returns>The command.</returns>
	private DelegateCommand<object?> CreateStateCommand(WindowState state)
		=> new(
			_ =>
			{
				if (this.HostStateProperty is { } property)
					this.host!.SetCurrentValue(property, state);
			},
			_ => (this.HostStateProperty is { } property) && (this.host!.GetValue(property) != state));

	/// <summary>
	/// Occurs when a property of the host has changed.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event arguments.</param>
	private void Host_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property == this.HostStateProperty)
			this.OnHostStateChanged();
	}

	/// <summary>
	/// Updates the pseudo-classes and the command states after the window state of the host has changed.
	/// </summary>
	private void OnHostStateChanged()
	{
		var state = (this.HostStateProperty is { } property) ? this.host!.GetValue(property) : WindowState.Normal;
		this.PseudoClasses.Set(PC_Maximized, state == WindowState.Maximized);
		this.PseudoClasses.Set(PC_Minimized, state == WindowState.Minimized);
		this.PseudoClasses.Set(PC_Normal, state == WindowState.Normal);

		this.maximizeCommand.RaiseCanExecuteChanged();
		this.minimizeCommand.RaiseCanExecuteChanged();
		this.restoreCommand.RaiseCanExecuteChanged();
	}

	#endregion

	#region Menu

	/// <summary>
	/// Raises <see cref="MenuOpening"/> and opens the resulting menu.
	/// </summary>
	/// <returns><see langword="true"/> if the event was handled or a menu opened; otherwise, <see langword="false"/>.</returns>
	private bool OpenMenu()
	{
		var e = new MenuEventArgs();
		this.MenuOpening?.Invoke(this, e);
		if (e.Handled)
			return true;
		if (e.Menu is null)
			return false;

		e.Menu.Placement = PlacementMode.Pointer;
		e.Menu.Open(this);
		return true;
	}

	#endregion

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		this.Host = this.FindHost();
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnDetachedFromVisualTree(e);

		this.Host = null;
	}

	/// <inheritdoc/>
	protected override void OnPointerReleased(PointerReleasedEventArgs e)
	{
		if (!e.Handled && (e.InitialPressMouseButton == MouseButton.Right) && this.OpenMenu())
			e.Handled = true;

		base.OnPointerReleased(e);
	}
}
