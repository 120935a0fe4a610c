using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Provides a fluent API to build a <see cref="UserPrompt"/> visual tree.
	/// </summary>
	public sealed class UserPromptBuilder
	{
		/// <summary>
		/// Null when no default logger factory exists; build then opens no logging scope.
		/// </summary>
		private static readonly Logger? Logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptBuilder>();

		/// <summary>
		/// Shared by every builder that Configure creates. Registrations are appended, so they run
		/// in registration order. Starting from a no-op means the chain can be invoked without a
		/// null check.
		/// </summary>
		private static Action<UserPromptBuilder> configureCallback = _ => { };

		/// <summary>
		/// Button creation is deferred until build. Every WithButton call adds a new closure, so
		/// two calls with the same arguments still produce two buttons.
		/// </summary>
		private readonly HashSet<Func<Button?>> buttonFactories = new HashSet<Func<Button?>>();

		/// <summary>
		/// Set once any non-null responding callback has been registered; build subscribes to
		/// Responding only then.
		/// </summary>
		private bool hasResponseCallback;

		private Func<UserPromptControl, object?>? checkBoxContentFactory;
		private Func<UserPromptControl, object?>? contentFactory;
		private Func<UserPromptControl, object?>? expandedInformationContentFactory;
		private Func<UserPromptControl, object?>? footerContentFactory;
		private Func<UserPromptControl, object?>? headerContentFactory;

		/// <summary>
		/// Each callback chain starts as a no-op and grows through Delegate.Combine, so callbacks
		/// run in registration order. Combining with a null callback leaves a chain unchanged.
		/// </summary>
		private Action<UserPromptBuilder> afterBuildCallback = _ => { };
		private Action<UserPromptBuilder> afterInitializeCallback = _ => { };
		private Action<UserPromptWindow> afterInitializeWindowCallback = _ => { };
		private Action<UserPromptBuilder, MessageBoxResult> afterShowCallback = (_, _) => { };
		private Action<UserPromptBuilder> beforeShowCallback = _ => { };
		private Action<UserPromptBuilder, UserPromptResponseEventArgs> respondingCallback = (_, _) => { };

		/// <summary>
		/// Private, so every builder comes from Configure and passes through the global callbacks.
		/// </summary>
		private UserPromptBuilder()
		{
		}

		/// <summary>
		/// Creates a new <see cref="UserPromptBuilder"/> that has been configured by all globally registered callbacks.
		/// </summary>
		/// <returns>The new <see cref="UserPromptBuilder"/>.</returns>
		public static UserPromptBuilder Configure()
		{
			var builder = new UserPromptBuilder();
			// Global callbacks run before the caller's own fluent calls, so anything the caller
			// sets afterwards overrides them.
			configureCallback(builder);
			return builder;
		}

		/// <summary>
		/// Gets the display mode that was used to show the prompt.
		/// </summary>
		public UserPromptDisplayMode? ActualDisplayMode { get; private set; }

		/// <summary>
		/// Registers a callback to be invoked after the <see cref="UserPromptControl"/> has been built.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder AfterBuild(Action<UserPromptBuilder> callback)
		{
			this.afterBuildCallback = (Action<UserPromptBuilder>)Delegate.Combine(this.afterBuildCallback, callback);
			return this;
		}

		/// <summary>
		/// Registers a callback to be invoked after the <see cref="UserPromptControl"/> has been created.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder AfterInitialize(Action<UserPromptBuilder> callback)
		{
			this.afterInitializeCallback = (Action<UserPromptBuilder>)Delegate.Combine(this.afterInitializeCallback, callback);
			return this;
		}

		/// <summary>
		/// Registers a callback to be invoked after the <see cref="UserPromptWindow"/> has been initialized.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder AfterInitializeWindow(Action<UserPromptWindow> callback)
		{
			this.afterInitializeWindowCallback = (Action<UserPromptWindow>)Delegate.Combine(this.afterInitializeWindowCallback, callback);
			return this;
		}

		/// <summary>
		/// Registers a callback to be invoked after the prompt has been shown and closed.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder AfterShow(Action<UserPromptBuilder, MessageBoxResult> callback)
		{
			this.afterShowCallback = (Action<UserPromptBuilder, MessageBoxResult>)Delegate.Combine(this.afterShowCallback, callback);
			return this;
		}

		/// <summary>
		/// Gets a value indicating whether the window should size to its content.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the size to content value should be determined by the caller.
		/// </value>
		public bool? AutoSize { get; private set; }

		/// <summary>
		/// Gets the minimum allowed width when <see cref="AutoSize"/> is enabled.
		/// </summary>
		public double AutoSizeMinimumWidth { get; private set; } = 500;

		/// <summary>
		/// Registers a callback to be invoked before the prompt is shown.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder BeforeShow(Action<UserPromptBuilder> callback)
		{
			this.beforeShowCallback = (Action<UserPromptBuilder>)Delegate.Combine(this.beforeShowCallback, callback);
			return this;
		}

		/// <summary>
		/// Builds the <see cref="UserPromptControl"/> without showing it.
		/// </summary>
		/// <returns>The built <see cref="UserPromptControl"/>.</returns>
		public UserPromptControl BuildWithoutShowing()
		{
			// build throws if this builder has already built an instance. Only one call to this
			// method or to Show can succeed per builder.
			this.build();
			return this.Instance!;
		}

		/// <summary>
		/// Gets the clipboard text used when the button items are copied.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the clipboard text will not be changed.
		/// </value>
		public string? ButtonItemsClipboardText { get; private set; }

		/// <summary>
		/// Gets the horizontal alignment of the content.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the horizontal alignment will not be changed.
		/// </value>
		public HorizontalAlignment? ButtonItemsHorizontalAlignment { get; private set; }

		/// <summary>
		/// Gets the theme applied to the buttons.
		/// </summary>
		public ControlTheme? ButtonTheme { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the window can be resized.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the resize value should be determined by the caller.
		/// </value>
		public bool? CanResize { get; private set; }

		/// <summary>
		/// Gets the clipboard text used when the check box content is copied.
		/// </summary>
		public string? CheckBoxContentClipboardText { get; private set; }

		/// <summary>
		/// Gets the template for the check box content.
		/// </summary>
		public IDataTemplate? CheckBoxContentTemplate { get; private set; }

		/// <summary>
		/// Gets the result value to use when the prompt is closed via a close button.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the value should be determined by the caller.
		/// </value>
		public MessageBoxResult? CloseResult { get; private set; }

		/// <summary>
		/// Gets the clipboard text used when the content is copied.
		/// </summary>
		public string? ContentClipboardText { get; private set; }

		/// <summary>
		/// Gets the style classes applied to the default button.
		/// </summary>
		public string? DefaultButtonClasses { get; private set; }

		/// <summary>
		/// Gets or sets the default chromed decorations used when a prompt is shown as a dialog.
		/// </summary>
		public static ChromedDecorations DefaultDialogChromedDecorations { get; set; } = ChromedDecorations.TitleBarOnlyPreferred;

		/// <summary>
		/// Gets or sets the default display mode.
		/// </summary>
		public static UserPromptDisplayMode DefaultDisplayMode { get; set; } = UserPromptDisplayMode.DialogPreferred;

		/// <summary>
		/// Gets or sets the default overlay title mode.
		/// </summary>
		public static UserPromptOverlayTitleMode DefaultOverlayTitleMode { get; set; } = UserPromptOverlayTitleMode.ShowWhenNoHeader;

		/// <summary>
		/// Gets the default result value.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the value should be determined by the caller.
		/// </value>
		public MessageBoxResult? DefaultResult { get; private set; }

		/// <summary>
		/// Gets the chromed decorations used when the prompt is shown as a dialog.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the value should be determined by the caller.
		/// </value>
		public ChromedDecorations? DialogChromedDecorations { get; private set; }

		/// <summary>
		/// Gets the expanded content header text shown when the information area is collapsed.
		/// </summary>
		public string? ExpandedInformationCollapsedHeaderText { get; private set; }

		/// <summary>
		/// Gets the clipboard text used when the expanded information content is copied.
		/// </summary>
		public string? ExpandedInformationContentClipboardText { get; private set; }

		/// <summary>
		/// Gets the template for the expanded information content.
		/// </summary>
		public IDataTemplate? ExpandedInformationContentTemplate { get; private set; }

		/// <summary>
		/// Gets the expanded information header text shown when the information area is expanded.
		/// </summary>
		public string? ExpandedInformationExpandedHeaderText { get; private set; }

		/// <summary>
		/// Gets or sets the fallback title.
		/// </summary>
		public static string? FallbackTitle { get; set; }

		/// <summary>
		/// Gets the clipboard text used when the footer content is copied.
		/// </summary>
		public string? FooterClipboardText { get; private set; }

		/// <summary>
		/// Gets the template for the footer content.
		/// </summary>
		public IDataTemplate? FooterTemplate { get; private set; }

		/// <summary>
		/// Gets a footer icon value.
		/// </summary>
		public object? FooterIcon { get; private set; }

		/// <summary>
		/// Gets the template to use when displaying the footer icon.
		/// </summary>
		public IDataTemplate? FooterIconTemplate { get; private set; }

		/// <summary>
		/// Gets a value indicating whether an image returned from <see cref="FooterIcon"/>.
		/// </summary>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Use '" + nameof(FooterIcon) + "' instead.")]
		public IImage? FooterImage => FooterIcon as IImage;

		/// <summary>
		/// Gets the background brush of the header.
		/// </summary>
		public IBrush? HeaderBackground { get; private set; }

		/// <summary>
		/// Gets the border brush of the header.
		/// </summary>
		public IBrush? HeaderBorderBrush { get; private set; }

		/// <summary>
		/// Gets the border thickness of the header.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the value should be determined by the caller.
		/// </value>
		public Thickness? HeaderBorderThickness { get; private set; }

		/// <summary>
		/// Gets the clipboard text used when the header content is copied.
		/// </summary>
		public string? HeaderClipboardText { get; private set; }

		/// <summary>
		/// Gets the font size of the header text.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the value should be determined by the caller.
		/// </value>
		public double? HeaderFontSize { get; private set; }

		/// <summary>
		/// Gets the foreground brush of the header.
		/// </summary>
		public IBrush? HeaderForeground { get; private set; }

		/// <summary>
		/// Gets the template for the header content.
		/// </summary>
		public IDataTemplate? HeaderTemplate { get; private set; }

		/// <summary>
		/// Gets the help <see cref="ICommand"/>.
		/// </summary>
		public ICommand? HelpCommand { get; private set; }

		/// <summary>
		/// Gets the help command parameter.
		/// </summary>
		public object? HelpCommandParameter { get; private set; }

		/// <summary>
		/// Gets the horizontal alignment of the content.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the horizontal alignment will not be changed.
		/// </value>
		public HorizontalAlignment? HorizontalContentAlignment { get; private set; }

		/// <summary>
		/// Gets the horizontal content scroll bar visibility.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the visibility can be determined by the caller.
		/// </value>
		public ScrollBarVisibility? HorizontalScrollBarVisibility { get; private set; }

		/// <summary>
		/// Gets the instance of the <see cref="UserPromptControl"/>.
		/// </summary>
		public UserPromptControl? Instance { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the check option is checked.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the check state should be determined by the caller.
		/// </value>
		public bool? IsChecked { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the information area is expanded.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the expansion state should be determined by the caller.
		/// </value>
		public bool? IsExpanded { get; private set; }

		/// <summary>
		/// Allows configuring further behavior when the user responds to the prompt.
		/// </summary>
		/// <param name="callback">The callback.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		/// <remarks>
		/// Each call to this method adds a new callback, but does not remove previous callbacks.
		/// </remarks>
		public UserPromptBuilder OnResponding(Action<UserPromptBuilder, UserPromptResponseEventArgs> callback)
		{
			// The |= keeps the flag set once it is true. A null callback neither sets the flag nor
			// changes the chain.
			hasResponseCallback |= callback != null;
			respondingCallback = (Action<UserPromptBuilder, UserPromptResponseEventArgs>)Delegate.Combine(respondingCallback, callback);
			return this;
		}

		/// <summary>
		/// Gets the title mode used when the prompt is shown as an overlay.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the value should be determined by the caller.
		/// </value>
		public UserPromptOverlayTitleMode? OverlayTitleMode { get; private set; }

		/// <summary>
		/// Gets or sets the (optional) owner <see cref="TopLevel"/>.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the owner window will not be configured.
		/// </value>
		public TopLevel? Owner { get; private set; }

		/// <summary>
		/// Registers a callback that will configure all <see cref="UserPromptBuilder"/> instances.
		/// </summary>
		/// <param name="callback">The callback.</param>
		public static void RegisterGlobalConfigureCallback(Action<UserPromptBuilder> callback) => configureCallback = (Action<UserPromptBuilder>)Delegate.Combine(configureCallback, callback);

		/// <summary>
		/// Gets the requested display mode.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the value should be determined by the caller.
		/// </value>
		public UserPromptDisplayMode? RequestedDisplayMode { get; private set; }

		/// <summary>
		/// Shows the created <see cref="UserPrompt"/> and asynchronously waits for the close result.
		/// </summary>
		/// <returns>The <see cref="MessageBoxResult"/> result.</returns>
		public async Task<MessageBoxResult> Show()
		{
			// Building first means a second Show on the same builder throws before anything is
			// displayed.
			this.build();

			// Only a classic desktop lifetime can open separate dialog windows.
			var isClassicDesktop = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime;
			// A null request falls back to the static DefaultDisplayMode, which is DialogPreferred
			// unless changed.
			var displayMode = this.RequestedDisplayMode ?? DefaultDisplayMode;

			bool useDialog;
			// Dialog is strict and throws when not on desktop. Overlay always gives an overlay.
			// Any other mode, such as DialogPreferred, picks a dialog exactly when running on
			// desktop.
			if (displayMode == UserPromptDisplayMode.Dialog)
			{
				if (!isClassicDesktop)
					throw new PlatformNotSupportedException("Dialogs are not supported on this platform. Use DialogPreferred to fallback to overlays when dialogs are not supported.");
				useDialog = true;
			}
			else if (displayMode == UserPromptDisplayMode.Overlay)
				useDialog = false;
			else
				useDialog = isClassicDesktop;

			var ownerTopLevel = this.getOwnerTopLevel();
			if (!useDialog)
			{
				// A prompt whose owner is itself a prompt window becomes a dialog on desktop, even
				// when Overlay was requested.
				if (ownerTopLevel is UserPromptWindow)
					useDialog = isClassicDesktop;
			}
			else if (WindowOverlayManager.TryFind(ownerTopLevel, out var overlayManager)
				&& overlayManager.Overlays.Any(overlay => overlay is UserPromptOverlayHost))
			{
				// The owner already hosts a prompt overlay, so the new prompt joins it as an
				// overlay, even when Dialog was requested explicitly.
				useDialog = false;
			}

			// Set before BeforeShow, so the callbacks and the auto-size handler see the mode
			// actually used.
			this.ActualDisplayMode = useDialog ? UserPromptDisplayMode.Dialog : UserPromptDisplayMode.Overlay;
			this.beforeShowCallback(this);

			var result = useDialog
				? await this.showInternalAsync()
				: await this.showInternalAsOverlayAsync();

			// Runs only after the prompt has closed, and receives its result. The state setter
			// registered by WithIsChecked relies on this.
			this.afterShowCallback(this, result);
			return result;
		}

		/// <summary>
		/// Gets the standard buttons.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the standard buttons should be determined by the caller.
		/// </value>
		public MessageBoxButtons? StandardButtons { get; private set; }

		/// <summary>
		/// Gets the standard status icon to display.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the status icon should be determined by the caller.
		/// </value>
		public MessageBoxImage? StandardStatusIcon { get; private set; }

		/// <summary>
		/// Gets the standard status image to display.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the status image should be determined by the caller.
		/// </value>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use '" + nameof(StandardStatusIcon) + "' instead.")]
		public MessageBoxImage? StandardStatusImage => this.StandardStatusIcon;

		/// <summary>
		/// Gets a status icon value.
		/// </summary>
		public object? StatusIcon { get; private set; }

		/// <summary>
		/// Gets the template to use when displaying the status icon.
		/// </summary>
		public IDataTemplate? StatusIconTemplate { get; private set; }

		/// <summary>
		/// Gets a value indicating whether an image returned from <see cref="StatusIcon"/>.
		/// </summary>
		[Obsolete("Use '" + nameof(StatusIcon) + "' instead.")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IImage? StatusImage => this.StatusIcon as IImage;

		/// <summary>
		/// Gets the tag value.
		/// </summary>
		public object? Tag { get; private set; }

		/// <summary>
		/// Gets the title.
		/// </summary>
		public string? Title { get; private set; }

		/// <summary>
		/// Gets the vertical alignment of the content.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the vertical alignment will not be changed.
		/// </value>
		public VerticalAlignment? VerticalContentAlignment { get; private set; }

		/// <summary>
		/// Gets the vertical content scroll bar visibility.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the visibility can be determined by the caller.
		/// </value>
		public ScrollBarVisibility? VerticalScrollBarVisibility { get; private set; }

		/// <summary>
		/// Gets the window's startup location.
		/// </summary>
		/// <value>
		/// A <see langword="null"/> value indicates that the window's startup location should be determined by the caller.
		/// </value>
		public WindowStartupLocation? WindowStartupLocation { get; private set; }

		/// <summary>
		/// Configures automatic content sizing behavior.
		/// </summary>
		/// <param name="autoSize">
		/// Whether the window should size to its content.
		/// A <see langword="null"/> value indicates that the size to content value should be determined by the caller.
		/// </param>
		/// <param name="minimumWidth">The minimum allowed width when <paramref name="autoSize"/> is enabled.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithAutoSize(bool? autoSize, double? minimumWidth = null)
		{
			// A null minimum width keeps the current value, which is 500 unless it was set
			// earlier.
			this.AutoSize = autoSize;
			if (minimumWidth != null)
				this.AutoSizeMinimumWidth = minimumWidth.Value;
			return this;
		}

		/// <summary>
		/// Adds a button.
		/// </summary>
		/// <param name="configure">The action that can configure a <see cref="UserPromptButtonBuilder"/>.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithButton(Action<UserPromptButtonBuilder> configure)
		{
			if (configure == null)
				throw new ArgumentNullException(nameof(configure));

			// configure runs inside build rather than now. The button therefore sees the builder's
			// final state and gets a new UserPromptButtonBuilder each time.
			this.buttonFactories.Add(() =>
			{
				var builder = UserPromptButtonBuilder.Configure();
				configure(builder);
				return builder.Build(this);
			});
			return this;
		}

		/// <summary>
		/// Adds a button.
		/// </summary>
		/// <param name="buttonBuilder">The <see cref="UserPromptButtonBuilder"/> to use.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithButton(UserPromptButtonBuilder buttonBuilder)
		{
			if (buttonBuilder == null)
				throw new ArgumentNullException(nameof(buttonBuilder));

			// The same UserPromptButtonBuilder instance is built at build time, so changes made to
			// it after this call still apply.
			this.buttonFactories.Add(() => buttonBuilder.Build(this));
			return this;
		}

		/// <summary>
		/// Adds a button.
		/// </summary>
		/// <param name="result">The result value associated with the button.</param>
		/// <param name="command">The command for the button.</param>
		/// <param name="commandParameter">The command parameter for the button.</param>
		/// <param name="label">The label (or caption) for the button.</param>
		/// <param name="afterInitialize">The callback to allow for further initialization of the <see cref="Button"/>.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithButton(
			MessageBoxResult result,
			ICommand? command = null,
			object? commandParameter = null,
			string? label = null,
			Action<UserPromptButtonBuilder>? afterInitialize = null)
		{
			return this.WithButton(builder =>
			{
				builder
					.WithResult(result)
					.AfterInitialize(afterInitialize);

				if (label != null)
				{
					builder.WithContent(label);
					// The clipboard text drops access-key underscores, while a doubled underscore
					// stays as one: "_Save__As" becomes "Save_As". The placeholder keeps doubled
					// underscores from being stripped. A label that already contains the
					// placeholder text has it turned into an underscore.
					builder.WithContentClipboardText(label.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_"));
				}

				if (command != null)
					builder.WithCommand(command, commandParameter);
			});
		}

		/// <summary>
		/// Gets the clipboard text used when the button items are copied.
		/// </summary>
		/// <param name="text">The <see langword="null"/> text value indicates that the clipboard text will not be changed.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithButtonItemsClipboardText(string? text)
		{
			this.ButtonItemsClipboardText = text;
			return this;
		}

		/// <summary>
		/// Gets the horizontal alignment of the content.
		/// </summary>
		/// <param name="alignment">The <see cref="HorizontalAlignment"/> value indicates that the horizontal alignment will not be changed.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithButtonItemsHorizontalAlignment(HorizontalAlignment? alignment)
		{
			this.ButtonItemsHorizontalAlignment = alignment;
			return this;
		}

		/// <summary>
		/// Configures the theme applied to the buttons.
		/// </summary>
		/// <param name="buttonTheme">The button theme.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithButtonTheme(ControlTheme? buttonTheme)
		{
			this.ButtonTheme = buttonTheme;
			return this;
		}

		/// <summary>
		/// Gets a value indicating whether the window can be resized.
		/// </summary>
		/// <param name="canResize">The resize value. A <see langword="null"/> value indicates that the resize value should be determined by the caller.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithCanResize(bool? canResize)
		{
			this.CanResize = canResize;
			return this;
		}

		/// <summary>
		/// Configures check box content with a check option.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <param name="isChecked">Whether the option is checked by default.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		/// <remarks>
		/// This should not be combined with a call to <see cref="WithCheckBoxContent(object)"/> or <see cref="WithCheckBoxContentTemplate"/>.
		/// </remarks>
		public UserPromptBuilder WithCheckBox(object content, bool isChecked = false) => this.WithCheckBoxContent(content).WithIsChecked(isChecked);

		/// <summary>
		/// Configures check box content.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithCheckBoxContent(object? content)
		{
			// The value is captured now and returned by a factory during build. A null value
			// stores a factory that yields null.
			this.WithCheckBoxContent(_ => content);
			return this;
		}

		/// <summary>
		/// Configures check box content factory.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithCheckBoxContent(Func<object?> contentFactory)
		{
			// A null factory clears any check box content configured earlier.
			this.checkBoxContentFactory = contentFactory == null ? null : (_ => contentFactory());
			return this;
		}

		/// <summary>
		/// Configures check box content.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithCheckBoxContent(Func<UserPromptControl, object?>? contentFactory)
		{
			this.checkBoxContentFactory = contentFactory;
			return this;
		}

		/// <summary>
		/// Gets the clipboard text used when the check box content is copied.
		/// </summary>
		/// <param name="text">The <see langword="null"/> text value indicates that the clipboard text will not be changed.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithCheckBoxContentClipboardText(string? text)
		{
			this.CheckBoxContentClipboardText = text;
			return this;
		}

		/// <summary>
		/// Configures check box content template.
		/// </summary>
		/// <param name="contentTemplate">The content template.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithCheckBoxContentTemplate(IDataTemplate? contentTemplate)
		{
			this.CheckBoxContentTemplate = contentTemplate;
			return this;
		}

		/// <summary>
		/// Gets the result value to use when the prompt is closed via a close button.
		/// </summary>
		/// <param name="result">The close result. A <see langword="null"/> value indicates that the value should be determined by the caller.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithCloseResult(MessageBoxResult? result)
		{
			this.CloseResult = result;
			return this;
		}

		/// <summary>
		/// Configures content from the <paramref name="content"/> value.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithContent(object? content)
		{
			this.WithContent(_ => content);
			return this;
		}

		/// <summary>
		/// Configures content from the <paramref name="contentFactory"/> callback's result.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithContent(Func<object?> contentFactory)
		{
			// A null factory clears any content configured earlier, and build then throws for the
			// missing content.
			this.contentFactory = contentFactory == null ? null : (_ => contentFactory());
			return this;
		}

		/// <summary>
		/// Configures content from the <paramref name="contentFactory"/> callback's result.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithContent(Func<UserPromptControl, object?>? contentFactory)
		{
			this.contentFactory = contentFactory;
			return this;
		}

		/// <summary>
		/// Configures the clipboard text used when the content is copied.
		/// </summary>
		/// <param name="text">The <see langword="null"/> text value indicates that the clipboard text will not be changed.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithContentClipboardText(string? text)
		{
			this.ContentClipboardText = text;
			return this;
		}

		/// <summary>
		/// Configures the style classes applied to the default button.
		/// </summary>
		/// <param name="classes">The style classes.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithDefaultButtonClasses(string? classes)
		{
			this.DefaultButtonClasses = classes;
			return this;
		}

		/// <summary>
		/// Gets the default result value.
		/// </summary>
		/// <param name="result">The button result that should be default. A <see langword="null"/> value indicates that the value should be determined by the caller.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithDefaultResult(MessageBoxResult? result)
		{
			this.DefaultResult = result;
			return this;
		}

		/// <summary>
		/// Configures the chromed decorations used when the prompt is shown as a dialog.
		/// </summary>
		/// <param name="chromedDecorations">The chromed decorations. A <see langword="null"/> value indicates that the value should be determined by the caller.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithDialogChromedDecorations(ChromedDecorations? chromedDecorations)
		{
			this.DialogChromedDecorations = chromedDecorations;
			return this;
		}

		/// <summary>
		/// Configures the requested display mode.
		/// </summary>
		/// <param name="displayMode">The display mode. A <see langword="null"/> value indicates that the value should be determined by the caller.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithDisplayMode(UserPromptDisplayMode? displayMode)
		{
			this.RequestedDisplayMode = displayMode;
			return this;
		}

		/// <summary>
		/// Configures expanded information content.
		/// </summary>
		/// <param name="collapsedHeaderText">The header text for the collapsed content state.</param>
		/// <param name="expandedHeaderText">The header text for the expanded content state.</param>
		/// <param name="expandedContent">The expanded content.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformation(string collapsedHeaderText, string expandedHeaderText, object expandedContent) =>
			this.WithExpandedInformationHeaderText(collapsedHeaderText, expandedHeaderText)
				.WithExpandedInformationContent(expandedContent);

		/// <summary>
		/// Configures expanded content.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformationContent(object content)
		{
			// This always stores a factory, even when the content value is null.
			this.expandedInformationContentFactory = _ => content;
			return this;
		}

		/// <summary>
		/// Configures expanded content.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformationContent(Func<object?> contentFactory)
		{
			this.expandedInformationContentFactory = contentFactory == null ? null : (_ => contentFactory());
			return this;
		}

		/// <summary>
		/// Configures expanded content.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformationContent(Func<UserPromptControl, object?>? contentFactory)
		{
			this.expandedInformationContentFactory = contentFactory;
			return this;
		}

		/// <summary>
		/// Configures the clipboard text used when the expanded information content is copied.
		/// </summary>
		/// <param name="text">The <see langword="null"/> text value indicates that the clipboard text will not be changed.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformationContentClipboardText(string? text)
		{
			this.ExpandedInformationContentClipboardText = text;
			return this;
		}

		/// <summary>
		/// Configures expanded content template.
		/// </summary>
		/// <param name="contentTemplate">The content template.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformationContentTemplate(IDataTemplate? contentTemplate)
		{
			this.ExpandedInformationContentTemplate = contentTemplate;
			return this;
		}

		/// <summary>
		/// Configures the header text for all expanded information
		/// content states.
		/// </summary>
		/// <param name="headerText">The text value. <c>null</c> indicates that the default value will be used.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformationHeaderText(string? headerText)
		{
			// Both states get the same text. Null leaves both unset, so build does not touch the
			// control's own texts.
			this.ExpandedInformationCollapsedHeaderText = headerText;
			this.ExpandedInformationExpandedHeaderText = headerText;
			return this;
		}

		/// <summary>
		/// Configures the header text for expanded information content states.
		/// </summary>
		/// <param name="collapsedHeaderText">The header text for the collapsed content state.</param>
		/// <param name="expandedHeaderText">The header text for the expanded content state.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithExpandedInformationHeaderText(string? collapsedHeaderText, string? expandedHeaderText)
		{
			this.ExpandedInformationCollapsedHeaderText = collapsedHeaderText;
			this.ExpandedInformationExpandedHeaderText = expandedHeaderText;
			return this;
		}

		/// <summary>
		/// Gets a value indicating whether the check option is checked.
		/// </summary>
		/// <param name="isChecked">The use value. <see langword="null" /> value indicates that the check state should be determined by the caller.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithIsChecked(bool? isChecked)
		{
			this.IsChecked = isChecked;
			return this;
		}

		/// <summary>
		/// Configures a value of the check state that is stored and retrieved by the caller.
		/// </summary>
		/// <param name="getter">The check state getter.</param>
		/// <param name="setter">The check state setter.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithIsChecked(Func<bool> getter, Action<bool> setter)
		{
			if (getter == null)
				throw new ArgumentNullException(nameof(getter));
			if (setter == null)
				throw new ArgumentNullException(nameof(setter));

			// The getter runs right after the control is created and before build copies
			// IsChecked, so a value from WithIsChecked(bool?) overrides it. The setter runs only
			// after Show completes, so BuildWithoutShowing never writes the state back.
			return this
				.AfterInitialize(_ => this.Instance!.IsChecked = getter())
				.AfterShow((_, _) => setter(this.Instance!.IsChecked));
		}

		/// <summary>
		/// Gets a value indicating whether the information area is expanded.
		/// </summary>
		/// <param name="isExpanded">
		/// The expansion value.
		/// A <see langword="null"/> value indicates that the expansion state should be determined by the caller.
		/// </param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithIsExpanded(bool? isExpanded)
		{
			this.IsExpanded = isExpanded;
			return this;
		}

		/// <summary>
		/// Configures the clipboard text used when the footer content is copied.
		/// </summary>
		/// <param name="text">The <see langword="null"/> text value indicates that the clipboard text will not be changed.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithFooterClipboardText(string? text)
		{
			this.FooterClipboardText = text;
			return this;
		}

		/// <summary>
		/// Configures footer content from the <paramref name="content"/> value.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithFooterContent(object? content)
		{
			this.WithFooterContent(_ => content);
			return this;
		}

		/// <summary>
		/// Configures footer content from the <paramref name="contentFactory"/> callback's result.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithFooterContent(Func<object?> contentFactory)
		{
			this.footerContentFactory = contentFactory == null ? null : (_ => contentFactory());
			return this;
		}

		/// <summary>
		/// Configures footer content from the <paramref name="contentFactory"/> callback's result.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithFooterContent(Func<UserPromptControl, object?>? contentFactory)
		{
			this.footerContentFactory = contentFactory;
			return this;
		}

		/// <summary>
		/// Configures the footer icon.
		/// </summary>
		/// <param name="icon">The icon.</param>
		/// <param name="template">The template.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithFooterIcon(object? icon, IDataTemplate? template = null)
		{
			this.FooterIcon = icon;
			this.FooterIconTemplate = template;
			return this;
		}

		/// <summary>
		/// Configures the footer image.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("Use '" + nameof(WithFooterIcon) + "' instead.")]
		public UserPromptBuilder WithFooterImage(IImage? image)
		{
			this.FooterIcon = image;
			return this;
		}

		/// <summary>
		/// Configures footer content template.
		/// </summary>
		/// <param name="contentTemplate">The content template.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithFooterTemplate(IDataTemplate? contentTemplate)
		{
			this.FooterTemplate = contentTemplate;
			return this;
		}

		/// <summary>
		/// Configures the header background brush.
		/// </summary>
		/// <param name="brush">The brush. <c>null</c> indicates that the default value will be used.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderBackground(IBrush? brush)
		{
			this.HeaderBackground = brush;
			return this;
		}

		/// <summary>
		/// Configures the header background brush.
		/// </summary>
		/// <param name="color">The color. <c>null</c> indicates that the default value will be used.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderBackground(Color? color)
		{
			// An opacity of 1 leaves the color's own alpha as the only transparency.
			var brush = color == null ? null : new SolidColorBrush(color.Value, 1);
			return this.WithHeaderBackground(brush);
		}

		/// <summary>
		/// Configures the header border brush.
		/// </summary>
		/// <param name="brush">The brush.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderBorderBrush(IBrush? brush)
		{
			this.HeaderBorderBrush = brush;
			return this;
		}

		/// <summary>
		/// Configures the header border brush.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderBorderBrush(Color? color)
		{
			var brush = color == null ? null : new SolidColorBrush(color.Value, 1);
			return this.WithHeaderBorderBrush(brush);
		}

		/// <summary>
		/// Configures the header border thickness.
		/// </summary>
		/// <param name="thickness">The thickness.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderBorderThickness(Thickness? thickness)
		{
			this.HeaderBorderThickness = thickness;
			return this;
		}

		/// <summary>
		/// Configures the clipboard text used when the header content is copied.
		/// </summary>
		/// <param name="text">The <see langword="null"/>  value indicates that the clipboard text will not be changed.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderClipboardText(string? text)
		{
			this.HeaderClipboardText = text;
			return this;
		}

		/// <summary>
		/// Configures header content from the <paramref name="content" /> value.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithHeaderContent(object? content)
		{
			this.WithHeaderContent(_ => content);
			return this;
		}

		/// <summary>
		/// Configures header content from the <paramref name="contentFactory" /> callback's result.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithHeaderContent(Func<object?> contentFactory)
		{
			this.headerContentFactory = contentFactory == null ? null : (_ => contentFactory());
			return this;
		}

		/// <summary>
		/// Configures header content from the <paramref name="contentFactory"/> callback's result.
		/// </summary>
		/// <param name="contentFactory">The content factory.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithHeaderContent(Func<UserPromptControl, object?>? contentFactory)
		{
			this.headerContentFactory = contentFactory;
			return this;
		}

		/// <summary>
		/// Configures the header font size.
		/// </summary>
		/// <param name="fontSize">The font size.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithHeaderFontSize(double? fontSize)
		{
			this.HeaderFontSize = fontSize;
			return this;
		}

		/// <summary>
		/// Configures the header foreground brush.
		/// </summary>
		/// <param name="brush">The brush. <c>null</c> indicates that the default value will be used.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderForeground(IBrush? brush)
		{
			this.HeaderForeground = brush;
			return this;
		}

		/// <summary>
		/// Configures the header foreground brush.
		/// </summary>
		/// <param name="color">The color. <c>null</c> indicates that the default value will be used.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHeaderForeground(Color? color)
		{
			var brush = color == null ? null : new SolidColorBrush(color.Value, 1);
			return this.WithHeaderForeground(brush);
		}

		/// <summary>
		/// Configures header content template.
		/// </summary>
		/// <param name="contentTemplate">The content template.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithHeaderTemplate(IDataTemplate? contentTemplate)
		{
			this.HeaderTemplate = contentTemplate;
			return this;
		}

		/// <summary>
		/// Configures a help event to be called when a help button is clicked by the user.
		/// </summary>
		/// <param name="helpAction">The action. <c>null</c> indicates that no action will be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithHelpCommand(Action? helpAction)
		{
			// The parameter is cleared because the wrapped action ignores it.
			this.HelpCommand = helpAction == null ? null : new DelegateCommand<object?>(_ => helpAction());
			this.HelpCommandParameter = null;
			return this;
		}

		/// <summary>
		/// Configures a help event to be called when a help button is clicked by the user.
		/// </summary>
		/// <param name="helpCommand">The <see cref="ICommand"/> to use when the help button is clicked.</param>
		/// <param name="helpCommandParameter">The command parameter to pass to the <see cref="ICommand"/>.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithHelpCommand(ICommand? helpCommand, object? helpCommandParameter = null)
		{
			this.HelpCommand = helpCommand;
			this.HelpCommandParameter = helpCommandParameter;
			return this;
		}

		/// <summary>
		/// Configures the horizontal alignment of the content.
		/// </summary>
		/// <param name="alignment">The horizontal alignment. <c>null</c> indicates that the alignment will not be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithHorizontalContentAlignment(HorizontalAlignment? alignment)
		{
			this.HorizontalContentAlignment = alignment;
			return this;
		}

		/// <summary>
		/// Configures the title mode used when the prompt is shown as an overlay.
		/// </summary>
		/// <param name="overlayTitleMode">The overlay title mode. <c>null</c> indicates that the value will not be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithOverlayTitleMode(UserPromptOverlayTitleMode? overlayTitleMode)
		{
			this.OverlayTitleMode = overlayTitleMode;
			return this;
		}

		/// <summary>
		/// Configures the owner top-level.
		/// </summary>
		/// <param name="owner">The owner top-level. <c>null</c> indicates that no owner will be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithOwner(TopLevel? owner)
		{
			this.Owner = owner;
			return this;
		}

		/// <summary>
		/// Configures scroll bar visibility.
		/// </summary>
		/// <param name="visibility">The scroll bar visibility for both horizontal and vertical.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? visibility)
		{
			this.HorizontalScrollBarVisibility = visibility;
			this.VerticalScrollBarVisibility = visibility;
			return this;
		}

		/// <summary>
		/// Configures scroll bar visibility.
		/// </summary>
		/// <param name="horizontal">The horizontal scroll bar visibility.</param>
		/// <param name="vertical">The vertical scroll bar visibility.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? horizontal, ScrollBarVisibility? vertical)
		{
			this.HorizontalScrollBarVisibility = horizontal;
			this.VerticalScrollBarVisibility = vertical;
			return this;
		}

		/// <summary>
		/// Configures standard buttons.
		/// </summary>
		/// <param name="standardButtons">The standard buttons. <c>null</c> indicates that the value will not be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithStandardButtons(MessageBoxButtons? standardButtons)
		{
			this.StandardButtons = standardButtons;
			return this;
		}

		/// <summary>
		/// Configures a standard status icon.
		/// </summary>
		/// <param name="icon">The icon to use. <c>null</c> indicates that the value will not be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithStatusIcon(MessageBoxImage? icon)
		{
			this.StandardStatusIcon = icon;
			return this;
		}

		/// <summary>
		/// Configures a status icon.
		/// </summary>
		/// <param name="icon">The icon.</param>
		/// <param name="template">The template.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithStatusIcon(object? icon, IDataTemplate? template = null)
		{
			this.StatusIcon = icon;
			this.StatusIconTemplate = template;
			return this;
		}

		/// <summary>
		/// Configures a standard status icon.
		/// </summary>
		/// <param name="image">The image to use. A <see langword="null"/> value indicates that the value will not be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		[Obsolete("Use '" + nameof(WithStatusIcon) + "' instead.")]
		public UserPromptBuilder WithStatusImage(MessageBoxImage? image)
		{
			this.StandardStatusIcon = image;
			return this;
		}

		/// <summary>
		/// Configures status content from the <paramref name="image" /> value.
		/// </summary>
		/// <param name="image">The content.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		[Obsolete("Use '" + nameof(WithStatusIcon) + "' instead.")]
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public UserPromptBuilder WithStatusImage(IImage? image)
		{
			this.StatusIcon = image;
			return this;
		}

		/// <summary>
		/// Configures a tag value.
		/// </summary>
		/// <param name="tag">The tag.</param>
		/// <returns>The current <see cref="UserPromptBuilder" />.</returns>
		public UserPromptBuilder WithTag(object? tag)
		{
			this.Tag = tag;
			return this;
		}

		/// <summary>
		/// Configures the title.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithTitle(string? title)
		{
			this.Title = title;
			return this;
		}

		/// <summary>
		/// Configures the vertical alignment of the content.
		/// </summary>
		/// <param name="alignment">The vertical alignment. <c>null</c> indicates that the alignment will not be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithVerticalContentAlignment(VerticalAlignment? alignment)
		{
			this.VerticalContentAlignment = alignment;
			return this;
		}

		/// <summary>
		/// Configures the start-up location of the parent window.
		/// </summary>
		/// <param name="startupLocation">The result. <c>null</c> indicates that the value will not be configured.</param>
		/// <returns>The current <see cref="UserPromptBuilder"/>.</returns>
		public UserPromptBuilder WithWindowStartupLocation(WindowStartupLocation? startupLocation)
		{
			this.WindowStartupLocation = startupLocation;
			return this;
		}

		/// <summary>
		/// Resolves the title to display for a prompt.
		/// </summary>
		/// <param name="explicitTitle">The explicitly configured title.</param>
		/// <param name="standardImage">The standard status icon.</param>
		/// <returns>The resolved title.</returns>
		internal static string? ResolveTitle(string? explicitTitle, MessageBoxImage? standardImage)
		{
			// Each step treats an empty string like null. The chain is: the explicit title, then
			// the title for the standard status icon, then FallbackTitle, then the entry
			// assembly's title metadata. Returns null when all of these are missing.
			var title = explicitTitle;
			if (string.IsNullOrEmpty(title))
				title = getStandardStatusIconTitle(standardImage);
			if (string.IsNullOrEmpty(title))
				title = FallbackTitle;
			if (string.IsNullOrEmpty(title))
			{
				// Some hosts have no entry assembly, for example when the process was started from
				// unmanaged code.
				var entryAssembly = Assembly.GetEntryAssembly();
				title = entryAssembly == null ? null : AssemblyExtensions.GetTitleMetadata(entryAssembly);
			}
			return title;
		}

		private void build()
		{
			// A builder owns exactly one control. Building again would run every callback and
			// button factory a second time.
			if (this.Instance != null)
				throw new InvalidOperationException("The same builder cannot be used to create more than one instance, and an instance has already been built.");

			// Logger may be null; using accepts a null resource and then disposes nothing.
			using (Logger?.BeginScope())
			{
				this.Instance = new UserPromptControl();
				// Runs before any builder value is copied, so builder values override the same
				// properties set here. A callback that assigns Content causes the content factory
				// to be skipped.
				this.afterInitializeCallback(this);

				// Only configured values are copied; everything left null keeps the control's own
				// default.
				if (this.ButtonItemsClipboardText != null)
					this.Instance.ButtonItemsClipboardText = this.ButtonItemsClipboardText;
				if (this.ButtonItemsHorizontalAlignment.HasValue)
					this.Instance.ButtonItemsHorizontalAlignment = this.ButtonItemsHorizontalAlignment.Value;
				if (this.ContentClipboardText != null)
					this.Instance.ContentClipboardText = this.ContentClipboardText;
				if (this.HorizontalContentAlignment.HasValue)
					this.Instance.HorizontalContentAlignment = this.HorizontalContentAlignment.Value;
				if (this.HorizontalScrollBarVisibility.HasValue)
					this.Instance.HorizontalScrollBarVisibility = this.HorizontalScrollBarVisibility.Value;
				if (this.StandardButtons.HasValue)
					this.Instance.StandardButtons = this.StandardButtons.Value;
				if (this.VerticalContentAlignment.HasValue)
					this.Instance.VerticalContentAlignment = this.VerticalContentAlignment.Value;
				if (this.VerticalScrollBarVisibility.HasValue)
					this.Instance.VerticalScrollBarVisibility = this.VerticalScrollBarVisibility.Value;
				if (this.ButtonTheme != null)
					this.Instance.ButtonTheme = this.ButtonTheme;
				if (this.DefaultButtonClasses != null)
					this.Instance.DefaultButtonClasses = this.DefaultButtonClasses;
				if (this.StandardStatusIcon.HasValue)
					this.Instance.StandardStatusIcon = this.StandardStatusIcon.Value;
				if (this.StatusIcon != null)
					this.Instance.StatusIcon = this.StatusIcon;
				if (this.StatusIconTemplate != null)
					this.Instance.StatusIconTemplate = this.StatusIconTemplate;
				if (this.HelpCommand != null)
				{
					this.Instance.HelpCommand = this.HelpCommand;
					// The parameter is copied only together with a command.
					if (this.HelpCommandParameter != null)
						this.Instance.HelpCommandParameter = this.HelpCommandParameter;
				}

				// Content
				var autoSize = this.AutoSize;
				// Content set by an AfterInitialize callback wins. In that case the plain-text
				// rule below never forces auto-size.
				if (this.Instance.Content == null)
				{
					// Content is required: a missing factory, or one that returns null, throws.
					var content = this.contentFactory?.Invoke(this.Instance)
						?? throw new InvalidOperationException("No content configured.");

					// Plain text content sizes to its content unless configured otherwise
					if (content is string && autoSize == null)
						autoSize = true;

					this.Instance.Content = content;
				}

				// Auto-size computes the width and startup location once the control is attached.
				// Without it, a requested startup location goes to the dialog window through the
				// window callback chain. That chain is what showInternalAsync passes on as
				// InitializeAction.
				if (autoSize == true)
					this.Instance.AttachedToVisualTree += this.onVisualAttachedToVisualTree;
				else if (this.WindowStartupLocation.HasValue)
					this.AfterInitializeWindow(this.onWindowAfterInitialize);

				// Header
				var header = createContent(this.headerContentFactory?.Invoke(this.Instance));
				// Strings stay plain text here; only check box content is turned into AccessText.
				if (header != null)
					this.Instance.Header = header;
				if (this.HeaderClipboardText != null)
					this.Instance.HeaderClipboardText = this.HeaderClipboardText;
				if (this.HeaderBackground != null)
					this.Instance.HeaderBackground = this.HeaderBackground;
				if (this.HeaderBorderBrush != null)
					this.Instance.HeaderBorderBrush = this.HeaderBorderBrush;
				if (this.HeaderBorderThickness.HasValue)
					this.Instance.HeaderBorderThickness = this.HeaderBorderThickness.Value;
				if (this.HeaderFontSize.HasValue)
					this.Instance.HeaderFontSize = this.HeaderFontSize.Value;
				if (this.HeaderForeground != null)
					this.Instance.HeaderForeground = this.HeaderForeground;
				if (this.HeaderTemplate != null)
					this.Instance.HeaderTemplate = this.HeaderTemplate;

				// Buttons
				var buttons = this.buttonFactories
					.Select(factory => factory?.Invoke())
					.OfType<Button>()
					.ToList();

				// The factories have run just above, and any that returned null are dropped. With
				// CloseResult set, every button whose result matches becomes a cancel button, and
				// every other button loses IsCancel. Otherwise the first button already marked
				// IsCancel supplies the close result.
				if (this.CloseResult.HasValue)
				{
					foreach (var button in buttons)
						button.IsCancel = (UserPromptControl.GetButtonResult(button) == this.CloseResult.Value);
					// CloseResult is stored on the control even when no button matches it.
					this.Instance.CloseResult = this.CloseResult.Value;
				}
				else
				{
					var cancelButton = buttons.FirstOrDefault(button => button.IsCancel);
					if (cancelButton != null)
						this.Instance.CloseResult = UserPromptControl.GetButtonResult(cancelButton);
				}

				// A button already marked as default takes precedence over DefaultResult.
				// DefaultResult is applied to the buttons only when none of them is default.
				var defaultButton = buttons.FirstOrDefault(button => button.IsDefault);
				if (defaultButton != null)
					this.Instance.DefaultResult = UserPromptControl.GetButtonResult(defaultButton);
				else if (this.DefaultResult.HasValue)
				{
					foreach (var button in buttons)
						button.IsDefault = (UserPromptControl.GetButtonResult(button) == this.DefaultResult.Value);
					this.Instance.DefaultResult = this.DefaultResult.Value;
				}

				// A help command always adds the Help flag. Custom buttons without a Help result
				// get a help button appended at the end. With no custom buttons, only the flag is
				// added.
				if (this.HelpCommand != null)
				{
					this.Instance.StandardButtons |= MessageBoxButtons.Help;

					var helpButton = buttons.FirstOrDefault(button => UserPromptControl.GetButtonResult(button) == MessageBoxResult.Help);
					if (helpButton == null && buttons.Any())
					{
						helpButton = UserPromptButtonBuilder.Configure()
							.WithResult(MessageBoxResult.Help)
							.WithCommand(this.HelpCommand, this.HelpCommandParameter)
							.Build(this);
						// The appended button uses the same command and parameter as HelpCommand.
						buttons.Add(helpButton);
					}
				}

				// Assigned only when the list is non-empty, so a prompt without custom buttons
				// leaves ButtonItems untouched.
				if (buttons.Any())
					this.Instance.ButtonItems = buttons;

				// Check box
				var checkBoxContent = createContent(this.checkBoxContentFactory?.Invoke(this.Instance), useAccessText: true);
				// String content becomes AccessText, so an underscore in it marks the access key.
				if (checkBoxContent != null)
					this.Instance.CheckBoxContent = checkBoxContent;
				if (this.CheckBoxContentClipboardText != null)
					this.Instance.CheckBoxContentClipboardText = this.CheckBoxContentClipboardText;
				if (this.CheckBoxContentTemplate != null)
					this.Instance.CheckBoxContentTemplate = this.CheckBoxContentTemplate;
				if (this.IsChecked.HasValue)
					this.Instance.IsChecked = this.IsChecked.Value;

				// Expanded information
				var expandedInformationContent = createContent(this.expandedInformationContentFactory?.Invoke(this.Instance));
				if (expandedInformationContent != null)
					this.Instance.ExpandedInformationContent = expandedInformationContent;
				if (this.ExpandedInformationCollapsedHeaderText != null)
					this.Instance.ExpandedInformationCollapsedHeaderText = this.ExpandedInformationCollapsedHeaderText;
				if (this.ExpandedInformationExpandedHeaderText != null)
					this.Instance.ExpandedInformationExpandedHeaderText = this.ExpandedInformationExpandedHeaderText;
				if (this.ExpandedInformationContentClipboardText != null)
					this.Instance.ExpandedInformationContentClipboardText = this.ExpandedInformationContentClipboardText;
				if (this.ExpandedInformationContentTemplate != null)
					this.Instance.ExpandedInformationContentTemplate = this.ExpandedInformationContentTemplate;
				if (this.IsExpanded.HasValue)
					this.Instance.IsExpanded = this.IsExpanded.Value;

				// Footer
				var footer = createContent(this.footerContentFactory?.Invoke(this.Instance));
				if (footer != null)
					this.Instance.Footer = footer;
				if (this.FooterClipboardText != null)
					this.Instance.FooterClipboardText = this.FooterClipboardText;
				if (this.FooterTemplate != null)
					this.Instance.FooterTemplate = this.FooterTemplate;
				if (this.FooterIcon != null)
					this.Instance.FooterIcon = this.FooterIcon;
				if (this.FooterIconTemplate != null)
					this.Instance.FooterIconTemplate = this.FooterIconTemplate;

				// Hooked only when a responding callback exists, so prompts without one carry no
				// handler.
				if (this.hasResponseCallback)
					this.Instance.Responding += this.onResponding;

				// Runs last, after every configured value has been applied.
				this.afterBuildCallback(this);
			}
		}

		/// <summary>
		/// Picks a prompt width by measuring the control at candidate widths, first against the
		/// owner's client area and then against the screen's working area. Returns the width along
		/// with the matching startup location, or null when neither pass applies.
		/// </summary>
		private double? calculateAutoWidth(UserPromptControl? control, WindowStartupLocation? startupLocation, out WindowStartupLocation? calculatedStartupLocation)
		{
			calculatedStartupLocation = null;

			// A null startup location allows both passes. CenterOwner allows only the owner pass,
			// and any other value allows only the screen pass.
			var canCenterOwner = (startupLocation == null || startupLocation.Value == global::Avalonia.Controls.WindowStartupLocation.CenterOwner);
			var canCenterScreen = (startupLocation == null || startupLocation.Value != global::Avalonia.Controls.WindowStartupLocation.CenterOwner);
			if (control != null && (canCenterOwner || canCenterScreen))
			{
				var ownerTopLevel = this.getOwnerTopLevel();
				var window = ownerTopLevel as Window;
				// Falls back to the window hosting the control when the owner is not a loaded
				// Window.
				if (window == null || !window.IsLoaded)
					window = control.FindAncestorOfType<Window>();

				// The working area is in pixels, and dividing by the scaling gives layout units.
				// For example, 2560 x 1440 at scaling 2 becomes 1280 x 720.
				if (tryGetScreenInfo(window, out var screenSize, out var scaling))
					screenSize = new Size(screenSize.Width / scaling.X, screenSize.Height / scaling.Y);
				else
				{
					// Without screen information only the owner pass can run. If there is no owner
					// either, the method returns null.
					canCenterScreen = false;
					canCenterOwner = true;
				}

				// The first pass measures against the owner, the second against the screen
				for (var pass = 0; pass <= 1; pass++)
				{
					if (pass == 0 && (ownerTopLevel == null || !canCenterOwner))
						continue;
					if (pass == 1 && !canCenterScreen)
						continue;

					var availableSize = (pass == 0 ? ownerTopLevel!.ClientSize : screenSize);
					// Capped by the available width. An owner 400 wide with the default minimum of
					// 500 gives 400, and then no other candidate qualifies.
					var minimumWidth = Math.Min(this.AutoSizeMinimumWidth, availableSize.Width);
					// Content taller than 70% of the available height counts as too tall.
					var maximumHeight = availableSize.Height * 0.7;

					// The candidates are the minimum, then 50, 62.5, 75 and 87.5% of the available
					// width, wherever these lie above the minimum and below the full width. For
					// 1600 x 900 with a minimum of 500, they are 500, 800, 1000, 1200 and 1400,
					// with a height limit of 630.
					var candidateWidths = new List<double>(5) { minimumWidth };
					foreach (var factor in new[] { 0.5, 0.625, 0.75, 0.875 })
					{
						var candidateWidth = availableSize.Width * factor;
						if (candidateWidth > minimumWidth && candidateWidth < availableSize.Width)
							candidateWidths.Add(candidateWidth);
					}

					var width = minimumWidth;
					// The narrowest width whose measured height fits wins. If none fits, the
					// widest candidate is kept. An infinite desired height stops the search at
					// once.
					foreach (var candidateWidth in candidateWidths)
					{
						width = candidateWidth;
						control.Measure(new Size(candidateWidth, double.PositiveInfinity));
						if (double.IsPositiveInfinity(control.DesiredSize.Height))
							break;
						if (control.DesiredSize.Height <= maximumHeight)
							break;
					}

					// The owner pass is kept only when the measured size fits inside the owner.
					// Otherwise the screen pass is used if it is allowed, and that pass always
					// returns.
					if (pass == 0
						&& control.DesiredSize.Width <= availableSize.Width
						&& control.DesiredSize.Height <= availableSize.Height)
					{
						calculatedStartupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
						return width;
					}

					if (pass == 1)
					{
						calculatedStartupLocation = global::Avalonia.Controls.WindowStartupLocation.CenterScreen;
						return width;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Wraps strings in AccessText when asked to; other values, including null, pass through
		/// unchanged.
		/// </summary>
		private static object? createContent(object? content, bool useAccessText = false)
		{
			if (content is string text)
				return useAccessText ? new AccessText() { Text = text } : text;
			return content;
		}

		/// <summary>
		/// Resolution order: the explicit Owner, then the desktop default owner, then the top level
		/// of the single-view main view. Otherwise it returns null, which makes showing an overlay
		/// throw.
		/// </summary>
		private TopLevel? getOwnerTopLevel()
		{
			if (this.Owner != null)
				return this.Owner;

			var lifetime = Application.Current?.ApplicationLifetime;
			if (lifetime is IClassicDesktopStyleApplicationLifetime)
				return UserPromptWindow.GetDefaultOwner(null);
			else if (lifetime is ISingleViewApplicationLifetime singleViewLifetime)
				return TopLevel.GetTopLevel(singleViewLifetime.MainView);
			else
				return null;
		}

		/// <summary>
		/// Looks up the localized title for the status icon, with unknown values using the general
		/// title. An empty lookup result becomes null, so ResolveTitle moves on to the next step.
		/// </summary>
		private static string? getStandardStatusIconTitle(MessageBoxImage? statusIcon)
		{
			if (statusIcon == null)
				return null;

			var title = statusIcon.Value switch
			{
				MessageBoxImage.Error => SR.GetString(SRName.UIMessageBoxTitleError),
				MessageBoxImage.Information => SR.GetString(SRName.UIMessageBoxTitleInformation),
				MessageBoxImage.None => SR.GetString(SRName.UIMessageBoxTitleGeneral),
				MessageBoxImage.Question => SR.GetString(SRName.UIMessageBoxTitleQuestion),
				MessageBoxImage.Warning => SR.GetString(SRName.UIMessageBoxTitleWarning),
				_ => SR.GetString(SRName.UIMessageBoxTitleGeneral),
			};

			return string.IsNullOrEmpty(title) ? null : title;
		}

		/// <summary>
		/// Applies the auto-size result. This runs again every time the control is attached to the
		/// visual tree.
		/// </summary>
		private void onVisualAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
		{
			var instance = this.Instance!;

			// Overlays always center on the owner, so only the owner pass applies to them.
			var actualWindowStartupLocation = this.ActualDisplayMode == UserPromptDisplayMode.Overlay
				? global::Avalonia.Controls.WindowStartupLocation.CenterOwner
				: this.WindowStartupLocation;
			var calculatedWidth = this.calculateAutoWidth(
				instance,
				actualWindowStartupLocation,
				out var calculatedWindowStartupLocation);
			// The requested location stands when no pass produced one.
			var calculatedWindowStartupLocationEffective = calculatedWindowStartupLocation ?? actualWindowStartupLocation;

			UserPromptWindow? userPromptWindow = null;
			if (calculatedWidth != null || calculatedWindowStartupLocationEffective != null)
			{
				// Only a dialog's window is a UserPromptWindow. Inside an overlay this is null,
				// and the startup location is not applied.
				userPromptWindow = TopLevel.GetTopLevel(instance) as UserPromptWindow;
				if (calculatedWindowStartupLocationEffective != null && userPromptWindow != null)
					userPromptWindow.WindowStartupLocation = calculatedWindowStartupLocationEffective.Value;
			}
			if (calculatedWidth != null)
			{
				// A resizable dialog gets the width set on its window. The change is posted, so it
				// runs after the current attach pass.
				if (userPromptWindow?.CanResize == true)
				{
					// Set width on window
					if (userPromptWindow != null)
						// A window that sizes its width to the content ignores Width
						Dispatcher.UIThread.Post(() => { userPromptWindow.SizeToContent = SizeToContent.Height; userPromptWindow.Width = calculatedWidth!.Value; });
				}
				else
				{
					// Inside an overlay, a resizable WindowControl takes the width; otherwise the
					// control itself is sized.
					var windowControl = instance.FindAncestorOfType<WindowControl>();
					if (windowControl?.CanResize == true)
					{
						// Set width on WindowControl
						windowControl.Width = calculatedWidth.Value;
					}
					else
					{
						// Set width on UserPromptControl
						instance.Width = calculatedWidth.Value;
					}
				}
			}
		}

		/// <summary>
		/// Registered only when WindowStartupLocation has a value, so the ! holds.
		/// </summary>
		private void onWindowAfterInitialize(UserPromptWindow window) => window.WindowStartupLocation = this.WindowStartupLocation!.Value;

		private async Task<MessageBoxResult> showInternalAsync()
		{
			if (this.Instance == null)
				throw new InvalidOperationException();

			// An Owner that is not a Window leaves the dialog without an owner. InitializeAction
			// carries every AfterInitializeWindow callback, including the startup-location
			// callback added in build.
			var windowOptions = new UserPromptWindowOptions()
			{
				Title = this.Title,
				Owner = this.Owner as Window,
				InitializeAction = this.afterInitializeWindowCallback,
				CanResize = this.CanResize,
				ChromedDecorations = this.DialogChromedDecorations,
			};

			var result = await UserPromptWindow.ShowDialog(this.Instance, windowOptions);

			return result;
		}

		private void onResponding(object? sender, UserPromptResponseEventArgs e)
		{
			this.respondingCallback(this, e);
		}

		private async Task<MessageBoxResult> showInternalAsOverlayAsync()
		{
			var instance = this.Instance ?? throw new InvalidOperationException();
			// An overlay needs a top level to attach to; without one this throws.
			var ownerTopLevel = this.getOwnerTopLevel()
				?? throw new InvalidOperationException("Overlay cannot be shown when TopLevel cannot be resolved.");

			string? title;
			// AlwaysShow falls back to a single space when no title resolves, so a title is still
			// passed. ShowWhenNoHeader drops the title when the control has a header.
			switch (this.OverlayTitleMode ?? DefaultOverlayTitleMode)
			{
				case UserPromptOverlayTitleMode.AlwaysHide:
					title = null;
					break;
				case UserPromptOverlayTitleMode.AlwaysShow:
					title = ResolveTitle(this.Title, instance.StandardStatusIcon) ?? " ";
					break;
				case UserPromptOverlayTitleMode.ShowWhenNoHeader:
					title = instance.HasHeader ? null : ResolveTitle(this.Title, instance.StandardStatusIcon);
					break;
				default:
					title = null;
					break;
			}

			var overlayHost = new UserPromptOverlayHost(instance, title);

			// WindowControlInternal may not exist until the host's template is applied. In that
			// case the setting is retried on TemplateApplied.
			bool tryApplyCanResize()
			{
				var windowControl = overlayHost.WindowControlInternal;
				if (windowControl == null)
					return false;
				windowControl.CanResize = this.CanResize!.Value;
				return true;
			}

			if (this.CanResize.HasValue && !tryApplyCanResize())
				overlayHost.TemplateApplied += (s, e) => tryApplyCanResize();

			MessageBoxResult? result = null;
			// A cancelled response keeps the overlay open. Otherwise the response text is parsed
			// as a MessageBoxResult name or number, and anything else gives None. The overlay is
			// then hidden and the wait below ends.
			instance.Responding += (s, e) =>
			{
				if (e.Cancel)
					return;
				result = Enum.TryParse<MessageBoxResult>(e.Response?.ToString(), out var response) ? response : MessageBoxResult.None;
				WindowOverlayManager.Hide(ownerTopLevel, overlayHost);
			};

			// Shown only after the Responding handler is hooked.
			WindowOverlayManager.Show(ownerTopLevel, overlayHost);

			// Polls every 250 ms for the result set by the Responding handler, so the method can
			// return up to 250 ms after the response.
			await Task.Run(async () =>
			{
				do
				{
					await Task.Delay(250);
				}
				while (!result.HasValue);
			});

			return result ?? MessageBoxResult.None;
		}

		/// <summary>
		/// Gets the working area size in pixels and the scaling of the window's screen. A null
		/// window, a missing screen or a disposed window gives false, with scaling 1 and a zero
		/// size.
		/// </summary>
		private static bool tryGetScreenInfo(Window? window, out Size workingAreaSize, out Point scaling)
		{
			try
			{
				var screen = window?.Screens.ScreenFromWindow(window);
				if (screen != null)
				{
					var screenScaling = screen.Scaling;
					scaling = new Point(screenScaling, screenScaling);
					workingAreaSize = new Size(screen.WorkingArea.Width, screen.WorkingArea.Height);
					return true;
				}
			}
			catch (ObjectDisposedException)
			{
			}

			scaling = new Point(1, 1);
			workingAreaSize = default;
			return false;
		}
	}
}
