using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Platform;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a window that displays a <see cref="UserPromptControl" /> control.
/// </summary>
[ToolboxItem(false)]
public class UserPromptWindow : Window
{
	private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger<UserPromptWindow>();

	private bool isHookActive;
	private UserPromptControl? userPromptControl;

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptWindow" /> class.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl" /> to display.</param>
	/// <param name="options">The optional <see cref="UserPromptWindowOptions" /> to use.</param>
	/// <exception cref="ArgumentNullException"><paramref name="userPromptControl" /> is <see langword="null" />.</exception>
	internal UserPromptWindow(UserPromptControl userPromptControl, UserPromptWindowOptions? options = null)
	{
		ArgumentNullException.ThrowIfNull(userPromptControl);
		this.UserPromptControl = userPromptControl;
		options ??= new UserPromptWindowOptions();

		this.SizeToContent = SizeToContent.WidthAndHeight;
		this.UseLayoutRounding = true;
		// With no option given, the window is not resizable. SetCurrentValue sets this default
		// without replacing the property's value source.
		if (options.CanResize.HasValue)
			this.CanResize = options.CanResize.Value;
		else
			this.SetCurrentValue(Window.CanResizeProperty, false);
		// On other platforms the taskbar setting is left unchanged.
		if (OperatingSystem.IsWindows())
			this.ShowInTaskbar = false;
		this.Title = UserPromptBuilder.ResolveTitle(options.Title, userPromptControl.StandardStatusIcon);
		this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

		this.Initialize(options);
	}

	/// <summary>
	/// Creates an <see cref="UserPromptWindow"/> object and invokes a modal dialog box using the
	/// specified <see cref="UserPromptControl"/>.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl" /> to display.</param>
	/// <returns>A <see cref="MessageBoxResult" /> value that specifies which message box button is clicked by the user.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="userPromptControl" /> is <see langword="null" />.</exception>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl)
		=> CreateAndShow(userPromptControl, null);

	/// <summary>
	/// Creates an <see cref="UserPromptWindow"/> object and invokes a modal dialog box using the
	/// specified <see cref="UserPromptControl"/>.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl" /> to display.</param>
	/// <param name="title">The window title.</param>
	/// <returns>A <see cref="MessageBoxResult" /> value that specifies which message box button is clicked by the user.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="userPromptControl" /> is <see langword="null" />.</exception>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title)
		=> ShowDialog(userPromptControl, new UserPromptWindowOptions { Title = title });

	/// <summary>
	/// Creates an <see cref="UserPromptWindow"/> object sets its parent to the specified <see cref="Window" />, then invokes a
	/// modal dialog box using the specified <see cref="UserPromptControl" />.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl" /> to display.</param>
	/// <param name="title">The window title.</param>
	/// <param name="owner">The owner <see cref="Window" /> to position by reference.</param>
	/// <returns>A <see cref="MessageBoxResult" /> value that specifies which message box button is clicked by the user.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="userPromptControl" /> is <see langword="null" />.</exception>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window owner)
		=> ShowDialog(userPromptControl, new UserPromptWindowOptions { Title = title, Owner = owner });

	/// <summary>
	/// Creates an <see cref="UserPromptWindow"/> object sets its parent to the specified <see cref="Window" />, then invokes a
	/// modal dialog box using the specified <see cref="UserPromptControl" />.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl" /> to display.</param>
	/// <param name="title">The window title.</param>
	/// <param name="owner">The owner <see cref="Window" /> to position by reference.</param>
	/// <param name="initializeAction">An action that initializes the <see cref="UserPromptWindow" /> before it is shown.</param>
	/// <returns>A <see cref="MessageBoxResult" /> value that specifies which message box button is clicked by the user.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="userPromptControl" /> is <see langword="null" />.</exception>
	/// <remarks>
	/// Since the <see cref="Control.Parent" /> is required to be non-null prior to <see cref="Control.Measure" /> being
	/// called, the passed in action is used to initialize the window prior to opened.</remarks>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window owner, Action<UserPromptWindow>? initializeAction)
		=> ShowDialog(userPromptControl, new UserPromptWindowOptions { Title = title, Owner = owner, InitializeAction = initializeAction });

