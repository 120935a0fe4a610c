using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>Wraps non-BarMenuItem containers when used within <see cref="BarMenu"/> controls.</summary>
	[ToolboxItem(false)]
	public class BarMenuControlWrapper : MenuItem
	{
		/// <summary>Provides custom static constructor processing.</summary>
		static BarMenuControlWrapper()
		{
			// Marking the wrapper itself as a menu control means WrapContainer and WrapItem return
			// it unchanged and the presenter uses it as its own container, so it is never wrapped
			// twice.
			BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuControlWrapper>(true);
			// Keeps the menu open when the hosted control is clicked.
			MenuItem.StaysOpenOnClickProperty.OverrideDefaultValue<BarMenuControlWrapper>(true);
		}

		/// <summary>
		/// Wraps the provided container if necessary.
		/// </summary>
		/// <param name="container">The container to wrap.</param>
		internal static Control WrapContainer(Control container)
		{
			if ((container is not null) && !BarControlService.GetIsMenuControl(container))
			{
				return new BarMenuControlWrapper()
				{
					Header = container,
				};
			}
			return container;
		}

		/// <summary>
		/// Wraps the item if necessary.
		/// </summary>
		/// <param name="item">The item to wrap.</param>
		internal static Control? WrapItem(object item)
		{
			if (item is Control container && (container is not null) && !BarControlService.GetIsMenuControl(container))
				return new BarMenuControlWrapper() { Header = container };
			// Null for non-controls and for controls already marked as menu controls, so the
			// caller falls back to its other ways of creating a container.
			return null;
		}

		/// <summary>Called to create the <see cref="AutomationPeer"/> associated with this <see cref="BarMenuControlWrapper"/>.</summary>
		protected override AutomationPeer OnCreateAutomationPeer() => new BarMenuControlWrapperAutomationPeer(this);

		/// <summary>Returns a string representation of this <see cref="BarMenuControlWrapper"/> instance.</summary>
		/// <returns>A System.String containing a short description of this ribbon control wrapper.</returns>
		public override string ToString() => $"{GetType().FullName}[Header='{Header}']";
	}
}
