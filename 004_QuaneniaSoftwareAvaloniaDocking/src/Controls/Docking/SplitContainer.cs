using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Lays out its children (containers, workspace, nested splits) side by side with splitters between them.
/// </summary>
public class SplitContainer : TemplatedControl, ContainerDockNode
{
	/// <summary>
	/// The children list is the source of truth; the template panel only mirrors it in its slot
	/// elements, so children added before templating are copied in once the panel arrives.
	/// </summary>
	private readonly global::Avalonia.Controls.Controls children = new();
	private DockHost assignedDockHost;
	private SplitContainerPanel panel;
	private Size? dockedSize;
	/// <summary>
	/// While set, removing a child split container keeps its assigned dock host, so a split that is
	/// only being moved or replaced can still resolve its host in between.
	/// </summary>
	private bool isTeardownSuppressed;

	/// <summary>Identifies the <see cref="Orientation"/> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<SplitContainer, Orientation>(nameof(Orientation), Orientation.Horizontal);

	/// <summary>Initializes a new instance of the <see cref="SplitContainer"/> class.</summary>
	public SplitContainer()
	{
		this.children.CollectionChanged += this.OnChildrenChanged;
	}

	/// <summary>The direction the children are laid out in.</summary>
	public Orientation Orientation
	{
		get => this.GetValue(OrientationProperty);
		set => this.SetValue(OrientationProperty, value);
	}

	/// <summary>The children.</summary>
	[Content]
	public IList<Control> Children => this.children;

	/// <summary>The panel of the template (null until templated).</summary>
	public SplitContainerPanel Panel
	{
		get => this.panel;
		private set
		{
			if (this.panel == value)
				return;

			// The old panel's slots are cleared before the switch so a control is never slotted in
			// two panels; the new panel is filled from the children in their current order.
			this.panel?.SlotElements.Clear();
			this.panel = value;
			this.panel?.SlotElements.AddRange(this.children);
		}
	}

	/// <summary>The dock site.</summary>
	public DockSite DockSite => this.DockHost?.DockSite;

	/// <inheritdoc />
	public DockHost DockHost => this.FindLogicalAncestorOfType<DockHost>() ?? this.assignedDockHost;

	/// <inheritdoc />
	public Size DockedSize
	{
		// Precedence: an explicit docked size, then the panel's desired size, then the children's
		// docked sizes. Example, horizontal, children 300x100 and 200x150: width 300+200 = 500,
		// height max(100, 150) = 150. With no counted children it is 200x200.
		get => this.dockedSize ?? this.panel?.CalculateDesiredSize() ?? this.CalculateSize(x => x.DockedSize, 200, Math.Max);
		set => this.dockedSize = value;
	}

	/// <inheritdoc />
	public Size MinSize => this.panel?.CalculateMinSize() ?? this.CalculateSize(x => x.MinSize, 0, Math.Max);

	/// <inheritdoc />
	public Size MaxSize => this.panel?.CalculateMaxSize() ?? new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <inheritdoc />
	public bool ContainsDockingWindows => this.children.OfType<ContainerDockNode>().Any(x => x.ContainsDockingWindows);

	/// <inheritdoc />
	public bool ContainsWorkspace => this.children.OfType<ContainerDockNode>().Any(x => x.ContainsWorkspace);

	/// <inheritdoc />
	IEnumerable<IDockNode> IDockNode.ChildNodes => this.children.OfType<IDockNode>().ToArray();

	/// <summary>
	/// Only children holding docking windows or the workspace count. Sizes add along the
	/// orientation and combine with the across function across it; with none counted the result is
	/// a square of the empty value.
	/// </summary>
	private Size CalculateSize(Func<ContainerDockNode, Size> size, double empty, Func<double, double, double> across)
	{
		var nodes = this.children.OfType<ContainerDockNode>().Where(x => x.ContainsDockingWindows || x.ContainsWorkspace).Select(size).ToArray();
		if (nodes.Length == 0)
			return new Size(empty, empty);

		return this.Orientation == Orientation.Horizontal
			? new Size(nodes.Sum(x => x.Width), nodes.Select(x => x.Height).Aggregate(across))
			: new Size(nodes.Select(x => x.Width).Aggregate(across), nodes.Sum(x => x.Height));
	}

	/// <summary>Assigns the dock host of a new split container.</summary>
	internal void SetDockHost(DockHost dockHost) => this.assignedDockHost = dockHost;

