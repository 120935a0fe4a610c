using System.Collections.Generic;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using Avalonia.Input;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls {
	/// <summary>
	/// Represents a <see cref="MenuFactory" /> that creates Bars visual components.
	/// </summary>
	public class BarsMenuFactory : MenuFactory {
		
		/// <summary>
		/// Creates a <see cref="MenuFlyout" /> instance.
		/// </summary>
		/// <returns>
		/// The <see cref="MenuFlyout" /> instance.
		/// </returns>
		protected override MenuFlyout CreateMenuFlyoutCore() {
			// Returns the Bars flyout type so menus built through this factory open as Bars
			// flyouts, not plain Avalonia ones.
			return new BarMenuFlyout();
		}
		
		/// <summary>
		/// Creates a <see cref="MenuItem" /> instance.
		/// </summary>
		/// <param name="options">
		/// The <see cref="MenuFactoryCreateMenuItemOptions" /> to consider when creating the <see cref="MenuItem" />.
		/// </param>
		/// <returns>
		/// The <see cref="MenuItem" /> instance.
		/// </returns>
		public override MenuItem CreateMenuItem(MenuFactoryCreateMenuItemOptions options) {
			// A null options argument is treated as all defaults rather than rejected.
			options ??= new MenuFactoryCreateMenuItemOptions();
			var name = options.Name;
			
			// A non-null IconTemplate turns Icon into a control through CreateIconControl; without
			// a template, the Icon object is used as the small icon as it stands.
			var menuItem = new BarMenuItem() {
				Name = name,
				Command = options.Command,
				CommandParameter = options.CommandParameter,
				Label = ResolveHeaderText(options.Text, options.AllowAccessKey),
				InputGesture = options.InputGesture,
				SmallIcon = (options.IconTemplate != null ? CreateIconControl(options.Icon, options.IconTemplate) : options.Icon),
			};
			
			// Key is set only for a non-blank name, so an empty or whitespace name leaves Key at
			// its default.
			if (!string.IsNullOrWhiteSpace(name))
				menuItem.Key = name;
			
			// A null IsChecked leaves both the check state and ToggleType at their defaults, so
			// the item is not made a toggle.
			if (options.IsChecked.HasValue) {
				menuItem.IsChecked = options.IsChecked.GetValueOrDefault();
				menuItem.ToggleType = options.ToggleType;
			}

			return menuItem;
		}
		
		/// <summary>
		/// Creates a <see cref="Separator" /> instance.
		/// </summary>
		/// <returns>
		/// The <see cref="Separator" /> instance.
		/// </returns>
		public override Separator CreateMenuSeparator() {
			return new BarMenuSeparator();
		}
		
	}
}
