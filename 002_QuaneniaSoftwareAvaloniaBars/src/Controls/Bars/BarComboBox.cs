using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Metadata;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a combobox control.
/// </summary>
[PseudoClasses(":editable")]
[TemplatePart("PART_TextBox", typeof(EmbeddedTextBox))]
[TemplatePart("PART_DropDownButton", typeof(BarComboBoxDropDownButton))]
public class BarComboBox : BarMenuGalleryHostBase, ISupportsStarSizing, IVariantSizeItem
{
	/// <summary>
	/// May be null, so every use goes through the null-conditional operator.
	/// </summary>
	private static readonly Logger? _logger = LoggerFactory.DefaultInstance.CreateLogger(typeof(BarComboBox));

	private BindingExpressionHelper? _bindingExpressionHelper;
	private BarComboBoxDropDownButton? _dropDownButton;
	/// <summary>
	/// Set while CommitText runs. It blocks re-entry and keeps selection changes made during the
	/// commit from overwriting Text.
	/// </summary>
	private bool _isUpdatingText;
	/// <summary>
	/// Set while Text is changed by code, so HighlightItemFromTextAndPerformCompletion ignores the
	/// change instead of treating it as typing.
	/// </summary>
	private bool _isProgrammaticallyChangingText;
	/// <summary>
	/// For a non-editable box, typed characters gather in _textInputBuffer until the timer fires
	/// one second after the last key; then the buffer is cleared.
	/// </summary>
	private DispatcherTimer? _textInputTimer;
	private string _textInputBuffer = String.Empty;
	/// <summary>
	/// Text as it was when editing began. Escape and rejected commits revert to it, and
	/// HasTextChanged compares against it.
	/// </summary>
	private string? _textBeforeEditing;
	/// <summary>
	/// Watches the selected item's PropertyChanged so that Text and InlineIcon follow changes to
	/// the members their bindings read.
	/// </summary>
	private WeakEventListener<BarComboBox, PropertyChangedEventArgs>? _selectedItemWeakEventListener;
	private EmbeddedTextBox? _textBox;

	/// <summary>
	/// Identifies the <see cref="HasLabel"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> HasLabelProperty =
		BarControlService.HasLabelProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Identifies the <see cref="InlineIcon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> InlineIconProperty =
		AvaloniaProperty.Register<BarComboBox, object?>(nameof(InlineIcon));

	/// <summary>
	/// Identifies the <see cref="InlineIconMemberBinding"/> property.
	/// </summary>
	public static readonly StyledProperty<IBinding?> InlineIconMemberBindingProperty =
		AvaloniaProperty.Register<BarComboBox, IBinding?>(
			nameof(InlineIconMemberBinding));