	/// <summary>Returns the nearest ancestor split container and its direct child that holds the control.</summary>
	internal static Tuple<SplitContainer, Control> FindSplitContainerAndChild(Control control)
	{
		// Walks up the parents until a split container whose own children list holds the current
		// control; a control slotted in a panel is matched through that panel's split container.
		for (var child = control; child is not null; child = child.Parent as Control)
		{
			// The splits of documents live inside their MDI host
			if (child.Parent is DockTabGroup)
				return null;

			var owner = (child.Parent as SplitContainerPanel)?.GetParentSplitContainer() ?? child.Parent as SplitContainer;
			if (owner is not null && owner.children.Contains(child))
				return Tuple.Create(owner, child);

			if (child.Parent is null)
			{
				// Not templated yet: look through the logical tree of the dock host
				var host = (child as ContainerDockNode)?.DockHost;
				var split = host is null ? null : DockTreeHelper.GetDescendantNodes<SplitContainer>(host, x => x.children.Contains(child)).FirstOrDefault()?.GetNode();
				return split is null ? null : Tuple.Create(split, child);
			}
		}

		return null;
	}

	/// <summary>Returns the position of the child for the drop preview: index, count and the nodes before and after it.</summary>
	internal Tuple<int, int, ContainerDockNode, ContainerDockNode> GetDockedChildPosition(Control child)
	{
		// The index counts docked children only, so empty children are skipped when picking
		// neighbours. A child not in that list gives index -1, the docked count, and two null
		// neighbours.
		var docked = this.children.Where(x => x is ContainerDockNode node && (node.ContainsDockingWindows || node.ContainsWorkspace)).ToList();
		var index = docked.IndexOf(child);
		return Tuple.Create(index, docked.Count,
			index > 0 ? docked[index - 1] as ContainerDockNode : null,
			index >= 0 && index < docked.Count - 1 ? docked[index + 1] as ContainerDockNode : null);
	}

	/// <summary>Replaces the child at the index.</summary>
	internal void ReplaceChild(int index, Control child)
	{
		try
		{
			// Suppression covers only the removal, so the outgoing split keeps its host; the
			// finally block resets the flag even if the removal throws, and the insert runs
			// unsuppressed.
			this.isTeardownSuppressed = true;
			this.children.RemoveAt(index);
		}
		finally
		{
			this.isTeardownSuppressed = false;
		}

		this.children.Insert(index, child);
	}

	/// <summary>Inserts a child at the index.</summary>
	internal void InsertChild(int index, Control child) => this.children.Insert(Math.Clamp(index, 0, this.children.Count), child);

	/// <summary>Suppresses the teardown of removed children while they are re-parented.</summary>
	internal void SetTeardownSuppressed(bool value) => this.isTeardownSuppressed = value;

	private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// A reset carries no item lists, so the panel is rebuilt wholesale from the children.
		if (e.Action == NotifyCollectionChangedAction.Reset)
		{
			if (this.panel is not null)
			{
				this.panel.SlotElements.Clear();
				this.panel.SlotElements.AddRange(this.children);
			}
		}
		else
		{
			if (e.OldItems is not null)
			{
				foreach (Control child in e.OldItems)
				{
					this.panel?.SlotElements.Remove(child);
					if (!this.isTeardownSuppressed && child is SplitContainer split)
						split.assignedDockHost = null;
				}
			}

			if (e.NewItems is not null)
			{
				var index = e.NewStartingIndex;
				foreach (Control child in e.NewItems)
				{
					// A control still slotted in another split's panel is first removed from that
					// split, so it sits in one place only; that removal raises the other split's
					// own change handler.
					if ((child.Parent as SplitContainerPanel)?.GetParentSplitContainer() is { } old && old != this)
						old.children.Remove(child);
					if (this.panel is not null)
						this.panel.SlotElements.Insert(Math.Clamp(index++, 0, this.panel.SlotElements.Count), child);
				}
			}
		}

		// The docked, min and max sizes derive from the children, so every change remeasures.
		this.InvalidateMeasure();
	}

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);
		// The panel's orientation is not bound to this control, so it is pushed here and again on
		// every change.
		this.Panel = e.NameScope.Find<SplitContainerPanel>("PART_Panel");
		if (this.panel is not null)
			this.panel.Orientation = this.Orientation;
	}

	/// <inheritdoc />
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);
		if (change.Property == OrientationProperty && this.panel is not null)
			this.panel.Orientation = this.Orientation;
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new SplitContainerAutomationPeer(this);
}
