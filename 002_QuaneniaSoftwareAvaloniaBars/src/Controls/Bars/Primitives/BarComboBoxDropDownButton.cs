using System;
using System.Collections.Specialized;
using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Automation.Peers;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>
	/// Represents the drop-down button housed within a <see cref="BarComboBox"/>.
	/// </summary>
	[ToolboxItem(false)]
	public class BarComboBoxDropDownButton : BarPopupButtonBase {
		/// <summary>
		/// Held weakly so the cached container never keeps a removed gallery alive.
		/// </summary>
		private WeakReference firstGalleryRef;
		private bool isClosingViaCombo;

		/// <summary>
		/// Initializes a new instance of the <see cref="BarComboBoxDropDownButton"/> class.
		/// </summary>
		public BarComboBoxDropDownButton() {
			// Any change to the items can replace the first container, so the cached gallery is
			// cleared.
			this.Items.CollectionChanged += this.Items_CollectionChanged;
		}

		/// <summary>
		/// Returns a value indicating if the text box is read-only and only allows the selection of items or using key strokes to select the item.
		/// </summary>
		private bool IsTextBoxReadOnly {
			get {
				BarComboBox comboBox = this.TryGetTemplatedParent();
				// A missing or non-editable combo box counts as read-only, so pointer focus uses
				// the base behavior.
				if (comboBox == null || !comboBox.IsEditable) return true;

				return comboBox.IsReadOnly;
			}
		}

		internal BarMenuGallery FirstGallery {
			get {
				if (this.firstGalleryRef != null) {
					// A collected target is dropped, and the gallery is looked up again from the
					// container at index 0.
					if (this.firstGalleryRef.IsAlive) return this.firstGalleryRef.Target as BarMenuGallery;

					this.firstGalleryRef = null;
				}

				if (this.Items.Count > 0) {
					var gallery = this.ContainerFromIndex(0) as BarMenuGallery;
					if (gallery != null) {
						this.FirstGallery = gallery;
						return gallery;
					}
				}

				return null;
			}
			private set => this.firstGalleryRef = value == null ? null : new WeakReference(value);
		}

		/// <summary>
		/// Updates the value of the <see cref="BarPopupButtonBase.ItemsSource"/> property.
		/// </summary>
		private void UpdateItemsSource() => this.ItemsSource = this.TryGetTemplatedParent()?.MenuItemsSource;

		/// <summary>
		/// Clears the <see cref="FirstGallery"/> property.
		/// </summary>
		private void ResetFirstGallery() => this.FirstGallery = null;

		internal void InvokeKeyTip(KeyTipInvokedEventArgs e) {
			this.WasPopupOpenedWithKeyboard = true;

			this.Open();

			e.Handled = true;
			e.TargetScope = this.Popup?.Child;
			// When the key tip scope is popped, the popup closes and focus returns to the combo
			// box.
			e.PopScopeAction = new Action(this.CloseAndFocusComboBox);
		}

		/// <summary>
		/// Closes the popup and moves focus back to the templated parent <see cref="BarComboBox"/>.
		/// </summary>
		private void CloseAndFocusComboBox() {
			this.Close();

			var comboBox = this.TryGetTemplatedParent();
			if (comboBox != null) comboBox.Focus(NavigationMethod.Tab);
		}

		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => this.ResetFirstGallery();

		/// <summary>
		/// Gets a reference to the templated parent <see cref="BarComboBox"/> control.
		/// </summary>
		private BarComboBox TryGetTemplatedParent() => this.TemplatedParent as BarComboBox;

		#region Properties

		/// <summary>
		/// Gets the maximum height for the popup.
		/// </summary>
		protected override double MaxPopupHeight => this.TryGetTemplatedParent()?.MaxPopupHeight ?? base.MaxPopupHeight;

		/// <summary>
		/// Gets the minimum width for the popup.
		/// </summary>
		protected override double MinPopupWidth {
			get {
				BarComboBox comboBox = this.TryGetTemplatedParent();
				// Makes the popup at least as wide as the whole combo box, not just this button.
				return comboBox != null ? comboBox.Bounds.Width : base.MinPopupWidth;
			}
		}

		#endregion

		#region OnClosed

		/// <summary>
		/// Called before the <see cref="Popup.Closed"/> event occurs.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnClosed(RoutedEventArgs e) {
			// Re-entrancy guard: if syncing the combo box's popup state leads back here, the
			// nested call returns early and only the outer call runs base.OnClosed.
			if (this.isClosingViaCombo) return;

			try {
				this.isClosingViaCombo = true;

				BarComboBox comboBox = this.TryGetTemplatedParent();
				if (comboBox != null) {
					comboBox.Focus(NavigationMethod.Pointer);
					// SetCurrentValue changes the value without replacing any binding set on
					// IsPopupOpen.
					comboBox.SetCurrentValue(BarComboBox.IsPopupOpenProperty, false);
				}
			}
			finally {
				this.isClosingViaCombo = false;
			}

			base.OnClosed(e);
		}

		#endregion

		/// <summary>
		/// Creates the <see cref="AutomationPeer"/> associated with this control.
		/// </summary>
		/// <returns>The created <see cref="AutomationPeer"/>.</returns>
		protected override AutomationPeer OnCreateAutomationPeer() => new BarComboBoxDropDownButtonAutomationPeer(this);

		/// <summary>
		/// Called when the <see cref="Popup"/> is opened.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void OnOpened(RoutedEventArgs e) {
			// Same guard as in OnClosed, so that setting IsPopupOpen on the combo box cannot
			// recurse into this method.
			if (this.isClosingViaCombo) return;

			try {
				this.isClosingViaCombo = true;

				BarComboBox comboBox = this.TryGetTemplatedParent();
				if (comboBox != null) comboBox.IsPopupOpen = true;
			}
			finally {
				this.isClosingViaCombo = false;
			}

			base.OnOpened(e);

			BarComboBox comboBox2 = this.TryGetTemplatedParent();
			if (comboBox2 == null || !comboBox2.IsEditable) return;

			// Only editable combo boxes highlight the item matching the current text when the
			// popup opens.
			comboBox2.HighlightItemFromTextAndPerformCompletion(null);
		}

		/// <summary>
		/// Called when the pointer is pressed over the button and the popup state is toggled.
		/// </summary>
		/// <returns>
		///     <see langword="true"/> if the <see cref="Popup"/> has keyboard focus at the end of the method; otherwise, <see langword="false"/>.
		/// </returns>
		protected override bool SetFocusForPopupTogglePointerPressed() {
			if (IsTextBoxReadOnly) return base.SetFocusForPopupTogglePointerPressed();

			BarComboBox comboBox = this.TryGetTemplatedParent();
			if (comboBox == null) return false;

			EmbeddedTextBox textBox = comboBox.TextBox;
			// Editable combo boxes keep focus in the text box so typing can continue; this returns
			// false when there is no text box.
			return textBox != null ? textBox.Focus(NavigationMethod.Unspecified) : false;
		}

		/// <summary>
		/// Updates the popup placement.
		/// </summary>
		protected override void UpdatePopupPlacement() {
			// Refreshes the items source first so the popup shows the combo box's current menu
			// items.
			this.UpdateItemsSource();

			base.UpdatePopupPlacement();

			BarComboBox comboBox = this.TryGetTemplatedParent();
			Popup popup;
			if (comboBox == null || (popup = this.Popup) == null)
				return;
			// Set after the base call so the popup opens below the whole combo box instead of
			// using the base placement.
			popup.PlacementTarget = comboBox;
			popup.Placement = PlacementMode.Bottom;
		}
	}
}
