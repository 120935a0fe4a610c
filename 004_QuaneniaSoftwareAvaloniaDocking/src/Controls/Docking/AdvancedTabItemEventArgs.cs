using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides event arguments for an event that involves an <see cref="AdvancedTabItem"/> within a <see cref="AdvancedTabStrip"/> control.
/// </summary>
public class AdvancedTabItemEventArgs : CancelRoutedEventArgs {

	/// <summary>
	/// Gets the <see cref="AdvancedTabItem"/> instance.
	/// </summary>
	public AdvancedTabItem TabItem { get; init; }

}