	/// <summary>
	/// Creates an <see cref="UserPromptWindow"/> object sets its parent to the specified <see cref="Window" />, then invokes a
	/// modal dialog box using the specified <see cref="UserPromptControl" />.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl" /> to display.</param>
	/// <param name="options">The <see cref="UserPromptWindowOptions" /> to use.</param>
	/// <returns>A <see cref="MessageBoxResult" /> value that specifies which message box button is clicked by the user.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="userPromptControl" /> is <see langword="null" />.</exception>
	public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, UserPromptWindowOptions options)
		=> CreateAndShow(userPromptControl, options);

	/// <summary>
	/// Attempts to get a default owner window by iterating through open windows.
	/// </summary>
	/// <param name="target">The target <see cref="Window" />.</param>
	/// <returns>
	/// The default owner <see cref="Window" />.
	/// </returns>
	/// <remarks>
	/// This attempt is preferred over using <see cref="IClassicDesktopStyleApplicationLifetime.MainWindow" /> as it was found to cause problems since that property is not
	/// reset; for example when a previously-opened window that used to be main window gets closed it still is used and creates an invalid condition.
	/// </remarks>
	internal static Window GetDefaultOwner(Window target)
	{
		Window? owner = null;
		try
		{
			// Under a lifetime that is not classic desktop, owner stays null and null is returned.
			var lifeTime = global::Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
			if (lifeTime != null)
			{
				// Prefers an active, visible window other than the target, and falls back to
				// MainWindow only when no such window exists.
				owner = lifeTime.Windows.FirstOrDefault(w => w.IsActive && w != target && w.IsEffectivelyVisible)
					?? lifeTime.MainWindow;
			}
		}
		catch (Exception ex)
		{
			// Failures are logged and swallowed, so the caller sees null rather than an exception.
			logger.LogError(ex, "Exception getting default owner window.");
		}

		// MainWindow can be the window being shown. Returning it as its own owner would be
		// invalid, so null is returned and the caller throws.
		if (owner == target)
			return null!;

		return owner!;
	}

	/// <summary>
	/// Gets the <see cref="MessageBoxResult" />.
	/// </summary>
	internal MessageBoxResult? UserPromptResult => this.UserPromptControl.ResultResolved;

	/// <summary>
	/// Gets or sets the displayed <see cref="UserPromptControl" />.
	/// </summary>
	private UserPromptControl UserPromptControl
	{
		// The constructor always assigns this, so the null-forgiving access holds after
		// construction.
		get => this.userPromptControl!;
		set => this.userPromptControl = value;
	}

	/// <summary>
	/// Creates the automation peer for this window.
	/// </summary>
	/// <returns>The <see cref="AutomationPeer" /> for this window.</returns>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new UserPromptWindowAutomationPeer(this);

	/// <summary>
	/// Called when the window is opened.
	/// </summary>
	/// <param name="e">The <see cref="EventArgs" /> that contains the event data.</param>
	protected override void OnOpened(EventArgs e)
	{
		// Attached before the default button is focused, so any Result set from then on closes the
		// window.
		this.HookSyncProperties();
		this.UserPromptControl?.DetectAndFocusDefaultButton();

		base.OnOpened(e);
	}

	/// <summary>
	/// Called when the window is closed.
	/// </summary>
	/// <param name="e">The <see cref="EventArgs" /> that contains the event data.</param>
	protected override void OnClosed(EventArgs e)
	{
		// Detaching on close keeps a later Result change on a reused control from closing this
		// window again and releases the handler's reference to it.
		this.UnhookSyncProperties();
		base.OnClosed(e);
	}

	/// <summary>
	/// Handles the key down event.
	/// </summary>
	/// <param name="e">The <see cref="KeyEventArgs" /> that contains the event data.</param>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		var handled = false;

		// Check platform configuration for global shortcuts first
		var hotkeyConfiguration = global::Avalonia.Application.Current?.PlatformSettings?.HotkeyConfiguration;

		// Check if the platform configuration has a copy shortcut that matches
		var copyGestures = hotkeyConfiguration?.Copy;
		// Copy gestures come from the platform hotkey settings and are checked before Escape and
		// F1, so a matching gesture always copies.
		if (copyGestures != null && copyGestures.Any(g => g.Matches(e)))
		{
			// Copy the contents to the clipboard
			this.CopyDetails();
			handled = true;
		}
		else
		{
			switch (e.Key)
			{
				case Key.Escape:
					// Escape is marked handled even when closing is not allowed, so it never
					// reaches the base handler.
					if ((this.UserPromptControl?.IsCloseAllowed ?? false))
						// Close as cancel
						this.Close(false);
					handled = true;
					break;

				case Key.F1:
					// Invoke help
					var userPromptControl = this.UserPromptControl;
					if (userPromptControl?.HelpCommand != null)
						userPromptControl.HelpCommand.Execute(this.UserPromptControl?.HelpCommandParameter);
					// F1 is marked handled whether or not a help command exists.
					handled = true;
					break;
			}
		}

		if (handled)
			e.Handled = true;
		else
			base.OnKeyDown(e);
	}

	/// <summary>
	/// Initializes the window content and decorations.
	/// </summary>
	/// <param name="options">The <see cref="UserPromptWindowOptions" /> to use.</param>
	private void Initialize(UserPromptWindowOptions options)
	{
		var control = this.UserPromptControl;

		var chromedDecorations = options.ChromedDecorations ?? UserPromptBuilder.DefaultDialogChromedDecorations;
		// On Linux the preferred title-bar-only style becomes a fully drawn frame; elsewhere it
		// becomes title bar only.
		if (chromedDecorations == ChromedDecorations.TitleBarOnlyPreferred)
			chromedDecorations = OperatingSystem.IsLinux() ? ChromedDecorations.Full : ChromedDecorations.TitleBarOnly;

		object content;
		// Both styles dock a custom title bar above the control. Any other value shows the control
		// directly.
		if (chromedDecorations == ChromedDecorations.TitleBarOnly || chromedDecorations == ChromedDecorations.Full)
		{
			var titleBar = new WindowTitleBar()
			{
				IsMaximizeButtonAllowed = false,
				IsMinimizeButtonAllowed = false,
				IsRestoreButtonAllowed = false,
				IsCloseButtonAllowed = control.IsCloseAllowed,
				ZIndex = 100,
			};
			// The title bar background tracks the control's background, so the two read as one
			// surface.
			titleBar.BindToProperty(TemplatedControl.BackgroundProperty, control, TemplatedControl.BackgroundProperty, BindingMode.OneWay);
			DockPanel.SetDock(titleBar, Dock.Top);

			var dockPanel = new DockPanel();
			dockPanel.Children.Add(titleBar);
			dockPanel.Children.Add(control);
			content = dockPanel;

			if (chromedDecorations == ChromedDecorations.Full)
			{
				// Draw the whole window frame
				this.SystemDecorations = SystemDecorations.None;
				// With no system decorations there is no client area to configure.
				titleBar.CanConfigureWindowClientArea = false;

				var windowControl = new WindowControl()
				{
					Margin = new Thickness(4, 4, 4, 12),
					Content = content,
					HasTitleBar = false,
					IsShadowEnabled = true,
				};
				// The drawn frame's resize ability follows the window's CanResize, including the
				// default set in the constructor.
				windowControl.BindToProperty(WindowControl.CanResizeProperty, this, Window.CanResizeProperty, BindingMode.OneWay);
				content = windowControl;

				// A transparent window lets the margin and shadow around WindowControl show
				// through.
				this.Background = Brushes.Transparent;
				this.TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
			}
			else
			{
				// With title bar only, the window background follows the control, so the area
				// under the system frame matches.
				this.BindToProperty(TemplatedControl.BackgroundProperty, control, TemplatedControl.BackgroundProperty, BindingMode.OneWay);
			}
		}
		else
		{
			content = control;
		}

		// The control's own border, rounding and shadow are cleared in every case, so it sits
		// flush inside the window or frame.
		control.BorderThickness = new Thickness(0);
		control.CornerRadius = new CornerRadius(0);
		control.IsShadowEnabled = false;

		this.Content = content;
	}

	/// <summary>
	/// Copies the details text to the clipboard.
	/// </summary>
	private void CopyDetails()
	{
		// The window title is passed along with the details to the clipboard copy.
		this.UserPromptControl.CopyToClipboard(this.Title);
	}

	/// <summary>
	/// Hooks properties.
	/// </summary>
	private void HookSyncProperties()
	{
		this.isHookActive = true;
		this.SyncProperties(this.UserPromptControl, true);
	}

	/// <summary>
	/// Unhooks properties.
	/// </summary>
	private void UnhookSyncProperties()
	{
		this.isHookActive = false;
		this.SyncProperties(this.UserPromptControl, false);
	}

	/// <summary>
	/// Handles the property changed event.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs" /> instance containing the event data.</param>
	private void UserPromptControl_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		// Ignores changes raised while the handler is still attached but the hook has been marked
		// inactive.
		if (!this.isHookActive)
			return;

		// Only a non-null, set Result closes the window. Because this handler is attached in
		// OnOpened, the reset to null before showing never reaches it.
		if (e.Property == UserPromptControl.ResultProperty && e.NewValue != null && e.NewValue != AvaloniaProperty.UnsetValue)
			this.Close(true);
	}

	/// <summary>
	/// Synchronizes properties between this <see cref="Window"/> and a specified <see cref="UserPromptControl"/>.
	/// </summary>
	/// <param name="userPromptControl">A <see cref="UserPromptControl"/> to synchronize with.</param>
	/// <param name="attach"><see langword="true" /> to attach to the <paramref name="userPromptControl"/>;
	/// <see langword="false" /> to remove (detach) the current attachment.</param>
	private void SyncProperties(UserPromptControl? userPromptControl, bool attach)
	{
		if (userPromptControl == null)
			return;

		if (attach)
		{
			this.UserPromptControl.PropertyChanged += this.UserPromptControl_PropertyChanged;
		}
		else
		{
			this.UserPromptControl.PropertyChanged -= this.UserPromptControl_PropertyChanged;
		}
	}

	/// <summary>
	/// Creates an <see cref="UserPromptWindow"/> object, sets its parent to the specified window, then invokes a modal dialog box using the specified <see cref="UserPromptControl" />.
	/// </summary>
	/// <param name="userPromptControl">The <see cref="UserPromptControl" /> to display.</param>
	/// <param name="options">The <see cref="UserPromptWindowOptions" /> to use.</param>
	/// <returns>A <see cref="MessageBoxResult" /> value that specifies which message box button is clicked by the user.</returns>
	/// <exception cref="ArgumentNullException"><paramref name="userPromptControl" /> is <see langword="null" />.</exception>
	private static async Task<MessageBoxResult> CreateAndShow(UserPromptControl userPromptControl, UserPromptWindowOptions? options = null)
	{
		// Create the window
		options ??= new UserPromptWindowOptions();
		var window = new UserPromptWindow(userPromptControl, options);

		// The window is constructed first, so a null control throws ArgumentNullException before
		// any owner check. Without an owner, ArgumentException is thrown and the dialog is never
		// shown.
		var owner = options.Owner ?? UserPromptWindow.GetDefaultOwner(window)
			?? throw new ArgumentException("A default owner could not be determined, so owner must be defined.");

		// Clear any previous result so the dialog is not closed by it
		userPromptControl.Result = null;

		// Position the dialog on the owner's screen
		if (window.WindowStartupLocation != WindowStartupLocation.Manual)
		{
			// The constructor always sets CenterScreen, so this runs for every window created
			// here. Its position starts at the top-left of the owner's screen, or at the owner's
			// own position when no screen is found.
			var screen = owner.Screens.ScreenFromVisual(owner);
			var position = screen is null ? owner.Position : screen.Bounds.TopLeft;
			window.Position = position;
		}

		// Run an action to initialize the window once we know the parent
		options.InitializeAction?.Invoke(window);

		// Show dialog
		var dialogResult = await window.ShowDialog<bool>(owner);

		// True means the window closed because Result was set. False covers Escape and any other
		// close, since the title-bar or system close returns the default bool.
		if (dialogResult)
			return window.UserPromptResult ?? MessageBoxResult.None;

		// When CloseResult is null, this returns the enum's default value rather than throwing.
		return userPromptControl.CloseResult.GetValueOrDefault();
	}
}
