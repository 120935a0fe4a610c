namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>What a dock host holds (the floating kinds first).</summary>
public enum DockHostLayoutKind
{
	/// <summary>A single floating tool container.</summary>
	FloatingTool,
	/// <summary>Floating tool windows in several containers.</summary>
	FloatingWindow,
	/// <summary>Floating documents in a workspace.</summary>
	FloatingDocument,
	/// <summary>Floating without a title bar of its own.</summary>
	Floating,
	/// <summary>Nothing.</summary>
	Empty,
	/// <summary>A split of containers.</summary>
	CellPanel,
	/// <summary>A single container.</summary>
	TabGroup,
	/// <summary>A workspace.</summary>
	Workspace,
	/// <summary>Tabbed documents.</summary>
	Tabbed,
	/// <summary>Tabbed documents only.</summary>
	TrueTabbed,

	/// <summary>Same as <see cref="FloatingTool"/>.</summary>
	FloatingToolWindow = FloatingTool,

	/// <summary>Same as <see cref="FloatingDocument"/>.</summary>
	FloatingWorkspace = FloatingDocument,
}
