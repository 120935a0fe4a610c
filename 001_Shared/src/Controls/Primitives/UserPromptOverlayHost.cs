using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// An overlay host containing a <see cref="UserPromptControl" />.
/// </summary>
public class UserPromptOverlayHost : WindowControlOverlayHost
{
	private readonly UserPromptControl userPromptControl;

	/// <summary>
	/// Identifies the <see cref="HasTitleBar" /> styled property.
	/// </summary>
	public static readonly StyledProperty<bool?> HasTitleBarProperty
		= AvaloniaProperty.Register<UserPromptOverlayHost, bool?>(
			nameof(HasTitleBar),
			defaultBindingMode: BindingMode.OneWay,
			coerce: CoerceHasTitleBar);

	/// <summary>
	/// Identifies the <see cref="Title" /> styled property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty
		= AvaloniaProperty.Register<UserPromptOverlayHost, string?>(nameof(Title), defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Identifies the <see cref="UserPromptControl" /> direct property.
	/// </summary>
	public static readonly DirectProperty<UserPromptOverlayHost, UserPromptControl> UserPromptControlProperty
		= AvaloniaProperty.RegisterDirect<UserPromptOverlayHost, UserPromptControl>(
			nameof(UserPromptControl),
			o => o.UserPromptControl,
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>
	/// Initializes the <see cref="UserPromptOverlayHost" /> class.
	/// </summary>
	static UserPromptOverlayHost()
	{
		// A null HasTitleBar is derived from Title, so it is coerced again whenever Title changes.
		TitleProperty.Changed.AddClassHandler<UserPromptOverlayHost>((x, e) => x.CoerceValue(HasTitleBarProperty));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptOverlayHost" /> class.
	/// </summary>
	/// <param name="userPromptControl">The user prompt control to host.</param>
	/// <param name="title">The optional title.</param>
	public UserPromptOverlayHost(UserPromptControl userPromptControl, string? title = null)
	{
		this.userPromptControl = userPromptControl ?? throw new ArgumentNullException(nameof(userPromptControl));
		this.Title = title;
		// Assigning a null Title over the default null raises no change, so coercion is forced
		// here.
		this.CoerceValue(HasTitleBarProperty);
	}

	/// <summary>
	/// Closes the prompt using its close result.
	/// </summary>
	private void CloseWithCloseResult()
		=> this.UserPromptControl.Result = this.UserPromptControl.CloseResult.GetValueOrDefault();

	/// <summary>
	/// Coerces the value of the <see cref="HasTitleBar" /> property.
	/// </summary>
	/// <param name="obj">The object.</param>
	/// <param name="value">The value to coerce.</param>
	/// <returns>The coerced value.</returns>
	private static bool? CoerceHasTitleBar(AvaloniaObject obj, bool? value)
	{
		// An explicit true or false is kept. Null resolves from the title: "Save" gives true,
		// while null or "" gives false.
		if ((obj is UserPromptOverlayHost host) && (!value.HasValue))
			return !string.IsNullOrEmpty(host.Title);

		return value;
	}

	/// <summary>
	/// Occurs when the window control is closed.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void OnWindowControlClosed(object? sender, RoutedEventArgs e)
	{
		// Closing the window control only sets a result when the prompt allows closing. A missing
		// CloseResult falls back to the enum default.
		if (this.UserPromptControl.IsCloseAllowed)
			this.CloseWithCloseResult();
	}

	/// <summary>
	/// Gets the window control.
	/// </summary>
	internal WindowControl? WindowControlInternal
		=> this.WindowControl;

	/// <summary>
	/// Gets or sets whether the title bar is displayed.
	/// </summary>
	public bool? HasTitleBar
	{
		get => GetValue(HasTitleBarProperty);
		set => SetValue(HasTitleBarProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Corners, border and shadow are removed while the prompt is hosted in the window control.
		this.UserPromptControl.CornerRadius = new CornerRadius(0);
		this.UserPromptControl.BorderThickness = new Thickness(0);
		this.UserPromptControl.IsShadowEnabled = false;
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);

		// Default-button focus is set once the prompt is attached to the visual tree.
		this.UserPromptControl.DetectAndFocusDefaultButton();
	}

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		var handled = false;

		// With no application or platform settings, no copy gesture is checked.
		var hotkeys = Application.Current?.PlatformSettings?.HotkeyConfiguration;
		var copyGestures = hotkeys?.Copy;
		if ((copyGestures != null) && copyGestures.Any(g => g.Matches(e)))
		{
			this.UserPromptControl.CopyToClipboard(this.Title);
			handled = true;
		}
		else
		{
			switch (e.Key)
			{
				case Key.Escape:
					// Escape is marked handled even when closing is not allowed, so it does not
					// reach the base handler.
					if (this.UserPromptControl.IsCloseAllowed)
						this.CloseWithCloseResult();
					handled = true;
					break;
				case Key.F1:
					// F1 is marked handled even when no help command is set.
					this.UserPromptControl.HelpCommand?.Execute(this.UserPromptControl.HelpCommandParameter);
					handled = true;
					break;
			}
		}

		// Only keys left unhandled here reach the base implementation.
		if (handled)
			e.Handled = true;
		else
			base.OnKeyDown(e);
	}

	/// <inheritdoc/>
	protected override void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
	{
		base.OnPreviewPointerPressed(sender, e);

		if (e.Handled)
			return;

		// Dragging from the prompt body applies only when the title bar is explicitly hidden. Both
		// true and null skip it.
		if (this.HasTitleBar != false)
			return;

		var windowControl = this.WindowControl;
		if (windowControl is null)
			return;

		var promptControl = this.UserPromptControl;
		if ((promptControl is null) || (!e.IsPointerOver(promptControl)))
			return;

		// Drag areas are found by automation id. Handling the event stops the pressed element from
		// also reacting.
		var dragAutomationIds = new string[] { "HeaderArea", "StatusImage" };
		if (promptControl.GetVisualDescendants().Any(x => dragAutomationIds.Contains(x.GetValue(AutomationProperties.AutomationIdProperty)) && e.IsPointerOver(x)))
		{
			e.Handled = true;
			windowControl.DragMove(e);
		}
	}

	/// <inheritdoc/>
	protected override void OnWindowControlChanged(WindowControl? oldValue, WindowControl? newValue)
	{
		base.OnWindowControlChanged(oldValue, newValue);

		// Detaching the old control prevents duplicate close handling after the template is
		// reapplied.
		if (oldValue is not null)
			oldValue.Closed -= this.OnWindowControlClosed;

		if (newValue is not null)
			newValue.Closed += this.OnWindowControlClosed;
	}

	/// <summary>
	/// Gets or sets the title.
	/// </summary>
	public string? Title
	{
		get => GetValue(TitleProperty);
		set => SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets the hosted user prompt control.
	/// </summary>
	public UserPromptControl UserPromptControl
		=> this.userPromptControl;
}
