using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// A classic MDI host. Written minimally here: it lists its documents but places none (documents go to a
/// <see cref="TabbedMdiHost"/>); the classic window area comes with a later issue.
/// </summary>
public class StandardMdiHost : TemplatedControl, DockTabGroup
{
	private readonly ObservableCollection<DockingWindow> windows = new();

	/// <summary>The documents.</summary>
	public IEnumerable<DockingWindow> Windows => this.windows;

	/// <inheritdoc />
	public DockHost DockHost { get; set; }

	/// <inheritdoc />
	public DockingWindow PrimaryWindow => this.windows.OrderByDescending(x => x.LastActiveDateTime).FirstOrDefault();

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => [];

	/// <inheritdoc />
	public bool RestoreToDefaultLocation(DockingWindow window) => false;

	/// <inheritdoc />
	public void NotifyDockHostInvalidated() { }

	/// <inheritdoc />
	public void BringToFront(DockingWindow window) { }

	/// <inheritdoc />
	public void Remove(DockingWindow window, bool leaveBreadcrumb) => this.windows.Remove(window);

	/// <inheritdoc />
	public void AddRange(IEnumerable<DockingWindow> windows) { }

	/// <inheritdoc />
	public object CloneForFloatingDockHost() => new StandardMdiHost();

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardMdiHostAutomationPeer(this);
}
