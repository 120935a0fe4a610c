using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>A tool window: docked in tool containers around the workspace, or auto-hidden, or floating.</summary>
public class ToolWindow : DockingWindow
{
	/// <summary>
	/// Both commands are created on first read and cached.
	/// </summary>
	private DelegateCommand<object> autoHideCommand;
	private DelegateCommand<object> dockCommand;
	/// <summary>
	/// The last side computed while the container was visible and measured; returned whenever the
	/// side cannot be measured now.
	/// </summary>
	private Dock? lastDockSide;

	/// <summary>Initializes a new instance of the <see cref="ToolWindow"/> class.</summary>
	public ToolWindow() : base(DockingWindowState.Docked) { }

	/// <summary>Identifies the <see cref="HasTitleBarResolved"/> property.</summary>
	public static readonly StyledProperty<bool> HasTitleBarResolvedProperty = AvaloniaProperty.Register<ToolWindow, bool>(nameof(HasTitleBarResolved), true);

	/// <summary>Whether the window's container shows a title bar while the window is selected.</summary>
	public bool HasTitleBarResolved => this.GetValue(HasTitleBarResolvedProperty);

	/// <summary>Identifies the <see cref="ToolWindowContainerTabContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate> ToolWindowContainerTabContextContentTemplateProperty = AvaloniaProperty.Register<ToolWindow, IDataTemplate>(nameof(ToolWindowContainerTabContextContentTemplate));

	/// <summary>The template of the context content of the window's tab.</summary>
	public IDataTemplate ToolWindowContainerTabContextContentTemplate
	{
		get => this.GetValue(ToolWindowContainerTabContextContentTemplateProperty);
		set => this.SetValue(ToolWindowContainerTabContextContentTemplateProperty, value);
	}

	/// <summary>Auto-hides the window.</summary>
	public ICommand AutoHideCommand => this.autoHideCommand ??= new(_ => this.DockSite?.GetLayoutManager().AutoHideTool(this, null), _ => this.CanAutoHideResolved && this.DockSite is not null);

	/// <summary>Docks the window back to its last docked place.</summary>
	public ICommand DockCommand => this.dockCommand ??= new(_ => this.DockSite?.GetLayoutManager().PlaceWindows([this], DockingWindowState.Docked, null), _ => this.CanDockResolved && this.DockSite is not null);

	/// <summary>Whether the window can auto-hide.</summary>
	public bool CanAutoHideResolved => true;

	/// <summary>Whether the window's container shows the options button while the window is selected.</summary>
	public bool HasOptionsButtonResolved => true;

	/// <summary>The size of the window's auto-hide popup.</summary>
	public Size ContainerAutoHideSize { get; set; } = new Size(250, 250);

	/// <summary>The side the window docks to by default.</summary>
	public Dock DefaultDockSide { get; set; } = Dock.Right;

	/// <summary>The parent tool container.</summary>
	internal ToolWindowContainer ParentToolWindowContainer => this.ParentContainer as ToolWindowContainer;

	/// <summary>Returns the side the window is on now: the auto-hide side, or the side of the dock host it is docked nearest to.</summary>
	public Dock? GetCurrentSide()
	{
		var container = this.ParentToolWindowContainer;
		var dockHost = container?.DockHost;
		if (container is null || dockHost is null)
			return null;

		// An auto-hidden container reports the host's auto-hide side without any geometry.
		if (container.State == DockingWindowState.AutoHide)
			return dockHost.GetAutoHideSide(container);

		// A hidden container, an unmeasured host or a missing transform falls back to the last
		// known side.
		if (!container.IsVisible || dockHost.Bounds.Width <= 0 || container.TransformToVisual(dockHost) is not { } transform)
			return this.lastDockSide;

		var bounds = new Rect(container.Bounds.Size).TransformToAABB(transform);
		var size = dockHost.Bounds.Size;
		// Distances to the left, top, right and bottom edges of the host; the nearest wins, ties
		// going to the earlier one. Example: host 1000x600, container at (750,100) sized 250x400
		// gives 750, 100, 0, 100, so Right.
		var distances = new[] { bounds.Left, bounds.Top, size.Width - bounds.Right, size.Height - bounds.Bottom };
		var best = 0;
		for (var i = 1; i < 4; i++)
		{
			if (distances[i] < distances[best])
				best = i;
		}

		return this.lastDockSide = best switch { 0 => Dock.Left, 1 => Dock.Top, 2 => Dock.Right, _ => Dock.Bottom };
	}

	/// <summary>Returns the last docked side.</summary>
	internal Dock? GetCurrentOrLastDockSide() => this.GetCurrentSide() ?? this.lastDockSide;

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new ToolWindowAutomationPeer(this);
}
