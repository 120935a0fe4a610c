using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

#pragma warning disable 1591 // Ignore missing XML comments

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="DockGuideBase"/> types to UI Automation.
	/// </summary>
	public class DockGuideBaseAutomationPeer : ContentControlAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DockGuideBaseAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner <see cref="DockGuideBase"/>.</param>
		public DockGuideBaseAutomationPeer(DockGuideBase owner)
			: base(owner)
		{
		}
	
		/// <summary>
		/// Gets the control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The control type.</returns>
		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Custom;
		}
	
		/// <summary>
		/// Gets the identifier for the current <see cref="DockGuideBase"/>.
		/// </summary>
		/// <returns>The identifier.</returns>
		protected override string? GetAutomationIdCore()
		{
			var result = "DockGuide";
			// When the owner is not a DockGuideBase, the id stays the bare "DockGuide".
			var dockGuideBase = this.Owner as DockGuideBase;
			
			// Identify by `Dock`
			if (dockGuideBase != null)
			{
				// Any Side value other than the four edges maps to "Center", so a value outside
				// Left, Right, Top and Bottom still yields an id.
				var sidePart = dockGuideBase.Side switch
				{
					Dock.Left => "Left",
					Dock.Right => "Right",
					Dock.Top => "Top",
					Dock.Bottom => "Bottom",
					_ => "Center",
				};

				// For example, an inner left guide targeting a TabbedMdiContainer gives
				// "DockGuideInnerLeftMdi", and an outer top guide gives "DockGuideOuterTop".
				result += $"{(dockGuideBase.IsInner ? "Inner" : "Outer")}{sidePart}";
				if (dockGuideBase.Target is TabbedMdiContainer || dockGuideBase.Target is Internal.DockTabGroup)
					result += "Mdi";
			}
			
			return result;
		}
	
		/// <summary>
		/// Gets the class name for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The class name.</returns>
		protected override string GetClassNameCore()
		{
			return Owner.GetType().Name;
		}
	
		/// <summary>
		/// Gets the string that describes the localized control type for the element that is associated with the UI Automation peer.
		/// </summary>
		/// <returns>The localized control type.</returns>
		protected override string GetLocalizedControlTypeCore()
		{
			var result = "dock guide";
			var dockGuideBase = this.Owner as DockGuideBase;
			
			// Describe by `Dock`
			if (dockGuideBase != null)
			{
				var sidePart = dockGuideBase.Side switch
				{
					Dock.Left => "left",
					Dock.Right => "right",
					Dock.Top => "top",
					Dock.Bottom => "bottom",
					_ => "center",
				};
			
				// The surrounding spaces keep the words apart, e.g. "dock guide inner left in
				// mdi".
				result += $"{(dockGuideBase.IsInner ? " inner " : " outer ")}{sidePart}";
				if (dockGuideBase.Target is TabbedMdiContainer || dockGuideBase.Target is Internal.DockTabGroup)
					result += " in mdi";
			}

			return result;
		}
	}
}
