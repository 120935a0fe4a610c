using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	
	/// <summary>
	/// Represents a toggle button.
	/// </summary>
	[PseudoClasses(":checked", ":unchecked")]
	public class BarToggleButton : BarButton {
		
		/// <summary>
		/// Identifies the <see cref="IsChecked"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsCheckedProperty = BarControlService.IsCheckedProperty.AddOwner<BarToggleButton>();
		
		/// <summary>
		/// Identifies the <see cref="IsCheckedChanged"/> routed event.
		/// </summary>
		public static readonly RoutedEvent<RoutedEventArgs> IsCheckedChangedEvent = RoutedEvent.Register<BarToggleButton, RoutedEventArgs>("IsCheckedChanged", RoutingStrategies.Bubble);
		
		/// <summary>
		/// Occurs when the <see cref="IsChecked"/> property is changed.
		/// </summary>
		public event EventHandler<RoutedEventArgs> IsCheckedChanged {
			add => AddHandler(IsCheckedChangedEvent, value);
			remove => RemoveHandler(IsCheckedChangedEvent, value);
		}
		
		/// <summary>
		/// Initializes static members of the <see cref="BarToggleButton"/> class.
		/// </summary>
		static BarToggleButton() {
			// The class handler runs for every instance. Pseudo-classes are updated before the
			// event is raised, so IsCheckedChanged handlers already see the matching
			// :checked/:unchecked state.
			IsCheckedProperty.Changed.AddClassHandler<BarToggleButton>((x, e) => x.OnIsCheckedAvaloniaPropertyChanged());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarToggleButton"/> class.
		/// </summary>
		public BarToggleButton() {
			// The changed handler does not fire for the default value, so the pseudo-classes for
			// the initial state are set here.
			UpdatePseudoClasses();
		}

		private void OnIsCheckedAvaloniaPropertyChanged() {
			UpdatePseudoClasses();
			OnIsCheckedChanged();
		}
		
		private void UpdatePseudoClasses() {
			bool isChecked = IsChecked;
			PseudoClasses.SetWorkaround(":checked", isChecked);
			PseudoClasses.SetWorkaround(":unchecked", !isChecked);
		}
		
		/// <summary>
		/// Indicates whether the toggle button is checked.
		/// </summary>
		public bool IsChecked {
			get => GetValue(IsCheckedProperty);
			set => SetValue(IsCheckedProperty, value);
		}
		
		/// <inheritdoc />
		protected override void OnClick() {
			// Toggling before the base click means Click handlers see the new checked state.
			Toggle();
			base.OnClick();
		}
		
		/// <inheritdoc />
		protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.BarToggleButtonAutomationPeer(this);
		
		/// <summary>
		/// Raises the <see cref="IsCheckedChanged"/> routed event.
		/// </summary>
		protected virtual void OnIsCheckedChanged() {
			RaiseEvent(new RoutedEventArgs(IsCheckedChangedEvent, this));
		}
		
		/// <inheritdoc />
		protected override Type StyleKeyOverride => typeof(BarButton);

		/// <summary>
		/// Toggles the checked state of this button.
		/// </summary>
		protected internal virtual void Toggle() {
			bool newValue;
			if (IsChecked)
				newValue = false;
			else
				newValue = true;
			// SetCurrentValue changes the value without replacing an existing binding or style
			// setter on IsChecked.
			SetCurrentValue(IsCheckedProperty, newValue);
		}

	}

}
