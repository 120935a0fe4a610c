namespace QuaneniaSoftware.Properties.Docking;

/// <summary>The names of the Docking strings.</summary>
public enum SRName
{
	/// <summary>The tooltip of a tool container's close button ({0}: the key gesture).</summary>
	UIToolWindowContainerCloseButtonText,

	/// <summary>The tooltip of a tool container's options button ({0}: the key gesture).</summary>
	UIToolWindowContainerOptionsButtonText,
}
