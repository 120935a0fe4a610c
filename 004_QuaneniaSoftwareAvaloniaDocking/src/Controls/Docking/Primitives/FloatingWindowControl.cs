using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>A hosted floating window inside the dock site (a <see cref="WindowControl"/>).</summary>
public class FloatingWindowControl : WindowControl
{
	/// <summary>Initializes the window for its host.</summary>
	internal FloatingWindowControl(IFloatingWindowHost host)
	{
		this.Host = host;
	}

	/// <summary>The owner.</summary>
	internal IFloatingWindowHost Host { get; }

	/// <inheritdoc />
	protected override System.Type StyleKeyOverride => typeof(WindowControl);
}
