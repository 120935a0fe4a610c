using System;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents options for creating <see cref="UserPromptWindow" /> objects.
/// </summary>
public class UserPromptWindowOptions
{
	/// <summary>
	/// Gets or sets whether the window allows resizes.
	/// </summary>
	public bool? CanResize { get; set; }

	/// <summary>
	/// Gets or sets the <see cref="ChromedDecorations" /> type.
	/// </summary>
	public ChromedDecorations? ChromedDecorations { get; set; }

	/// <summary>
	/// Gets or sets an action that will be invoked when the window has been created, but before it is shown.
	/// </summary>
	public Action<UserPromptWindow>? InitializeAction { get; set; }

	/// <summary>
	/// Gets or sets the <see cref="Window" /> owner.
	/// </summary>
	public Window? Owner { get; set; }

	/// <summary>
	/// Gets or sets the window title.
	/// </summary>
	public string? Title { get; set; }
}
