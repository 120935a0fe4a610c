namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>The alignment of context content in a title bar.</summary>
public enum ContextContentAlignment
{
	/// <summary>After the title, at the far end.</summary>
	Far,
	/// <summary>Right after the title.</summary>
	Near,
}
