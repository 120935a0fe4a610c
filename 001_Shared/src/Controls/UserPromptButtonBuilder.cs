namespace QuaneniaSoftware.UI.Avalonia.Controls;

using System;
using System.Windows.Input;

using QuaneniaSoftware.Logging;

using global::Avalonia.Controls;
using global::Avalonia.Styling;

/// <summary>
/// Defines the <see cref="UserPromptButtonBuilder" /> class.
/// </summary>
/// <remarks>
/// <para>
/// This class cannot be inherited.
/// </para>
/// </remarks>
public sealed class UserPromptButtonBuilder {

	/// <summary>
	/// Defines a <see cref="Logger"/> instance for this class.
	/// </summary>
	private static readonly Logger? _logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptButtonBuilder>();
	
	private string? _classes;
	private ICommand? _command;
	private object? _commandParameter;
	private string? _contentClipboardText;
	private bool? _isCancel;
	private bool? _isDefault;
	private global::Avalonia.Controls.Button? _instance;
	/// <summary>
	/// Remains the enum's default value unless WithResult is called.
	/// </summary>
	private MessageBoxResult _result;
	private ControlTheme? _theme;

	/// <summary>
	/// Callback action executed at the end of <see cref="Build"/>.
	/// </summary>
	private Action<UserPromptButtonBuilder> _afterBuildAction = _ => { };

	/// <summary>
	/// Callback action executed in <see cref="Build"/> right after the button is created.
	/// </summary>
	private Action<UserPromptButtonBuilder> _afterInitializeAction = _ => { };

	/// <summary>
	/// Defines the <see cref="_buttonFactory"/> field.
	/// </summary>
	private Func<global::Avalonia.Controls.Button> _buttonFactory;

	/// <summary>
	/// Defines the <see cref="_contentFactory"/> field.
	/// </summary>
	private Func<global::Avalonia.Controls.Button, object>? _contentFactory;

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptButtonBuilder"/> class.
	/// </summary>
	private UserPromptButtonBuilder() {
	}

