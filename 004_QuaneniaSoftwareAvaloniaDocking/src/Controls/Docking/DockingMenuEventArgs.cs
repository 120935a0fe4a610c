using Avalonia.Controls;

#pragma warning disable 1591

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking
{
	/// <summary>
	/// Provides event arguments for a <see cref="DockingWindow"/> <see cref="DockingWindow.BuildMenu"/> event.
	/// </summary>
	public class DockingMenuEventArgs : DockingWindowEventArgs
	{
		private MenuFlyout fMenu;
		private readonly DockingMenuKind fKind;
		/// <summary>
		/// One static slot shared by all instances and threads. This class never sets or clears it,
		/// so it holds whatever was last assigned, or null.
		/// </summary>
		internal static DockingMenuEventArgs Current;

		/// <summary>
		/// Initializes a new instance of the <see cref="DockingMenuEventArgs"/> class.
		/// </summary>
		/// <param name="kind">Kind</param>
		public DockingMenuEventArgs(DockingMenuKind kind)
		{
			this.fKind = kind;
		}

		/// <summary>
		/// Gets or sets the context menu.
		/// </summary>
		/// <value>The context menu.</value>
		public MenuFlyout Menu
		{
			get => this.fMenu;
			// No null check, so a handler may replace or clear the menu.
			set => this.fMenu = value;
		}

		/// <summary>
		/// Gets the kind of menu.
		/// </summary>
		/// <value>The kind of menu.</value>
		public DockingMenuKind Kind => this.fKind;

		internal static bool IsCurrentNull() => Current == null;

		internal static DockingMenuEventArgs GetCurrent() => Current;
	}
}
