using System;
using Avalonia.Controls;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a text box inside another control (e.g. an editable combo box), which tells its owner after text was typed.
/// </summary>
public class EmbeddedTextBox : TextBox
{
	/// <summary>
	/// Occurs after typed text has been inserted.
	/// </summary>
	public event EventHandler<TextInputEventArgs>? PostTextInput;

	/// <inheritdoc/>
	protected override Type StyleKeyOverride => typeof(TextBox);

	/// <inheritdoc/>
	protected override void OnTextInput(TextInputEventArgs e)
	{
		base.OnTextInput(e);
		this.PostTextInput?.Invoke(this, e);
	}
}
