using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using System;
using System.Diagnostics;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>
	/// Represents a control with a title and a description that when clicked, performs an action.
	/// </summary>
	[DebuggerDisplay("SettingsCard; Header=[{" + nameof(Header) + "}]")]
	[PseudoClasses(":wrapped")]
	[TemplatePart(Name = "PART_ActionIconPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_DescriptionPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_HeaderIconPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_HeaderPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
	public class SettingsCard : Button
	{
		/// <summary>
		/// Identifies the <see cref="ActionIcon"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> ActionIconProperty =
			AvaloniaProperty.Register<SettingsCard, object?>(nameof(ActionIcon));

		/// <summary>
		/// Identifies the <see cref="ActionIconTemplate"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> ActionIconTemplateProperty =
			AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(ActionIconTemplate));

		/// <summary>
		/// Identifies the <see cref="Description"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> DescriptionProperty =
			AvaloniaProperty.Register<SettingsCard, object?>(nameof(Description));

		/// <summary>
		/// Identifies the <see cref="DescriptionTemplate"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> DescriptionTemplateProperty =
			AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(DescriptionTemplate));

		/// <summary>
		/// Identifies the <see cref="HasContent"/> dependency property.
		/// </summary>
		public static readonly DirectProperty<SettingsCard, bool> HasContentProperty =
			AvaloniaProperty.RegisterDirect<SettingsCard, bool>(nameof(HasContent), x => x.HasContent);

		/// <summary>
		/// Identifies the <see cref="Header"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> HeaderProperty =
			AvaloniaProperty.Register<SettingsCard, object?>(nameof(Header));

		/// <summary>
		/// Identifies the <see cref="HeaderIcon"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<object?> HeaderIconProperty =
			AvaloniaProperty.Register<SettingsCard, object?>(nameof(HeaderIcon));

		/// <summary>
		/// Identifies the <see cref="HeaderIconTemplate"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> HeaderIconTemplateProperty =
			AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(HeaderIconTemplate));

		/// <summary>
		/// Identifies the <see cref="HeaderTemplate"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> HeaderTemplateProperty =
			AvaloniaProperty.Register<SettingsCard, IDataTemplate?>(nameof(HeaderTemplate));

		/// <summary>
		/// Identifies the <see cref="IsActionIconVisible"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsActionIconVisibleProperty =
			AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsActionIconVisible), coerce: (c, e) => {
				// An unset (null) value resolves to whether ActionIcon holds a value, and an
				// explicit true or false is kept as given. The ActionIcon change handler re-runs
				// this, so the derived value follows the icon.
				if (c is SettingsCard control && !e.HasValue)
					return HasValue(control.ActionIcon);
				return e;
			});

		/// <summary>
		/// Identifies the <see cref="IsClickEnabled"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool> IsClickEnabledProperty =
			AvaloniaProperty.Register<SettingsCard, bool>(nameof(IsClickEnabled), coerce: (c, e) => {
				// A non-null Command forces the card to be clickable, whatever value was set. With
				// no command the set value stands. The Command change handler re-runs this, so
				// clearing the command brings back the set value.
				if (c is SettingsCard control && control.Command != null)
					return true;
				return e;
			});

		/// <summary>
		/// Identifies the <see cref="IsDescriptionVisible"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsDescriptionVisibleProperty =
			AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsDescriptionVisible), coerce: (c, e) => {
				// Null resolves to whether Description holds a value, so an empty string hides the
				// description just as null does. An explicit value wins.
				if (c is SettingsCard control && !e.HasValue)
					return HasValue(control.Description);
				return e;
			});

		/// <summary>
		/// Identifies the <see cref="IsHeaderIconVisible"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsHeaderIconVisibleProperty =
			AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsHeaderIconVisible), coerce: (c, e) => {
				// Null resolves to whether HeaderIcon is non-null. An explicit value wins.
				if (c is SettingsCard control && !e.HasValue)
					return HasValue(control.HeaderIcon);
				return e;
			});

		/// <summary>
		/// Identifies the <see cref="IsHeaderVisible"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsHeaderVisibleProperty =
			AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsHeaderVisible), coerce: (c, e) => {
				// Null resolves to whether Header holds a value, and an empty string counts as
				// none. An explicit value wins.
				if (c is SettingsCard control && !e.HasValue)
					return HasValue(control.Header);
				return e;
			});

		/// <summary>
		/// Identifies the <see cref="IsWrapped"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsWrappedProperty =
			AvaloniaProperty.Register<SettingsCard, bool?>(nameof(IsWrapped), defaultBindingMode: BindingMode.TwoWay, coerce: (c, e) => {
				// Null resolves from the current width: the card is wrapped while Bounds.Width <=
				// WrapThreshold. With the default of 470, a card 470 wide wraps and one 471 wide
				// does not. Before the first layout Bounds.Width is 0, so an unset value starts
				// out wrapped.
				if (c is SettingsCard control && !e.HasValue)
					return (control.Bounds.Width <= control.WrapThreshold);
				return e;
			});

		/// <summary>
		/// Identifies the <see cref="WrapThreshold"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<double> WrapThresholdProperty =
			AvaloniaProperty.Register<SettingsCard, double>(nameof(WrapThreshold), defaultValue: 470.0);

		/// <summary>
		/// Initializes type-level information for the <see cref="SettingsCard"/> class.
		/// </summary>
		static SettingsCard()
		{
			// Cards are not tab stops by default. Together with the IsFocused checks in the key
			// handlers, this keeps keyboard clicks off unless focus is enabled for the card.
			FocusableProperty.OverrideDefaultValue<SettingsCard>(false);

			// Coercion only runs when asked for, so each source property re-coerces the visibility
			// derived from it. Without these handlers a null visibility would keep the answer
			// computed for the old value.
			ActionIconProperty.Changed.AddClassHandler<SettingsCard>((control, c) => control.CoerceValue(IsActionIconVisibleProperty));
			CommandProperty.Changed.AddClassHandler<SettingsCard>((control, c) => control.CoerceValue(IsClickEnabledProperty));
			// HasContent is a plain null check on Content, so unlike the HasValue rule an empty
			// string counts as content.
			ContentProperty.Changed.AddClassHandler<SettingsCard>((control, args) => control.HasContent = args.NewValue != null);
			DescriptionProperty.Changed.AddClassHandler<SettingsCard>((control, c) => control.CoerceValue(IsDescriptionVisibleProperty));
			HeaderIconProperty.Changed.AddClassHandler<SettingsCard>((control, c) => control.CoerceValue(IsHeaderIconVisibleProperty));
			HeaderProperty.Changed.AddClassHandler<SettingsCard>((control, c) => control.CoerceValue(IsHeaderVisibleProperty));
			// This also fires for coerced changes, so :wrapped follows width-driven wrapping.
			IsWrappedProperty.Changed.AddClassHandler<SettingsCard>((control, c) => control.UpdatePseudoClasses());
			// A new threshold re-evaluates wrapping at once instead of waiting for the next
			// resize.
			WrapThresholdProperty.Changed.AddClassHandler<SettingsCard>((control, c) => control.CoerceValue(IsWrappedProperty));
		}

		/// <summary>
		/// Holds the presenters hooked by ConfigurePresenter, keyed by template part name, so a
		/// re-applied template can unhook the previous presenter first.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<string, ContentPresenter> presenters = new();

		/// <inheritdoc />
		public SettingsCard()
		{
			AssemblyInfo.Instance.ValidateLicense(this);

			// Properties left at their defaults are never reached by the change handlers. Coercing
			// here gives them their derived values from construction on.
			CoerceValues();
			// This sets :wrapped even when coercion left IsWrapped unchanged and so raised no
			// change.
			UpdatePseudoClasses();
		}

		/// <summary>
		/// Each coercion reads a different source property, so the order of these calls does not
		/// matter.
		/// </summary>
		private void CoerceValues()
		{
			CoerceValue(IsActionIconVisibleProperty);
			CoerceValue(IsClickEnabledProperty);
			CoerceValue(IsDescriptionVisibleProperty);
			CoerceValue(IsHeaderIconVisibleProperty);
			CoerceValue(IsHeaderVisibleProperty);
			CoerceValue(IsWrappedProperty);
		}

		/// <summary>
		/// By default, null and the empty string count as no value. Any other object counts,
		/// including a whitespace-only string. With ignoreEmptyStrings set, an empty string counts
		/// as a value too.
		/// </summary>
		private static bool HasValue(object? data, bool ignoreEmptyStrings = false)
		{
			if (data is string s && !ignoreEmptyStrings)
				return !string.IsNullOrEmpty(s);
			return data != null;
		}

		/// <summary>
		/// Gets or sets the action icon.
		/// </summary>
		[DependsOn(nameof(ActionIconTemplate))]
		public object? ActionIcon
		{
			get => GetValue(ActionIconProperty);
			set => SetValue(ActionIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the data template for the <see cref="ActionIcon"/>.
		/// </summary>
		public IDataTemplate? ActionIconTemplate
		{
			get => GetValue(ActionIconTemplateProperty);
			set => SetValue(ActionIconTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		[DependsOn(nameof(DescriptionTemplate))]
		public object? Description
		{
			get => GetValue(DescriptionProperty);
			set => SetValue(DescriptionProperty, value);
		}

		/// <summary>
		/// Gets or sets the data template for the <see cref="Description"/>.
		/// </summary>
		public IDataTemplate? DescriptionTemplate
		{
			get => GetValue(DescriptionTemplateProperty);
			set => SetValue(DescriptionTemplateProperty, value);
		}

		/// <summary>
		/// Backing field for the direct HasContent property. SetAndRaise raises a change only when
		/// the value differs.
		/// </summary>
		private bool hasContent;
		/// <summary>
		/// Gets a value as to whether the <see cref="Content"/> property has a value.
		/// </summary>
		internal bool HasContent
		{
			get => this.hasContent;
			private set => SetAndRaise(HasContentProperty, ref this.hasContent, value);
		}

		/// <summary>
		/// Gets or sets the header.
		/// </summary>
		[DependsOn(nameof(HeaderTemplate))]
		public object? Header
		{
			get => GetValue(HeaderProperty);
			set => SetValue(HeaderProperty, value);
		}

		/// <summary>
		/// Gets or sets the header icon.
		/// </summary>
		[DependsOn(nameof(HeaderIconTemplate))]
		public object? HeaderIcon
		{
			get => GetValue(HeaderIconProperty);
			set => SetValue(HeaderIconProperty, value);
		}

		/// <summary>
		/// Gets or sets the data template for the <see cref="HeaderIcon"/>.
		/// </summary>
		public IDataTemplate? HeaderIconTemplate
		{
			get => GetValue(HeaderIconTemplateProperty);
			set => SetValue(HeaderIconTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the data template for the <see cref="Header"/>.
		/// </summary>
		public IDataTemplate? HeaderTemplate
		{
			get => GetValue(HeaderTemplateProperty);
			set => SetValue(HeaderTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the action icon is visible.
		/// </summary>
		public bool? IsActionIconVisible
		{
			get => GetValue(IsActionIconVisibleProperty);
			set => SetValue(IsActionIconVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the card can be clicked.
		/// </summary>
		public bool IsClickEnabled
		{
			get => GetValue(IsClickEnabledProperty);
			set => SetValue(IsClickEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the description is visible.
		/// </summary>
		public bool? IsDescriptionVisible
		{
			get => GetValue(IsDescriptionVisibleProperty);
			set => SetValue(IsDescriptionVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the header icon is visible.
		/// </summary>
		public bool? IsHeaderIconVisible
		{
			get => GetValue(IsHeaderIconVisibleProperty);
			set => SetValue(IsHeaderIconVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the header is visible.
		/// </summary>
		public bool? IsHeaderVisible
		{
			get => GetValue(IsHeaderVisibleProperty);
			set => SetValue(IsHeaderVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the card is wrapping content.
		/// </summary>
		public bool? IsWrapped
		{
			get => GetValue(IsWrappedProperty);
			set => SetValue(IsWrappedProperty, value);
		}

		/// <inheritdoc />
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);

			// Refreshes the derived visibility and wrap values for the newly applied template.
			CoerceValues();

			// Only these four presenters have their children added to this control's logical tree
			// here.
			ConfigurePresenter(e.NameScope, "PART_ActionIconPresenter");
			ConfigurePresenter(e.NameScope, "PART_DescriptionPresenter");
			ConfigurePresenter(e.NameScope, "PART_HeaderPresenter");
			ConfigurePresenter(e.NameScope, "PART_HeaderIconPresenter");
		}

		/// <summary>
		/// Moves a template presenter's child into this control's logical children and keeps it
		/// there while the child changes. The presenter stored earlier under the same name is
		/// unhooked first. That way a re-applied template leaves neither stale logical children nor
		/// a duplicate handler. A template without the part is skipped.
		/// </summary>
		private void ConfigurePresenter(INameScope nameScope, string name)
		{
			if (this.presenters.TryGetValue(name, out var presenter))
			{
				if (presenter.Child is { } child)
					LogicalChildren.Remove(child);
				presenter.PropertyChanged -= OnPresenterPropertyChanged;
				this.presenters.Remove(name);
			}

			if (nameScope.Find<ContentPresenter>(name) is { } newPresenter)
			{
				if (newPresenter.Child is { } child)
					LogicalChildren.Add(child);
				newPresenter.PropertyChanged += OnPresenterPropertyChanged;
				this.presenters[name] = newPresenter;
			}
		}

		/// <inheritdoc />
		protected override void OnClick()
		{
			// A card with IsClickEnabled false swallows clicks, so neither Click nor the command
			// fires. Because a command forces IsClickEnabled true, this only blocks cards that
			// have no command.
			if (IsClickEnabled)
				base.OnClick();
		}

		/// <inheritdoc />
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new SettingsCardAutomationPeer(this);

		/// <inheritdoc />
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Key events bubble up from children. Forwarding only while the card itself holds
			// focus keeps Enter or Space in a nested control from clicking the card.
			if (IsFocused)
				base.OnKeyDown(e);
		}

		/// <inheritdoc />
		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (IsFocused)
				base.OnKeyUp(e);
		}

		/// <summary>
		/// Keeps logical children in step when a presenter swaps its child, for example when Header
		/// changes from text to a control. The old child leaves before the new one joins.
		/// </summary>
		private void OnPresenterPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
		{
			if (e.Property == ContentPresenter.ChildProperty)
			{
				if (e.OldValue is ILogical oldLogical)
					LogicalChildren.Remove(oldLogical);
				if (e.NewValue is ILogical newLogical)
					LogicalChildren.Add(newLogical);
			}
		}

		/// <inheritdoc />
		protected override void OnSizeChanged(SizeChangedEventArgs e)
		{
			base.OnSizeChanged(e);

			// This only has an effect while IsWrapped is unset; an explicit value survives the
			// resize.
			CoerceValue(IsWrappedProperty);
		}

		/// <summary>
		/// Gets or sets the width threshold below which the card content will wrap.
		/// </summary>
		public double WrapThreshold
		{
			get => GetValue(WrapThresholdProperty);
			set => SetValue(WrapThresholdProperty, value);
		}

		private void UpdatePseudoClasses()
		{
			// An IsWrapped value that is still null counts as not wrapped.
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":wrapped", IsWrapped.GetValueOrDefault());
		}
	}
}