	/// <summary>
	/// Identifies the <see cref="IsEditable"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsEditableProperty =
		AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsEditable));

	/// <summary>
	/// Identifies the <see cref="IsPopupOpen"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsPopupOpenProperty =
		AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsPopupOpen));

	/// <summary>
	/// Identifies the <see cref="IsPreviewEnabledWhenPopupClosed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsPreviewEnabledWhenPopupClosedProperty =
		AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsPreviewEnabledWhenPopupClosed));

	/// <summary>
	/// Identifies the <see cref="IsReadOnly"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsReadOnlyProperty =
		global::Avalonia.Controls.TextBox.IsReadOnlyProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Identifies the <see cref="IsStarSizingAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsStarSizingAllowedProperty =
		AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsStarSizingAllowed));

	/// <summary>
	/// Identifies the <see cref="IsTextCompletionEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsTextCompletionEnabledProperty =
		AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsTextCompletionEnabled), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="IsTextSearchCaseSensitive"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsTextSearchCaseSensitiveProperty =
		AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsTextSearchCaseSensitive));

	/// <summary>
	/// Identifies the <see cref="PopupClosedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> PopupClosedEvent =
		RoutedEvent.Register<BarComboBox, RoutedEventArgs>(
			nameof(PopupClosed),
			RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="PopupOpenedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> PopupOpenedEvent =
		RoutedEvent.Register<BarComboBox, RoutedEventArgs>(
			nameof(PopupOpened),
			RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="PopupOpeningEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<CancelRoutedEventArgs> PopupOpeningEvent =
		RoutedEvent.Register<BarComboBox, CancelRoutedEventArgs>(
			nameof(PopupOpening),
			RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="IsUnmatchedTextAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsUnmatchedTextAllowedProperty =
		AvaloniaProperty.Register<BarComboBox, bool>(nameof(IsUnmatchedTextAllowed), defaultValue: true);

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty =
		KeyTipService.KeyTipTextProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Identifies the <see cref="MaxPopupHeight"/> property.
	/// </summary>
	public static readonly StyledProperty<double> MaxPopupHeightProperty =
		AvaloniaProperty.Register<BarComboBox, double>(
			nameof(MaxPopupHeight),
			double.PositiveInfinity);

	/// <summary>
	/// Identifies the <see cref="PlaceholderText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> PlaceholderTextProperty =
		AvaloniaProperty.Register<BarComboBox, string?>(nameof(PlaceholderText));

	/// <summary>
	/// Identifies the <see cref="PopupIndicatorTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty =
		AvaloniaProperty.Register<BarComboBox, IDataTemplate?>(nameof(PopupIndicatorTemplate));

	/// <summary>
	/// Identifies the <see cref="RequestedWidth"/> property.
	/// </summary>
	public static readonly StyledProperty<double> RequestedWidthProperty =
		AvaloniaProperty.Register<BarComboBox, double>(
			nameof(RequestedWidth),
			110d,
			false,
			BindingMode.OneWay,
			static v => v.IsNonnegative());

	/// <summary>
	/// Identifies the <see cref="ScreenTipFooter"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipFooterProperty =
		ScreenTipService.ScreenTipFooterProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Identifies the <see cref="ScreenTipHeader"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> ScreenTipHeaderProperty =
		ScreenTipService.ScreenTipHeaderProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Identifies the <see cref="Text"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> TextProperty =
		AvaloniaProperty.Register<BarComboBox, string?>(nameof(Text), String.Empty, defaultBindingMode: BindingMode.TwoWay);

	/// <summary>
	/// Identifies the <see cref="TextCommittedEvent"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> TextCommittedEvent =
		RoutedEvent.Register<BarComboBox, RoutedEventArgs>(
			nameof(TextCommitted),
			RoutingStrategies.Bubble);

	/// <summary>
	/// Identifies the <see cref="TextMemberBinding"/> property.
	/// </summary>
	public static readonly StyledProperty<IBinding?> TextMemberBindingProperty =
		AvaloniaProperty.Register<BarComboBox, IBinding?>(
			nameof(TextMemberBinding));

	/// <summary>
	/// Identifies the <see cref="ToolBarItemCollapseBehavior"/> property.
	/// </summary>
	public static readonly StyledProperty<ItemCollapseBehavior> ToolBarItemCollapseBehaviorProperty =
		BarControlService.ToolBarItemCollapseBehaviorProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Identifies the <see cref="ToolBarItemVariantBehavior"/> property.
	/// </summary>
	public static readonly StyledProperty<ItemVariantBehavior> ToolBarItemVariantBehaviorProperty =
		BarControlService.ToolBarItemVariantBehaviorProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Identifies the <see cref="UnmatchedTextCommand"/> property.
	/// </summary>
	public static readonly StyledProperty<ICommand?> UnmatchedTextCommandProperty =
		AvaloniaProperty.Register<BarComboBox, ICommand?>(nameof(UnmatchedTextCommand));

	/// <summary>
	/// Identifies the <see cref="VariantSize"/> property.
	/// </summary>
	public static readonly StyledProperty<VariantSize> VariantSizeProperty =
		BarControlService.VariantSizeProperty.AddOwner<BarComboBox>();

	/// <summary>
	/// Occurs when the popup is closed on this <see cref="BarComboBox"/>.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? PopupClosed
	{
		add => this.AddHandler(PopupClosedEvent, value);
		remove => this.RemoveHandler(PopupClosedEvent, value);
	}

	/// <summary>
	/// Occurs when the popup is opened on this <see cref="BarComboBox"/>.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? PopupOpened
	{
		add => this.AddHandler(PopupOpenedEvent, value);
		remove => this.RemoveHandler(PopupOpenedEvent, value);
	}

	/// <summary>
	/// Occurs when the popup is being opened on this <see cref="BarComboBox"/>.
	/// </summary>
	public event EventHandler<CancelRoutedEventArgs>? PopupOpening
	{
		add => this.AddHandler(PopupOpeningEvent, value);
		remove => this.RemoveHandler(PopupOpeningEvent, value);
	}

	/// <summary>
	/// Occurs when the text is committed on this <see cref="BarComboBox"/>.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? TextCommitted
	{
		add => this.AddHandler(TextCommittedEvent, value);
		remove => this.RemoveHandler(TextCommittedEvent, value);
	}

	/// <summary>
	/// Initializes static members of the <see cref="BarComboBox"/> class.
	/// </summary>
	static BarComboBox()
	{
		// Override default values
		BarControlService.HasExternalHeaderProperty.OverrideDefaultValue<BarComboBox>(true);
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarComboBox>(false);
		BarMenuGalleryHostBase.MaxMenuColumnCountProperty.OverrideDefaultValue<BarComboBox>(1);
		BarControlService.PanelSpacingSuggestionProperty.OverrideDefaultValue<BarComboBox>(PanelSpacingSuggestion.Both);
		SelectingItemsControl.IsTextSearchEnabledProperty.OverrideDefaultValue<BarComboBox>(true);

		// A collapsed variant size always coerces IsVisible to false, whatever value is set.
		IsVisibleProperty.OverrideMetadata<BarComboBox>(
			new StyledPropertyMetadata<bool>(
				true,
				coerce: static (s, v) => ((BarComboBox)s).VariantSize != VariantSize.Collapsed && v));

		// A change to either member binding re-reads the selected item, so the icon or text
		// reflects the new binding at once.
		InlineIconMemberBindingProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.setInlineIcon());
		IsEditableProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.UpdatePseudoClasses());
		IsPopupOpenProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.OnIsPopupOpenPropertyChanged());
		TextProperty.Changed.AddClassHandler<BarComboBox>((x, e) => { });
		TextMemberBindingProperty.Changed.AddClassHandler<BarComboBox>((x, e) => x.OnTextMemberBindingPropertyChanged());

		// Key tip events are routed. These class handlers forward only when the sender is a
		// BarComboBox.
		KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarComboBox>(
			(sender, e) => {
				if (sender is BarComboBox owner)
					owner.OnKeyTipInvoked(e);
			});
		KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarComboBox>(
			(sender, e) => {
				if (sender is BarComboBox owner)
					owner.OnKeyTipOpening(e);
			});

		// Screen tip configuration
		ScreenTipService.ConfigureScreenTipProperties<BarComboBox>();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarComboBox"/> class.
	/// </summary>
	public BarComboBox()
	{
		// Pseudo classes are set here so that :editable is correct before IsEditable ever changes.
		this.SelectionChanged += this.OnSelectionChanged;
		this.UpdatePseudoClasses();
	}

	int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) => 1;

	/// <summary>
	/// Only sizes up to Small are supported, each with a single step. VariantStepIndex is therefore
	/// fixed at 0, and writes to it are ignored.
	/// </summary>
	bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) => variantSize <= VariantSize.Small;

	Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize)
	{
		if (container is null)
			throw new ArgumentNullException(nameof(container));

		// Measured unconstrained along one axis and limited to the container's ascent along the
		// other.
		this.Measure(container.CreateSize(Double.PositiveInfinity, container.GetSizeAscent(availableSize)));
		return this.DesiredSize;
	}

	int IVariantSizeItem.VariantStepIndex { get => 0; set { } }

	/// <summary>
	/// Sets up the selected item listener.
	/// </summary>
	private void setupSelectedItemListener()
	{
		// Any listener on the previously selected item is dropped first, so at most one item is
		// watched at a time.
		if (this._selectedItemWeakEventListener is not null)
		{
			this._selectedItemWeakEventListener.Detach();
			this._selectedItemWeakEventListener = null;
		}

		// Attaches only while loaded. When called from OnUnloaded, this therefore only detaches.
		if (this.IsLoaded)
		{
			// Get the newly selected item
			if (this.SelectedItem is INotifyPropertyChanged newValue)
			{
				// The detach action unsubscribes from the item captured here, not from whatever is
				// selected when Detach runs.
				this._selectedItemWeakEventListener = new WeakEventListener<BarComboBox, PropertyChangedEventArgs>(
					this,
					(instance, source, eventArgs) => instance.OnSelectedItemPropertyChanged(source, eventArgs),
					listener => newValue.PropertyChanged -= listener.OnEvent);

				newValue.PropertyChanged += this._selectedItemWeakEventListener.OnEvent;
			}
		}
	}

	/// <summary>
	/// Commits the text that has been typed in the editable text box.
	/// </summary>
	internal bool CommitText()
	{
		// Re-entrant calls return false and change nothing.
		if (this._isUpdatingText)
			return false;
		this._isUpdatingText = true;

		try
		{
			// Get text
			var txt = this.Text;

			// Find matching item
			var exactMatch = false;
			// With text search disabled nothing matches, so every commit takes the unmatched-text
			// path.
			var match = this.IsTextSearchEnabled ? this.findMatchingItem(txt, 0, out exactMatch) : null;

			// Determine if command can be executed, ensuring the SelectedItem and Text will match
			var selectionChanged = false;
			// Only an exact match selects an item; a prefix match counts as unmatched text. Text
			// is set to the item's own text and pushed to its binding source before the item is
			// selected. The command and selection observers therefore see matching text and
			// selection.
			if (exactMatch && match is not null)
			{
				// Sync text for command
				this.setTextAndTextBeforeEditing(this.getTextForItem(match));

				// Select content
				this._textBox?.SelectAll();

				// Commit SelectedIndex setting and binding
				this.UpdateBindingSources();

				// Select the item and execute any command
				selectionChanged = this.SelectItemAndExecuteCommand(match);

			}
			// No match
			else
			{
				// Clearing SelectedItem below raises SelectionChanged. Because _isUpdatingText is
				// set, that does not replace the typed text with empty text.
				var unmatchedTextCommand = UnmatchedTextCommand;
				// Unmatched text is accepted only when it is allowed and, if a command is set, the
				// command can execute with it. Otherwise the text reverts and false is returned.
				if (IsUnmatchedTextAllowed
					&& (unmatchedTextCommand is null || CommandHelper.CanExecute(unmatchedTextCommand, txt)))
				{
					// Empty selection
					this.SelectedItem = null;

					// Execute command
					if (unmatchedTextCommand is not null)
						CommandHelper.Invoke(unmatchedTextCommand, txt, CommandOperation.Execute);

					// The accepted text becomes the new baseline, so a later LostFocus does not
					// commit it again.
					selectionChanged = true;
					this._textBeforeEditing = txt;
				}
				else
					this.revertToTextBeforeEditing();
			}

			// Does selection need to be updated?
			if (selectionChanged)
				this.OnTextCommitted();
			// True only when a selection or unmatched text was committed and TextCommitted was
			// raised.
			return selectionChanged;
		}
		finally
		{
			// Cleared in finally so that a throwing command cannot leave commits blocked.
			this._isUpdatingText = false;
		}
	}

	/// <summary>
	/// Gets or sets the drop down button.
	/// </summary>
	internal BarComboBoxDropDownButton? DropDownButton
	{
		get => this._dropDownButton;
		private set
		{
			if (this._dropDownButton == value)
				return;

			// The old button's handlers and parent-property bindings are removed before the new
			// one is wired. A template change therefore never leaves two buttons reporting popup
			// events.
			if (this._dropDownButton is not null)
			{
				this._dropDownButton.Opening -= this.OnDropDownButtonOpening;
				this._dropDownButton.Opened -= this.OnDropDownButtonOpened;
				this._dropDownButton.Closed -= this.OnDropDownButtonClosed;
				BarsHelper.ClearCommonParentElementPropertyBindings(this._dropDownButton);
			}

			this._dropDownButton = value;

			if (this._dropDownButton is not null)
			{
				BarsHelper.BindToCommonPropertiesFromParentElement(this._dropDownButton, this);
				this._dropDownButton.Closed += this.OnDropDownButtonClosed;
				this._dropDownButton.Opened += this.OnDropDownButtonOpened;
				this._dropDownButton.Opening += this.OnDropDownButtonOpening;
			}
		}
	}

	/// <summary>
	/// Finds a matching item for the specified text.
	/// </summary>
	/// <param name="textBoxText">The text box text to match.</param>
	/// <param name="startIndex">The starting index of the search.</param>
	/// <param name="exactMatch"><see langword="true" /> when an exact match is found; otherwise, <see langword="false" />.</param>
	/// <returns>The exact match, or else the first item whose text starts with the text, or <see langword="null" />.</returns>
	private object? findMatchingItem(string? textBoxText, int startIndex, out bool exactMatch)
	{
		// Default for exactMatch
		exactMatch = false;

		// An exact match wins wherever it is. Otherwise the first prefix match in search order is
		// returned; otherwise null. Null or empty text never matches.
		object? partialMatch = null;

		// Nothing to match
		if (String.IsNullOrEmpty(textBoxText))
			return partialMatch;

		// Perform case sensitive/insensitive compare
		var stringComparison = (this.IsTextSearchCaseSensitive) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

		// Look in actual items
		var items = this.Items;
		// With no items, or a startIndex at or past the count, the loop body never runs and null
		// is returned.
		var totalCount = items.Count;

		// Search all items once, wrapping around to the start
		for (var index = startIndex; index < totalCount; )
		{
			// Visits every item once, starting at startIndex and wrapping. With 4 items and
			// startIndex 2, the order is 2, 3, 0, 1.
			var item = items[index];
			var itemText = this.getTextForItem(item);
			// Items whose text is empty are skipped.
			if (!String.IsNullOrEmpty(itemText))
			{
				// Return exact match
				if (itemText.Equals(textBoxText, stringComparison))
				{
					exactMatch = true;
					return item;
				}

				// Prefix match
				if (partialMatch is null && itemText.StartsWith(textBoxText, stringComparison))
					partialMatch = item;
			}

			// Past end of items?
			if (++index >= totalCount)
				index = 0;

			// End of search?
			if (index == startIndex)
				break;
		}

		return partialMatch;
	}

	/// <summary>
	/// Gets the text for the specified item.
	/// </summary>
	/// <param name="item">The item for which to retrieve the text.</param>
	private string getTextForItem(object? item)
	{
		// Item is null
		if (item is null)
			return String.Empty;

		// Text is contained in TextSearch
		if (item is Control itemControl)
		{
			// TextSearch text on a control item comes first, then the TextMemberBinding value,
			// then ToString(). A null result always becomes an empty string.
			var text = TextSearch.GetText(itemControl);
			if (!String.IsNullOrEmpty(text))
				return text;
		}

		// No text member
		if (this.TextMemberBinding is null)
			return item.ToString() ?? String.Empty;

		// Get text from text member
		this._bindingExpressionHelper ??= new BindingExpressionHelper();
		// When the member value is null, the item's own ToString() is used instead.
		var memberValue = this._bindingExpressionHelper.GetBindingValue<object>(this.TextMemberBinding, item);
		if (memberValue is null)
			return item.ToString() ?? String.Empty;
		return memberValue.ToString() ?? String.Empty;
	}

	/// <summary>
	/// Highlights the item for the text and performs completion (if enabled).
	/// </summary>
	/// <param name="text">The text to match. If <see langword="null" />, the current text property value is used.</param>
	internal bool HighlightItemFromTextAndPerformCompletion(string? text = null)
	{
		text ??= this.Text;

		// Is the logic intended to run in the current context?
		var textBox = this._textBox;
		var menuGallery = this.FirstMenuGalleryInPopup;
		// Typing drives matching only while the user is in the control: the text box when
		// editable, otherwise the control itself or the popup gallery.
		var isFocused = (this.IsEditable)
			? (textBox is not null && textBox.IsFocused)
			: (this.IsFocused || (menuGallery?.IsKeyboardFocusWithin == true));
		// Programmatic text changes, lack of focus and empty text all return false without
		// touching selection or highlight.
		if (!this._isProgrammaticallyChangingText && isFocused && !String.IsNullOrEmpty(text))
		{
			var exactMatch = false;
			// A non-editable search starts at the current selection, with -1 (no selection)
			// becoming 0. An editable search always starts at the first item.
			var startingIndex = Math.Max(0, (this.IsEditable) ? 0 : this.SelectedIndex);
			var match = this.IsTextSearchEnabled
				? this.findMatchingItem(text, startingIndex, out exactMatch)
				: null;
			// A non-editable box selects the match directly, on an exact or a prefix match. An
			// editable box only highlights and completes, leaving selection to CommitText.
			if (!this.IsEditable)
			{
				// Select the item and execute any command
				if (match is not null && this.SelectedItem != match)
				{
					this.SelectItemAndExecuteCommand(match);

					// If keyboard focus is in the gallery, focus follows the newly selected item.
					var parentMenuGallery = this.FirstMenuGalleryInPopup;
					if (parentMenuGallery?.IsKeyboardFocusWithin == true)
						(parentMenuGallery.ContainerFromItem(match) as BarGalleryItem)?.Focus();
				}
			}
			else
			{
				// Determine if item should be highlighted
				if (this.IsTextCompletionEnabled)
				{
					// Outside the popup, the item is previewed only when
					// IsPreviewEnabledWhenPopupClosed is set.
					if (this.IsPopupOpen || this.IsPreviewEnabledWhenPopupClosed)
						this.HighlightMenuGalleryItem(match);

					if (match is not null && this.IsEditable && textBox is not null)
					{
						// Text completion only applies to partial matches
						if (!exactMatch && this.IsTextCompletionEnabled)
						{
							var matchText = this.getTextForItem(match);
							if (!String.IsNullOrEmpty(matchText))
							{
								// Example: typed "ap" matching "Apple" gives selectionStart 3.
								// Text becomes "ap" + "ple", and characters 2 to 5 ("ple") are
								// selected so further typing replaces them. The casing of the
								// typed part is kept.
								var selectionStart = Math.Max(0, matchText.Length - text.Length);
								if (selectionStart > 0)
								{
									// Display text completion
									var completedText = text + matchText.Substring(text.Length);
									// Set as a programmatic change so that the completed text does
									// not start another round of matching.
									this.setIsUpdatingText(completedText);

									// Select characters that were auto-filled
									textBox.CaretIndex = completedText.Length - selectionStart;
									textBox.SelectionStart = textBox.CaretIndex;
									textBox.SelectionEnd = completedText.Length;
								}
							}
						}
					}
				}
				else
				{
					// Set HighlightedItem directly
					if (this.IsPopupOpen
						|| (this.IsPreviewEnabledWhenPopupClosed))
						this.HighlightMenuGalleryItem((exactMatch) ? match : null);
				}
			}

			// Reports any match, exact or prefix; OnTextInput uses this to decide whether to keep
			// a typed character.
			return (match is not null);
		}

		// Nothing matched
		return false;
	}

	/// <summary>
	/// Highlights the specified item in the popup's menu gallery, or in the control itself when the popup is closed.
	/// </summary>
	/// <param name="item">The item to highlight.</param>
	private void HighlightMenuGalleryItem(object? item)
	{
		if (this.IsPopupOpen)
		{
			var menuGallery = this.FirstMenuGalleryInPopup;
			if (menuGallery is not null)
			{
				// An item already selected in the gallery is scrolled into view instead of
				// highlighted. Null clears the highlight.
				if (item is null || menuGallery.SelectedItem != item)
				{
					menuGallery.HighlightItem(item);
				}
				else
				{
					menuGallery.ScrollToSelectedItem(false);
				}
			}
		}
		else
		{
			// With the popup closed, the highlight is shown on the control itself.
			this.HighlightItem(item);
		}
	}

	/// <summary>
	/// Highlights the next or previous item in the menugallery.
	/// </summary>
	/// <param name="direction">The direction for selection.</param>
	private object? NextHighlight(NavigationDirection direction) => this.FirstMenuGalleryInPopup?.HighlightNextItem(direction, true);

	/// <summary>
	/// Gets whether the text differs from the text before editing began.
	/// </summary>
	private bool HasTextChanged => this._textBeforeEditing != this.Text;

	/// <summary>
	/// Gets the first visible menugallery in the popup or <see langword="null" />.
	/// </summary>
	private BarMenuGallery? FirstMenuGalleryInPopup => this._dropDownButton?.FirstGallery;

	/// <summary>
	/// Handles the closed event of the <see cref="DropDownButton"/>.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void OnDropDownButtonClosed(object? sender, RoutedEventArgs e)
	{
		// The inner button's event is marked handled, and a new event is raised with this control
		// as its source. Listeners therefore see a single event from the combo box.
		e.Handled = true;

		this.OnPopupClosed();
	}

	/// <summary>
	/// Handles the opened event of the <see cref="DropDownButton"/>.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void OnDropDownButtonOpened(object? sender, RoutedEventArgs e)
	{
		e.Handled = true;

		this.OnPopupOpened();
	}

	/// <summary>
	/// Handles the opening event of the <see cref="DropDownButton"/>.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	private void OnDropDownButtonOpening(object? sender, CancelRoutedEventArgs e)
	{
		// A PopupOpening handler that sets Cancel stops the button from opening.
		e.Handled = true;

		// Cancel it the command says to
		e.Cancel = !this.OnPopupOpening();
	}

	/// <summary>
	/// Called when <see cref="IsPopupOpen"/> has changed.
	/// </summary>
	private void OnIsPopupOpenPropertyChanged() {
		using (_logger?.BeginScope())
		{
			if (this.DropDownButton is not null)
			{
				// Open or Close is called only when the button's state differs, so setting the
				// same value again causes no extra calls.
				var shouldPopupOpen = this.IsPopupOpen;

				// Update popup
				if (this.DropDownButton.IsOpen != shouldPopupOpen)
				{
					if (shouldPopupOpen)
						this.DropDownButton.Open();
					else
						this.DropDownButton.Close();
				}
			}

			// Any preview highlight is cleared whenever the popup opens or closes.
			this.HighlightItem(null);

			// Notify automation of the expand/collapse state
			Dispatcher.UIThread.Invoke(() =>
			{
				// IsPopupOpen is read when the queued callback runs, so the automation event
				// reports the state at that moment.
				if (ControlAutomationPeer.FromElement(this) is BarComboBoxAutomationPeer peer)
					peer.RaiseExpandCollapseStatePropertyChangedAutomationEvent(this.IsPopupOpen);
			}, DispatcherPriority.Loaded);
		}
	}

	/// <summary>
	/// Called when the key tip is invoked.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipInvokedEventArgs" /> that provides data about the event</param>
	protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e)
	{
		// Only key tips aimed at this control are handled.
		if (e.Source != this)
			return;

		// if editable, select contents and focus
		if (this.IsEditable && this._textBox is not null)
		{
			// When editable, the key tip focuses the text box with all text selected. Otherwise
			// the key tip is forwarded to the drop-down button.
			e.Handled = true;
			this._textBox.SelectAll();
			this._textBox.Focus();
		}
		else
		{
			var dropDownButton = this.DropDownButton;
			if (dropDownButton is not null)
				dropDownButton.InvokeKeyTip(e);
		}
	}

	/// <summary>
	/// Called when the key tip is about to be invoked.
	/// </summary>
	/// <remarks>This method is the place to perform any action just before a key tip is invoked.</remarks>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> that provides the data for the event.</param>
	protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {}

	/// <summary>
	/// Called after text input is terminated.
	/// </summary>
	private void OnInputTimerTimeout(object? sender, EventArgs e)
	{
		// One second without input ends a type-ahead sequence. The timer is discarded here, and
		// the next keystroke creates a new one.
		this._textInputBuffer = String.Empty;
		this._textInputTimer?.Stop();
		this._textInputTimer = null;
	}

	/// <summary>
	/// Called when the selection changed.
	/// </summary>
	private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		// Only this control's own SelectionChanged is handled; routed ones from nested controls
		// are ignored.
		if (e.Source != this)
			return;

		// Setup selected item listener
		this.setupSelectedItemListener();
		// The listener and inline icon follow every selection change, including those made during
		// CommitText; only the text update is skipped then.
		this.setInlineIcon();

		// Update text when selection changes from list and we're not committing the text
		if (!this._isUpdatingText)
			this.updateTextFromSelectedItem();

		// Select the text
		if (this._textBox?.IsFocused == true)
			this._textBox.SelectAll();
	}

	/// <summary>
	/// Called when a property of the selected item changed.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	protected virtual void OnSelectedItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Handle null selection
		if (sender is null)
			return;

		// Events from items no longer selected, and events with empty property names, are ignored.
		// The first binding whose Path equals the property name decides which update runs.
		if (sender == this.SelectedItem)
		{
			// Check for updates that we want
			if (String.IsNullOrEmpty(e.PropertyName))
				return;

			// Check whether the text member changed and update text if necessary.
			var textMemberBinding = this.TextMemberBinding as Binding;
			if (textMemberBinding is not null && textMemberBinding.Path == e.PropertyName)
			{
				this.updateTextFromSelectedItem();
				return;
			}
			var attachedPropertyTextMemberBinding = this.TextMemberBinding as CompiledBindingExtension;
			if (attachedPropertyTextMemberBinding is not null && attachedPropertyTextMemberBinding.Path?.ToString() == e.PropertyName)
			{
				this.updateTextFromSelectedItem();
				return;
			}

			// Update the inline icon
			var inlineIconMemberBinding = this.InlineIconMemberBinding as Binding;
			if (inlineIconMemberBinding is not null && inlineIconMemberBinding.Path == e.PropertyName)
			{
				this.setInlineIcon();
				return;
			}
			else
			{
				var inlineIconAttachedPropertyMemberBinding = this.InlineIconMemberBinding as CompiledBindingExtension;
				if (inlineIconAttachedPropertyMemberBinding is not null && inlineIconAttachedPropertyMemberBinding.Path?.ToString() == e.PropertyName)
				{
					this.setInlineIcon();
					return;
				}
			}
		}
	}

	/// <summary>
	/// Called when the text box gets focus.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">The event data.</param>
	void OnTextBox_GotFocus(object? sender, GotFocusEventArgs e)
	{
		// Save the text, it will be needed if the operation is cancelled
		this._textBeforeEditing = this.Text;
	}

	/// <summary>
	/// Called when the text box loses focus.
	/// </summary>
	private void OnTextBox_LostFocus(object? sender, RoutedEventArgs e)
	{
		// Commit the text, because focus is lost
		if (this.HasTextChanged && !this._isUpdatingText)
			this.CommitText();

		// Check for context menu
		var textBox = this._textBox;
		// While the text box's context flyout is open, the selection is kept so that flyout
		// commands still act on it. It is cleared when the flyout closes.
		if (textBox?.ContextFlyout?.IsOpen == true)
		{
			// Listen for it to close
			textBox.ContextFlyout.Closed += this.OnTextBoxContextMenu_Closed;
			return;
		}

		this._textBox?.ClearSelection();
	}

	/// <summary>
	/// Occurs when the text box context menu closes.
	/// </summary>
	private void OnTextBoxContextMenu_Closed(object? sender, EventArgs e)
	{
		// The handler removes itself, so it runs once per registration.
		if (sender is FlyoutBase owner)
			owner.Closed -= this.OnTextBoxContextMenu_Closed;

		this._textBox?.ClearSelection();
	}

	/// <summary>
	/// Called when the <see cref="InputElement.KeyDown"/> routed event occurs.
	/// </summary>
	private void OnTextBoxKeyDown(object? sender, KeyEventArgs e)
	{
		// Runs on the tunnel route, before the text box handles the key itself. Keys from other
		// sources are ignored.
		if ((e.Handled) || (e.Source != this._textBox))
			return;

		switch (e.Key)
		{
			case global::Avalonia.Input.Key.Enter:
				// Force binding sources to be updated
				this.CommitText();

				// Enter commits, then moves focus out, or back to this control when
				// StaysOpenOnClick is set, and closes the popup.
				if (!this.StaysOpenOnClick)
					BarsFocusManager.RestoreFocusToMainFocusScope(this);
				else
					this.Focus();

				this.IsPopupOpen = false;
				e.Handled = true;
				break;

			case global::Avalonia.Input.Key.Escape:
				// Escape with any modifier is left to other handlers.
				if (e.KeyModifiers == KeyModifiers.None)
				{
					// Revert the text
					if (this.HasTextChanged)
						this.revertToTextBeforeEditing();

					this.IsPopupOpen = false;
					this.HighlightMenuGalleryItem(null);
					BarsFocusManager.RestoreFocusToMainFocusScope(this);
					e.Handled = true;
				}
				break;

			case global::Avalonia.Input.Key.Up:
			case global::Avalonia.Input.Key.Down:
				// Up or Down opens a closed popup first. Once the popup is open, they move the
				// highlight and show that item's text without committing it, so Escape can still
				// revert.
				if (!this.IsPopupOpen)
				{
					this.WasPopupOpenedWithKeyboard = true;
					this.IsPopupOpen = true;
				}
				else
				{
					// Update the highlighted item
					var highlightedItem = this.NextHighlight(e.Key == global::Avalonia.Input.Key.Up ? NavigationDirection.Up : NavigationDirection.Down);
					if (highlightedItem is not null)
					{
						this.setIsUpdatingText(this.getTextForItem(highlightedItem));
						this._textBox?.SelectAll();
					}
				}
				e.Handled = true;
				break;

			case global::Avalonia.Input.Key.Left:
			case global::Avalonia.Input.Key.Right:
				// Left and Right navigate only a multi-column gallery; otherwise the text box
				// keeps them for caret movement.
				if (this.IsPopupOpen && this.MaxMenuColumnCount > 1)
				{
					var highlightedItem = this.NextHighlight(e.Key == global::Avalonia.Input.Key.Left ? NavigationDirection.Left : NavigationDirection.Right);
					if (highlightedItem is not null)
					{
						this.setIsUpdatingText(this.getTextForItem(highlightedItem));
						this._textBox?.SelectAll();
					}
					e.Handled = true;
				}
				break;
		}
	}

	/// <summary>
	/// Occurs when the post text input event occurs on the <see cref="EmbeddedTextBox"/>.
	/// </summary>
	private void OnTextBox_TextInput(object? sender, RoutedEventArgs e)
	{
		// Automatically select an item in the list
		this.HighlightItemFromTextAndPerformCompletion();
	}

	/// <summary>
	/// Called when the popup is closed for the <see cref="BarComboBox"/>.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnPopupClosed(RoutedEventArgs e) => this.RaiseEvent(e);

	/// <summary>
	/// Called when the popup is closed on the <see cref="BarComboBox"/>.
	/// </summary>
	private void OnPopupClosed() => this.OnPopupClosed(new RoutedEventArgs(PopupClosedEvent, this));

	/// <summary>
	/// Called when the popup is opened for the <see cref="BarComboBox"/>.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnPopupOpened(RoutedEventArgs e) => this.RaiseEvent(e);

	/// <summary>
	/// Called when the popup is opened on the <see cref="BarComboBox"/>.
	/// </summary>
	private void OnPopupOpened() => this.OnPopupOpened(new RoutedEventArgs(PopupOpenedEvent, this));

	/// <summary>
	/// Called when the popup is being opened for the <see cref="BarComboBox"/>.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnPopupOpening(CancelRoutedEventArgs e) => this.RaiseEvent(e);

	/// <summary>
	/// Called when the popup is being opened on the <see cref="BarComboBox"/>.
	/// </summary>
	/// <returns>True if the popup should open; otherwise, false.</returns>
	private bool OnPopupOpening()
	{
		// Returns false when a PopupOpening handler cancelled.
		var e = new CancelRoutedEventArgs(PopupOpeningEvent, this);
		this.OnPopupOpening(e);
		return !e.Cancel;
	}

	/// <summary>
	/// Called when the text is committed for the <see cref="BarComboBox"/>.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnTextCommitted(RoutedEventArgs e) => this.RaiseEvent(e);

	/// <summary>
	/// Called when the text is committed on the <see cref="BarComboBox"/>.
	/// </summary>
	private void OnTextCommitted() => this.OnTextCommitted(new RoutedEventArgs(TextCommittedEvent, this));

	/// <summary>
	/// Occurs when the <see cref="TextMemberBinding" /> property value changes.
	/// </summary>
	private void OnTextMemberBindingPropertyChanged()
	{
		// A binding change always replaces the current textbox value
		this.updateTextFromSelectedItem();
	}

	/// <summary>
	/// Reverts to the text entry that was in place before editing began.
	/// </summary>
	private void revertToTextBeforeEditing()
	{
		// Restores Text without treating it as typing, then selects all so that the next keystroke
		// replaces it.
		this.setIsUpdatingText(this._textBeforeEditing);

		this._textBox?.SelectAll();
	}

	/// <summary>
	/// Restarts the timer that ends text input.
	/// </summary>
	private void restartTextInputTimer()
	{
		// Each keystroke restarts the one-second window. The timer is created on first use.
		if (this._textInputTimer is not null)
			this._textInputTimer.Stop();
		else
		{
			this._textInputTimer = new DispatcherTimer(DispatcherPriority.Normal);
			this._textInputTimer.Tick += this.OnInputTimerTimeout;
		}

		this._textInputTimer.Interval = TimeSpan.FromSeconds(1d);
		this._textInputTimer.Start();
	}

	/// <summary>
	/// Updates the binding source.
	/// </summary>
	internal void UpdateBindingSources()
	{
		// Force binding sources to be updated...
		var bindingExpr = BindingOperations.GetBindingExpressionBase(this, BarComboBox.TextProperty);
		// Pushes Text to its binding source now instead of waiting for the binding's normal
		// update.
		bindingExpr?.UpdateSource();
	}

	/// <summary>
	/// Gets the requested width, scaled for the current layout settings.
	/// </summary>
	private double ScaledRequestedWidth
	{
		get
		{
			var requestedWidth = this.RequestedWidth;
			var scaleUnit = LayoutSettings.Instance.ScaleUnit;
			// Example with RequestedWidth 110: a ScaleUnit of 4 gives 0.9285714285714286 × 110 − 8
			// ≈ 94.14, never below 0. A ScaleUnit of 8 gives 118. Any other unit returns 110
			// unchanged.
			if (scaleUnit == 4d)
				return Math.Max(0d, 0.9285714285714286 * requestedWidth - LayoutSettings.Instance.ScaleUnit * 2d);
			else if (scaleUnit == 8d)
				return requestedWidth + LayoutSettings.Instance.ScaleUnit;
			return requestedWidth;
		}
	}

	/// <summary>
	/// Gets or sets the text box.
	/// </summary>
	internal EmbeddedTextBox? TextBox
	{
		get => this._textBox;

		private set
		{
			if (this._textBox == value)
				return;

			// Deregister events
			if (this._textBox is not null)
			{
				// Handlers are removed from the old text box before they are added to the new one,
				// so replacing the template part never leaves duplicate subscriptions.
				this._textBox.PostTextInput -= this.OnTextBox_TextInput;

				this._textBox.RemoveHandler(InputElement.KeyDownEvent, this.OnTextBoxKeyDown);
				this._textBox.GotFocus -= this.OnTextBox_GotFocus;
				this._textBox.LostFocus -= this.OnTextBox_LostFocus;
			}

			this._textBox = value;

			// Register events
			if (this._textBox is not null)
			{
				this._textBox.LostFocus += this.OnTextBox_LostFocus;

				// The KeyDown handler uses the tunnel route, so it sees Enter, Escape and the
				// arrow keys before the text box's own handling.
				this._textBox.AddHandler(InputElement.KeyDownEvent, this.OnTextBoxKeyDown, RoutingStrategies.Tunnel);
				this._textBox.GotFocus += this.OnTextBox_GotFocus;
				this._textBox.PostTextInput += this.OnTextBox_TextInput;
			}
		}
	}

	/// <summary>
	/// Sets the <see cref="InlineIcon" /> property value.
	/// </summary>
	private void setInlineIcon()
	{
		var itemControl = this.SelectedItem;

		// Get the icon
		object? currentValue = null;
		// InlineIcon becomes null when there is no binding or no selection.
		if (this.InlineIconMemberBinding is { } inlineIconMemberBinding and not null && itemControl is not null)
		{
			this._bindingExpressionHelper ??= new BindingExpressionHelper();
			currentValue = this._bindingExpressionHelper.GetBindingValue<object>(inlineIconMemberBinding, itemControl);
		}
		this.InlineIcon = currentValue;
	}

	/// <summary>
	/// Updates the text while flagging it as a programmatic change.
	/// </summary>
	/// <param name="text">The text.</param>
	private void setIsUpdatingText(string? text)
	{
		// Show that we're programmatically changing text
		this._isProgrammaticallyChangingText = true;

		// Update text
		try { this.Text = text; }
		finally { this._isProgrammaticallyChangingText = false; }
	}

	/// <summary>
	/// Sets both the text before editing and the text.
	/// </summary>
	/// <param name="text">The text.</param>
	private void setTextAndTextBeforeEditing(string text)
	{
		// Updating the baseline as well makes HasTextChanged false, so this text is not later
		// committed as an edit.
		this._textBeforeEditing = text;
		this.setIsUpdatingText(text);
	}

	/// <summary>
	/// Updates the pseudo classes.
	/// </summary>
	private void UpdatePseudoClasses()
	{
		this.PseudoClasses.SetWorkaround(":editable", this.IsEditable);	// https://github.com/AvaloniaUI/Avalonia/issues/9342
	}

	/// <summary>
	/// Updates the text to that of the selected item.
	/// </summary>
	private void updateTextFromSelectedItem() {
		var selectedItem = this.SelectedItem;
		// No selection, or an item with no text, gives an empty Text.
		var text = (selectedItem is not null) ? this.getTextForItem(selectedItem) : null;
		if (text is null)
			text = String.Empty;
		this.setTextAndTextBeforeEditing(text);
	}

	/// <summary>
	/// See <see cref="BarComboBoxDropDownButton.WasPopupOpenedWithKeyboard" />.
	/// </summary>
	private bool WasPopupOpenedWithKeyboard
	{
		// Without a drop-down button, this reads false and writes are dropped.
		get => this._dropDownButton?.WasPopupOpenedWithKeyboard ?? false;
		set
		{
			if (this._dropDownButton is not null)
				this._dropDownButton.WasPopupOpenedWithKeyboard = value;
		}
	}

	/// <summary>
	/// Gets whether the control has a label to display.
	/// </summary>
	public bool HasLabel
	{
		get => this.GetValue(BarComboBox.HasLabelProperty);
		private set => this.SetValue(BarComboBox.HasLabelProperty, value);
	}

	/// <summary>
	/// Gets the content to display as the icon in the box.
	/// </summary>
	public object? InlineIcon
	{
		get => this.GetValue(InlineIconProperty);
		private set => this.SetValue(InlineIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IBinding"/> to use to retrieve the member by which to
	/// display the icon of the selected item in the box from the custom collection assigned to the combo box.
	/// </summary>
	[AssignBinding]
	[InheritDataTypeFromItems(nameof(ItemsSource))]
	public IBinding? InlineIconMemberBinding
	{
		get => this.GetValue(InlineIconMemberBindingProperty);
		set => this.SetValue(InlineIconMemberBindingProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the user can edit the text in the editable text box is enabled.
	/// </summary>
	public bool IsEditable
	{
		get => this.GetValue(IsEditableProperty);
		set => this.SetValue(IsEditableProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the popup is open.
	/// </summary>
	public bool IsPopupOpen
	{
		get => this.GetValue(IsPopupOpenProperty);
		set => this.SetValue(IsPopupOpenProperty, value);
	}

	/// <summary>
	/// Gets or sets whether matching items are previewed while the popup is closed.
	/// </summary>
	public bool IsPreviewEnabledWhenPopupClosed
	{
		get => this.GetValue(IsPreviewEnabledWhenPopupClosedProperty);
		set => this.SetValue(IsPreviewEnabledWhenPopupClosedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the text can be changed by the user through the user interface.
	/// </summary>
	public bool IsReadOnly
	{
		get => this.GetValue(IsReadOnlyProperty);
		set => this.SetValue(IsReadOnlyProperty, value);
	}

	/// <summary>
	/// Gets or sets whether this control is able to receive star sizing from its container.
	/// </summary>
	public bool IsStarSizingAllowed
	{
		get => this.GetValue(IsStarSizingAllowedProperty);
		set => this.SetValue(IsStarSizingAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether text completion is enabled.
	/// </summary>
	public bool IsTextCompletionEnabled
	{
		get => this.GetValue(IsTextCompletionEnabledProperty);
		set => this.SetValue(IsTextCompletionEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether text search matching is case sensitive.
	/// </summary>
	public bool IsTextSearchCaseSensitive
	{
		get => this.GetValue(IsTextSearchCaseSensitiveProperty);
		set => this.SetValue(IsTextSearchCaseSensitiveProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the user is allowed to enter anything in the editable text box that does not exist in the drop down list.
	/// </summary>
	public bool IsUnmatchedTextAllowed
	{
		get => this.GetValue(IsUnmatchedTextAllowedProperty);
		set => this.SetValue(IsUnmatchedTextAllowedProperty, value);
	}

	/// <summary>
	/// Gets the KeyTip associated with this element.
	/// </summary>
	public string? KeyTipText
	{
		get => this.GetValue(KeyTipTextProperty);
		set => this.SetValue(KeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum height of the drop down list.
	/// </summary>
	public double MaxPopupHeight
	{
		get => this.GetValue(MaxPopupHeightProperty);
		set => this.SetValue(MaxPopupHeightProperty, value);
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size constraint)
	{
		// An explicit Width replaces the scaled RequestedWidth as the target width.
		var width = double.IsNaN(this.Width) ? this.ScaledRequestedWidth : this.Width;
		Size desiredSize;
		// With unlimited width, the control measures at the target width and reports exactly that
		// width. With limited width, it measures normally and reports at least the target width.
		// In both cases the height is rounded with RoundMode.CeilingToEven.
		if (double.IsPositiveInfinity(constraint.Width))
		{
			constraint = constraint.WithWidth(width);
			desiredSize = base.MeasureOverride(constraint);
			desiredSize = new Size(width, desiredSize.Height.Round(RoundMode.CeilingToEven));
		}
		else
		{
			desiredSize = base.MeasureOverride(constraint);
			desiredSize = new Size(Math.Max(width, desiredSize.Width), desiredSize.Height.Round(RoundMode.CeilingToEven));
		}
		return desiredSize;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		// Both template parts are required; Get fails if either is missing.
		this.DropDownButton = e.NameScope.Get<BarComboBoxDropDownButton>("PART_DropDownButton");
		this.TextBox = e.NameScope.Get<EmbeddedTextBox>("PART_TextBox");

		// Refreshes text and icon for a selection that was set before the template was applied.
		if (this.SelectedItem is not null)
		{
			this.setInlineIcon();
			this.updateTextFromSelectedItem();
		}
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer()
		=> new BarComboBoxAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnGotFocus(GotFocusEventArgs e)
	{
		// Report focus from the text box as focus on this control
		var args = e;
		// Focus landing in the text box is reported to the base as focus on this control.
		if (e.Source == this._textBox)
		{
			args = new GotFocusEventArgs()
			{
				KeyModifiers = e.KeyModifiers,
				NavigationMethod = e.NavigationMethod,
				Route = e.Route,
				Source = this
			};
		}

		// After the base runs, focus that lands on the control itself moves into the text box when
		// editable. The source check keeps this from repeating when the text box then gets focus.
		base.OnGotFocus(args);

		// Move focus into the text box when editable
		if (!e.Handled && this.IsEditable && e.Source == this)
			this._textBox?.Focus();
	}

	/// <inheritdoc/>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		// Type-ahead and popup keys apply only when not editable; the editable case is handled in
		// OnTextBoxKeyDown.
		if (!e.Handled && !this.IsEditable)
		{
			switch (e.Key)
			{
				case global::Avalonia.Input.Key.Back:
					e.Handled = true;
					// Backspace removes the last buffered character and searches again with the
					// shorter text. It is always marked handled, even with an empty buffer.
					if (!String.IsNullOrEmpty(this._textInputBuffer))
					{
						this._textInputBuffer = this._textInputBuffer.Substring(0, this._textInputBuffer.Length - 1);
						this.restartTextInputTimer();
						this.HighlightItemFromTextAndPerformCompletion(this._textInputBuffer);
					}
					break;

				case global::Avalonia.Input.Key.Enter:
				case global::Avalonia.Input.Key.Space:
					// Enter and Space open a closed popup. When the popup is already open, they
					// fall through to the base.
					if (!this.IsPopupOpen)
					{
						this.WasPopupOpenedWithKeyboard = true;
						this.IsPopupOpen = true;
						e.Handled = true;
					}
					break;

				case global::Avalonia.Input.Key.Up:
				case global::Avalonia.Input.Key.Down:
					// Plain Up and Down are left to the base; only Alt+Up and Alt+Down open the
					// popup.
					if (e.KeyModifiers.HasFlag(KeyModifiers.Alt))
					{
						if (!this.IsPopupOpen)
						{
							this.WasPopupOpenedWithKeyboard = true;
							this.IsPopupOpen = true;
						}
						e.Handled = true;
					}
					break;
			}
		}

		base.OnKeyDown(e);
	}

	/// <inheritdoc/>
	protected override void OnLoaded(RoutedEventArgs e)
	{
		base.OnLoaded(e);

		// OnLoaded attaches the selected-item listener and OnUnloaded detaches it.
		this.setupSelectedItemListener();
	}

	/// <inheritdoc/>
	protected override void OnLostFocus(RoutedEventArgs e)
	{
		base.OnLostFocus(e);

		// Scrolls the text back to its start once focus leaves.
		if (this.IsEditable)
			this._textBox?.ScrollToLine(0);
	}

	/// <inheritdoc/>
	protected override void OnTextInput(TextInputEventArgs e)
	{
		if (!e.Handled && !this.IsEditable)
		{
			e.Handled = true;

			// Each character extends the buffer. If the longer text matches nothing, the character
			// is dropped so that one wrong key does not spoil the search. Example: with buffer
			// "ba" and only "Banana" listed, typing "x" leaves the buffer at "ba".
			var previousTextInputBuffer = this._textInputBuffer;
			this._textInputBuffer += e.Text;
			this.restartTextInputTimer();

			// Keep the typed text only when it matches an item
			if (!this.HighlightItemFromTextAndPerformCompletion(this._textInputBuffer))
				this._textInputBuffer = previousTextInputBuffer;
		}

		base.OnTextInput(e);
	}

	/// <inheritdoc/>
	protected override void OnUnloaded(RoutedEventArgs e)
	{
		base.OnUnloaded(e);

		this.setupSelectedItemListener();
	}

	/// <summary>
	/// Gets or sets the text that is displayed by the <see cref="BarComboBox"/> control before the user enters a value.
	/// </summary>
	public string? PlaceholderText
	{
		get => this.GetValue(PlaceholderTextProperty);
		set => this.SetValue(PlaceholderTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the template that is used to display the indicator of the popup.
	/// </summary>
	public IDataTemplate? PopupIndicatorTemplate
	{
		get => this.GetValue(PopupIndicatorTemplateProperty);
		set => this.SetValue(PopupIndicatorTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the requested width.
	/// </summary>
	public double RequestedWidth
	{
		get => this.GetValue(RequestedWidthProperty);
		set => this.SetValue(RequestedWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer content for the screen tip.
	/// </summary>
	public object? ScreenTipFooter
	{
		get => this.GetValue(ScreenTipFooterProperty);
		set => this.SetValue(ScreenTipFooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the header content for the screen tip.
	/// </summary>
	public object? ScreenTipHeader
	{
		get => this.GetValue(ScreenTipHeaderProperty);
		set => this.SetValue(ScreenTipHeaderProperty, value);
	}

	/// <summary>
	/// Gets or sets the text content of the control.
	/// </summary>
	public string? Text
	{
		get => this.GetValue(TextProperty);
		set => this.SetValue(TextProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="IBinding"/> to use to retrieve the member by which to
	/// display the text of the item in the editable text box from the custom collection assigned to the combo box.
	/// </summary>
	[AssignBinding]
	[InheritDataTypeFromItems(nameof(ItemsSource))]
	public IBinding? TextMemberBinding
	{
		get => this.GetValue(TextMemberBindingProperty);
		set => this.SetValue(TextMemberBindingProperty, value);
	}

	/// <summary>
	/// Gets or sets the collapse behavior when the control is an item hosted on a toolbar.
	/// </summary>
	public ItemCollapseBehavior ToolBarItemCollapseBehavior
	{
		get => this.GetValue(ToolBarItemCollapseBehaviorProperty);
		set => this.SetValue(ToolBarItemCollapseBehaviorProperty, value);
	}

	/// <summary>
	/// Gets or sets the variant behavior when the control is an item hosted on a toolbar.
	/// </summary>
	public ItemVariantBehavior ToolBarItemVariantBehavior
	{
		get => this.GetValue(ToolBarItemVariantBehaviorProperty);
		set => this.SetValue(ToolBarItemVariantBehaviorProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="ICommand"/> to execute when the editable text has changed to an item that doesn't exist in the drop down list.
	/// </summary>
	/// <remarks>The parameter sent to the command will be the value of the editable text at the time the command is executed (be prepared for null!).</remarks>
	public ICommand? UnmatchedTextCommand
	{
		get => this.GetValue(UnmatchedTextCommandProperty);
		set => this.SetValue(UnmatchedTextCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the size variation of the control.
	/// </summary>
	public VariantSize VariantSize
	{
		get => this.GetValue(VariantSizeProperty);
		set => this.SetValue(VariantSizeProperty, value);
	}
}
