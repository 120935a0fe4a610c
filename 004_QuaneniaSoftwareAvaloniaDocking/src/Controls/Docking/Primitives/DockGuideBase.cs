using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>One dock guide button: dropping on it docks to its target at its side (or attaches when it has none).</summary>
public class DockGuideBase : ContentControl
{
	/// <summary>Initializes a guide.</summary>
	protected DockGuideBase(Dock? side, bool isInner)
	{
		// A null side marks the center guide, which attaches; the parameterless constructor leaves
		// Side null and IsInner false.
		this.Side = side;
		this.IsInner = isInner;
	}

	/// <summary>Initializes a center guide.</summary>
	public DockGuideBase() { }

	/// <summary>The side the guide docks to; null for the center (attach).</summary>
	public Dock? Side { get; set; }

	/// <summary>Whether the guide is an inner one (of the cross).</summary>
	public bool IsInner { get; set; }

	/// <summary>Whether the guide is selected (under the pointer).</summary>
	public bool IsSelected
	{
		// Selection lives only in the "selected" style class, so themes style it directly and no
		// separate field can disagree with it.
		get => this.Classes.Contains("selected");
		set => this.Classes.Set("selected", value);
	}

	/// <summary>The target.</summary>
	internal DockGuide Target { get; set; }

	/// <summary>Returns the key for the point inside the guide.</summary>
	internal DockGuideKey GetGuideKey(Point point) => new DockGuideKey(this, this.Target, this.Side);

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new DockGuideBaseAutomationPeer(this);
}
