using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Metadata;
using Avalonia.Interactivity;
using Avalonia.Styling;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{

	/// <summary>
	/// Represents a button with a split that toggles an option and performs an opening action when clicked.
	/// </summary>
	[PseudoClasses(":checked", ":unchecked")]
	public class BarSplitToggleButton : BarSplitButton
	{

		#region Dependency Properties

		/// <summary>Identifies the <see cref="IsChecked"/> dependency property.</summary>
		public static readonly StyledProperty<bool> IsCheckedProperty = BarControlService.IsCheckedProperty.AddOwner<BarSplitToggleButton>();

		#endregion

		#region Routed Events

		/// <summary>
		/// Occurs when the value of <see cref="IsChecked"/> changes.
		/// </summary>
		public event EventHandler<RoutedEventArgs> IsCheckedChanged {
			add => AddHandler(IsCheckedChangedEvent, value);
			remove => RemoveHandler(IsCheckedChangedEvent, value);
		}

		/// <summary>Identifies the <see cref="IsCheckedChangedEvent"/> routed event.</summary>
		public static readonly RoutedEvent<RoutedEventArgs> IsCheckedChangedEvent = RoutedEvent.Register<BarSplitToggleButton, RoutedEventArgs>(nameof(IsCheckedChanged), RoutingStrategies.Bubble);

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BarSplitToggleButton"/> class.
		/// </summary>
		public BarSplitToggleButton() {
			// This sets :checked or :unchecked from the initial IsChecked, because the class
			// handler only runs when the value changes.
			UpdatePseudoClasses();
		}

		#endregion

		/// <summary>
		/// Called when the value of <see cref="IsChecked"/> changes.
		/// </summary>
		private void OnIsCheckedPropertyChanged() {
			// Update pseudo-classes
			UpdatePseudoClasses();

			// Call the event
			OnIsCheckedChanged();
		}

		/// <summary>
		/// Updates the pseudo-classes.
		/// </summary>
		private void UpdatePseudoClasses() {
			// Update the pseudo-classes
			var isChecked = IsChecked;
			// Exactly one of :checked and :unchecked is set at any time, so styles can target
			// either state.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":checked", isChecked);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":unchecked", !isChecked);
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the button is checked.
		/// </summary>
		public bool IsChecked {
			get => GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}

		/// <summary>
		/// Called when the primary control is clicked.
		/// </summary>
		protected override void OnClick() {
			// Toggle runs before base.OnClick, so Click handlers and the command see the new
			// IsChecked. It runs even when the base skips Click because the command cannot
			// execute.
			Toggle();
			base.OnClick();
		}

		/// <summary>
		/// Called to create the automation peer.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new Avalonia.Controls.Bars.Automation.Peers.BarSplitToggleButtonAutomationPeer(this);

		/// <summary>
		/// Called when the value of <see cref="IsChecked"/> changes.
		/// </summary>
		protected virtual void OnIsCheckedChanged()
			=> RaiseEvent(new RoutedEventArgs(IsCheckedChangedEvent, this));

		/// <summary>
		/// Called to retrieve the style key.
		/// </summary>
		protected override Type StyleKeyOverride
			=> typeof(BarSplitButton);

		/// <summary>
		/// Called to toggle the value of <see cref="IsChecked"/>.
		/// </summary>
		protected internal virtual void Toggle()
			=> SetCurrentValue(IsCheckedProperty, IsChecked ? false : true);

		#region Class Initializer

		static BarSplitToggleButton() {
			// The handler fires for every IsChecked change, from bindings as well as from Toggle.
			// It updates the pseudo-classes before IsCheckedChanged is raised.
			IsCheckedProperty.Changed.AddClassHandler<BarSplitToggleButton>(static (x, e) => x.OnIsCheckedPropertyChanged());
		}

		#endregion
	}

}
