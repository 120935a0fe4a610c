using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{

	/// <summary>
	/// Represents a button with a split that performs an opening action when clicked.
	/// </summary>
	public class BarSplitButton : BarPopupButton
	{

		#region Dependency Properties

		/// <summary>Identifies the <see cref="PopupIndicatorMargin"/> dependency property.</summary>
		public static readonly StyledProperty<Thickness> PopupIndicatorMarginProperty = AvaloniaProperty.Register<BarSplitButton, Thickness>(nameof(PopupIndicatorMargin));

		#endregion

		#region Routed Events

		/// <summary>
		/// Occurs when the element has been clicked.
		/// </summary>
		public event EventHandler<RoutedEventArgs> Click {
			add => AddHandler(ClickEvent, value);
			remove => RemoveHandler(ClickEvent, value);
		}

		/// <summary>Identifies the <see cref="ClickEvent"/> routed event.</summary>
		public static readonly RoutedEvent<RoutedEventArgs> ClickEvent = RoutedEvent.Register<BarSplitButton, RoutedEventArgs>(nameof(Click), RoutingStrategies.Bubble);

		#endregion

		/// <summary>
		/// Raises an external <see cref="Click"/> event directly.
		/// </summary>
		/// <remarks>This is used by automation providers to simulate a user clicking the button.</remarks>
		internal void RaiseClickEvent()
			=> OnClick();

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass)<br/>
		/// call <see cref="ButtonBase.OnClick"/>. In simplest terms, this means the method is called whenever the button is clicked.
		/// </summary>
		protected override void OnClick() {
			// When the command cannot execute, neither the Click event nor the command runs, and
			// focus is not moved.
			if (this.CanEffectivelyExecute) {
				var e = new RoutedEventArgs(ClickEvent, this);

				RaiseEvent(e);

				// A Click handler that marks the event handled stops Command from running;
				// otherwise Handled records the result of invoking the command.
				if (!e.Handled)
					e.Handled = CommandHelper.Invoke(Command, CommandParameter, CommandOperation.Execute);

				// This runs whether or not the command ran, and returns focus to the main focus
				// scope after every effective click.
				BarsFocusManager.RestoreFocusToMainFocusScope(this);
			}
		}

		/// <summary>
		/// An object that is equivalent to the current object but derived from <see cref="AutomationPeer"/> deriving<br/>
		/// class appropriate for automation.
		/// </summary>
		/// <returns>The class-specific subclass of <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new Automation.Peers.BarSplitButtonAutomationPeer(this);

		/// <summary>
		/// Gets or sets the popup indicator margin.
		/// </summary>
		public Thickness PopupIndicatorMargin {
			get => GetValue(PopupIndicatorMarginProperty);
			set => SetValue(PopupIndicatorMarginProperty, value);
		}

		/// <summary>
		/// Updates the enabled properties.
		/// </summary>
		protected override void UpdateEnabledProperties() {
			if (Command != null)
				CanEffectivelyExecute = CommandHelper.CanExecute(Command, CommandParameter);
			else
				CanEffectivelyExecute = true;

			// Without its own opening command, the popup follows the main command's availability,
			// so a disabled Command also blocks opening the popup.
			if (PopupOpeningCommand != null)
				CanEffectivelyOpenPopup = CommandHelper.CanExecute(PopupOpeningCommand, CommandParameter);
			else
				CanEffectivelyOpenPopup = CanEffectivelyExecute;
		}
	}

}