	/// <summary>
	/// Configures a default <see cref="UserPromptButtonBuilder" /> instance.
	/// </summary>
	/// <returns>
	/// A default <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public static UserPromptButtonBuilder Configure() {
		// Uses the plain Avalonia Button, created with its parameterless constructor.
		return Configure<global::Avalonia.Controls.Button>();
	}

	/// <summary>
	/// Configures a <see cref="UserPromptButtonBuilder" /> instance with the specified button type.
	/// </summary>
	/// <typeparam name="TButton">
	/// The type of button to configure.
	/// </typeparam>
	/// <returns>
	/// A <see cref="UserPromptButtonBuilder" /> instance with the specified button type.
	/// </returns>
	public static UserPromptButtonBuilder Configure<TButton>()
		where TButton : global::Avalonia.Controls.Button, new() {
		return new UserPromptButtonBuilder() {
			_buttonFactory = () => new TButton()
		};
	}

	/// <summary>
	/// Configures a <see cref="UserPromptButtonBuilder" /> instance with the specified button factory.
	/// </summary>
	/// <typeparam name="TButton">
	/// The type of button to configure.
	/// </typeparam>
	/// <returns>
	/// A <see cref="UserPromptButtonBuilder" /> instance with the specified button factory.
	/// </returns>
	public static UserPromptButtonBuilder Configure<TButton>(Func<TButton> buttonFactory)
		where TButton : global::Avalonia.Controls.Button {
		// The factory is checked here, so Build can call it without a null test.
		return new UserPromptButtonBuilder() { _buttonFactory = buttonFactory ?? throw new ArgumentNullException(nameof(buttonFactory)) };
	}

	/// <summary>
	/// Defines a callback action executed at the end of <see cref="Build"/>.
	/// </summary>
	private Action<UserPromptButtonBuilder> _buildActions {
		get => _afterBuildAction;
		set => _afterBuildAction = value;
	}

	/// <summary>
	/// Defines a callback action executed in <see cref="Build"/> right after the button is created.
	/// </summary>
	private Action<UserPromptButtonBuilder> _initializeActions {
		get => _afterInitializeAction;
		set => _afterInitializeAction = value;
	}

	/// <summary>
	/// Gets or sets the content factory for the button.
	/// </summary>
	private Func<global::Avalonia.Controls.Button, object>? _createContent {
		get => _contentFactory;
		set => _contentFactory = value;
	}

	/// <summary>
	/// Add a callback to be executed at the end of <see cref="Build"/>.
	/// </summary>
	/// <param name="callback">
	/// The callback to execute after the button is built.
	/// </param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder AfterBuild(Action<UserPromptButtonBuilder> callback) {
		// Delegate combination appends the callback, so callbacks run in registration order, and a
		// null callback leaves the chain unchanged.
		_buildActions += callback;

		return this;
	}

	/// <summary>
	/// Add a callback to be executed in <see cref="Build"/> right after the button is created.
	/// </summary>
	/// <param name="callback">
	/// The callback to execute after the button is created.
	/// </param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder AfterInitialize(Action<UserPromptButtonBuilder> callback) {
		// Same combination rule as AfterBuild: registration order, and null is ignored.
		_initializeActions += callback;

		return this;
	}

	/// <summary>
	/// Builds the button.
	/// </summary>
	/// <param name="parent">
	/// The parent <see cref="UserPromptBuilder"/> this button builder is associated with.
	/// </param>
	/// <returns>
	/// The built button.
	/// </returns>
	public global::Avalonia.Controls.Button Build(UserPromptBuilder? parent) {
		// The scope covers the whole build, including both callback chains.
		using var loggerScope = _logger?.BeginScope();

		if (parent is null) {
			throw new ArgumentNullException(nameof(parent));
		}

		// The factory is called on every Build, so each call yields a new button and replaces
		// Instance.
		Instance = _buttonFactory();

		// Call after-initialize event
		_initializeActions(this);

		// Create the content
		object? content = _createContent?.Invoke(Instance);
		var clipboardText = ContentClipboardText;
		var useStylePriority = false;
		var isClipboardTextGenerated = false;
		// Default text is generated only when no content factory produced anything and neither the
		// button type nor an after-initialize callback set Content. This check must stay after
		// those callbacks have run.
		if ((content is null) && (Instance.Content is null)) {
			useStylePriority = true;
			content = Result.ToUIButtonText();
		}

		// Plain strings are wrapped in AccessText so an underscore marks the access key instead of
		// showing literally.
		if (content is string contentValue) {
			content = new global::Avalonia.Controls.Primitives.AccessText() { Text = contentValue };

			if (clipboardText is null) {
				isClipboardTextGenerated = true;
				// Double underscores mark a literal underscore and a single underscore marks the
				// access key, so the escaped pairs are parked first, the marker underscores
				// dropped, then the pairs restored as one underscore. "_Save__As" becomes
				// "Save_As".
				clipboardText = contentValue.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_");
			}
		}

		// Assign the content
		if (content is not null) {
			// Generated default content is set at style priority. A local value or a later direct
			// assignment therefore replaces it, while explicitly supplied content is set as a
			// local value.
			if (useStylePriority)
				SetValue(ContentControl.ContentProperty, content);
			else
				Instance.Content = content;
		}

		// Add clipboard text if defined
		if (clipboardText is not null) {
			// Clipboard text derived from generated text follows the same rule as the content:
			// style priority when generated, local value when set via WithContentClipboardText.
			if (isClipboardTextGenerated)
				SetValue(UserPromptControl.ButtonClipboardTextProperty, clipboardText);
			else
				UserPromptControl.SetButtonClipboardText(Instance, clipboardText);
		}

		// Assign IsCancel/IsDefault
		if (IsCancel.HasValue) Instance.IsCancel = IsCancel.Value;
		// A null value leaves the button's own IsCancel or IsDefault setting untouched.
		if (IsDefault.HasValue) Instance.IsDefault = IsDefault.Value;

		// Assign the command if configured
		if (Command is not null) {
			Instance.Command = Command;

			// Add the command parameter if configured
			if (CommandParameter is not null) Instance.CommandParameter = CommandParameter;
		}

		// Add built-in class triggers
		Instance.Classes.Add("buttonresult-" + Result.ToString().ToLowerInvariant());

		// Assign classes
		if (string.IsNullOrWhiteSpace(Classes) is false) {
			// Splits on single spaces only and drops empty entries, so "a  b" adds "a" and "b".
			// Tabs or other whitespace are not separators.
			Instance.Classes.AddRange(Classes!.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}

		// Assign theme
		if (Theme is not null) {
			Instance.Theme = Theme;
		}

		// Assign the unique result enum
		UserPromptControl.SetButtonResult(Instance, Result);

		// Call after-build event
		_afterBuildAction(this);

		return Instance;
	}

	/// <summary>
	/// Gets the classes to add to the button.
	/// </summary>
	public string? Classes {
		get => _classes;
		private set => _classes = value;
	}

	/// <summary>
	/// Gets the command to invoke when the button is clicked.
	/// </summary>
	public ICommand? Command {
		get => _command;
		private set => _command = value;
	}

	/// <summary>
	/// Gets the command parameter for <see cref="Command"/>.
	/// </summary>
	public object? CommandParameter {
		get => _commandParameter;
		private set => _commandParameter = value;
	}

	/// <summary>
	/// Gets the clipboard text to use if the button has been activated and the user copies to the clipboard.
	/// </summary>
	public string? ContentClipboardText {
		get => _contentClipboardText;
		private set => _contentClipboardText = value;
	}

	/// <summary>
	/// Gets whether the button should be hooked up as the Cancel button.
	/// </summary>
	public bool? IsCancel {
		get => _isCancel;
		private set => _isCancel = value;
	}

	/// <summary>
	/// Gets whether the button should be hooked up as the Default button.
	/// </summary>
	public bool? IsDefault {
		get => _isDefault;
		private set => _isDefault = value;
	}

	/// <summary>
	/// Gets the button instance after the <see cref="Build" /> method has been called.
	/// </summary>
	public global::Avalonia.Controls.Button? Instance {
		get => _instance;
		private set => _instance = value;
	}

	/// <summary>
	/// Gets the button result.
	/// </summary>
	public MessageBoxResult Result {
		get => _result;
		private set => _result = value;
	}

	/// <summary>
	/// Gets the theme to assign to the button.
	/// </summary>
	public ControlTheme? Theme {
		get => _theme;
		private set => _theme = value;
	}

	/// <summary>
	/// Marks this button as the close result with <see cref="Button.IsCancel"/> so that it handles Esc key events.
	/// </summary>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder UseAsCloseResult() {
		IsCancel = true;

		return this;
	}

	/// <summary>
	/// Marks the button with <see cref="Button.IsDefault"/> so that it handles Enter key events.
	/// </summary>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder UseAsDefaultResult() {
		IsDefault = true;

		return this;
	}

	/// <summary>
	/// Specifies classes to add to the button.
	/// </summary>
	/// <param name="classes">
	/// The classes to add to the button.
	/// </param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithClasses(string? classes) {
		// Replaces earlier classes rather than appending to them; null or whitespace adds no extra
		// classes.
		Classes = classes;

		return this;
	}

	/// <summary>
	/// Specifies a command that can be invoked when the button is clicked.
	/// </summary>
	/// <param name="command">
	/// An <see cref="ICommand" /> that can be invoked when the button is clicked.
	/// </param>
	/// <param name="commandParameter">
	/// The parameter to pass to the <see cref="ICommand" />.
	/// </param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithCommand(ICommand command, object? commandParameter = null) {
		// Replaces any earlier command and parameter; the parameter resets to null when omitted.
		Command = command;
		CommandParameter = commandParameter;

		return this;
	}

	/// <summary>
	/// Specifies the content for the button.
	/// </summary>
	/// <param name="content">The content to specify for the button.</param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithContent(object? content) {
		// The same content object is returned on every Build, so each built button receives that
		// one instance. Null clears any earlier content factory.
		_contentFactory = content is null ? null : _ => content;
		return this;
	}

	/// <summary>
	/// Specifies a factory to create the content for the button.
	/// </summary>
	/// <param name="contentFactory">The factory to create the content for the button.</param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithContent(Func<object> contentFactory) {
		// The button argument is ignored; the factory runs once per Build.
		_contentFactory = contentFactory is null ? null : _ => contentFactory();
		return this;
	}

	/// <summary>
	/// Specifies a factory to create the content for the button.
	/// </summary>
	/// <param name="contentFactory">The factory to create the content for the button.</param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithContent(Func<global::Avalonia.Controls.Button, object>? contentFactory) {
		// Null clears the factory, letting Build fall back to existing content or the generated
		// result text.
		_contentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Specifies the clipboard text to use if the button has been activated and the user copies to the clipboard.
	/// </summary>
	/// <param name="text">
	/// The clipboard text to use if the button has been activated and the user copies to the clipboard.
	/// </param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithContentClipboardText(string text) {
		ContentClipboardText = text;

		return this;
	}

	/// <summary>
	/// Specifies the button result.
	/// </summary>
	/// <param name="result">
	/// The button result from the <see cref="MessageBoxResult" /> enum.
	/// </param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithResult(MessageBoxResult result) {
		Result = result;

		return this;
	}

	/// <summary>
	/// Specifies the theme to assign to the button.
	/// </summary>
	/// <param name="theme">
	/// The theme to assign to the button.
	/// </param>
	/// <returns>
	/// This <see cref="UserPromptButtonBuilder" /> instance.
	/// </returns>
	public UserPromptButtonBuilder WithTheme(ControlTheme? theme) {
		Theme = theme;

		return this;
	}

	// Internal used property assignment
	private void SetValue(global::Avalonia.AvaloniaProperty property, object? value) => Instance!.SetValue(property, value, global::Avalonia.Data.BindingPriority.Style);
}
