/*
 * Extends tab item event arguments with drag state: the originating press event and screen point,
 * an offset, a completion callback and an arming flag.
 */
using System;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Input;

namespace QuaneniaSoftware.Internal;

internal class TabDragEventArgs : AdvancedTabItemEventArgs {

	internal PointerPressedEventArgs? PointerPressedArgs { get; set; }

	internal PixelPoint? PressPoint { get; set; }

	public Vector DragOffset { get; set; }

	public Action? CompletedCallback { get; set; }

	/// <summary>
	/// Starts as true for every new instance unless an initializer sets it otherwise.
	/// </summary>
	public bool IsArmed { get; set; } = true;

}
