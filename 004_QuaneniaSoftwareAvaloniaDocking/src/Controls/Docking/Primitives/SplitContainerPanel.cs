using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using QuaneniaSoftware.Internal;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents an element that manages the layout of a series of <see cref="Control"/> objects within a <see cref="SplitContainer"/>.
/// </summary>
public class SplitContainerPanel : Panel, IOrientedElement
{
	/// <summary>
	/// Identifies the Orientation dependency property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<SplitContainerPanel, Orientation>(nameof(Orientation), Orientation.Horizontal);

	/// <summary>
	/// Identifies the SlotLength attached property.
	/// </summary>
	public static readonly AttachedProperty<double> SlotLengthProperty =
		AvaloniaProperty.RegisterAttached<Control, double>(
			"SlotLength",
			typeof(SplitContainerPanel),
			200,
			defaultBindingMode: BindingMode.OneWay);
	
	// The splitters that sit between the slot elements
	private readonly List<SplitContainerSplitter> splitters = new List<SplitContainerSplitter>();
	/// <summary>
	/// Layout order comes from this collection, not from Children: new elements are put at the
	/// front of Children and splitters at the back, so measure, arrange and distribution all walk
	/// SlotElements.
	/// </summary>
	private readonly DeferrableObservableCollection<Control> slotElements = new DeferrableObservableCollection<Control>();

	/// <summary>
	/// Initializes the static members of the <see cref="SplitContainerPanel"/> class.
	/// </summary>
	static SplitContainerPanel() {
		OrientationProperty.Changed.AddClassHandler<SplitContainerPanel>((x, e) => x.onOrientationChanged());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SplitContainerPanel"/> class.
	/// </summary>
	public SplitContainerPanel() {
		this.SlotElements.CollectionChanged += onSlotElementsCollectionChanged;
	}

	/// <summary>
	/// Gets or sets the orientation of the panel's contents.
	/// </summary>
	/// <value>
	/// The orientation of the panel's contents. The default is 
	/// <see cref="Orientation.Horizontal"/>.
	/// </value>
	/// <remarks>
	/// If the value of this property is <see cref="Orientation.Horizontal"/>, the 
	/// panel's contents are stacked horizontally. If the value of this property is 
	/// <see cref="Orientation.Vertical"/>, the panel's content are stacked 
	/// vertically.
	/// </remarks>
	public Orientation Orientation { 
		get { return this.GetValue(OrientationProperty); }
		set { this.SetValue(OrientationProperty, value); }
	}
	
	/// <summary>
	/// Gets the slot elements.
	/// </summary>
	/// <value>The slot elements.</value>
	public DeferrableObservableCollection<Control> SlotElements => this.slotElements;
	
	/// <summary>
	/// Measures child split containers that have no panel yet.
	/// </summary>
	/// <param name="availableSize">An <see cref="Size"/> that represents the available size.</param>
	private void measurePendingSplitContainers(Size availableSize) {
		foreach (var child in this.SlotElements.OfType<SplitContainer>()) {
			if (child.Panel == null) {
				child.Measure(availableSize);
			}
		}
	}

	internal SplitContainer? GetParentSplitContainer() {
		return this.FindAncestorOfType<SplitContainer>();
	}

	internal int GetSplitterCount() {
		// One splitter between each pair of visible slots, so zero when there are none or one.
		return Math.Max(0, this.getVisibleSlotCount() - 1);
	}

	internal double GetSplitterThickness() {
		var parentSplitContainer = this.GetParentSplitContainer();
		var splitterSize = parentSplitContainer == null
			? null
			: parentSplitContainer.DockSite?.SplitterSize;
		// Falls back to 5 when there is no parent split container or dock site. The result is a
		// whole number of at least 1, so 2.6 gives 3 and 0.3 gives 1.
		return Math.Round(Math.Max(1, splitterSize ?? 5));
	}

	/// <summary>
	/// Lengths along the orientation are added up, plus the splitters; the cross size is the
	/// largest, but never below 50. For example, slots 300 and 200 with a 5 splitter give an extent
	/// of 505.
	/// </summary>
	internal Size CalculateDesiredSize() {
		var arrangedElements = this.GetDockedElements().ToArray();
		if (arrangedElements.Length == 0)
			return new Size(200, 200);

		var splitterSize = this.GetSplitterThickness();
		var extent = this.GetSplitterCount() * splitterSize;
		var ascent = 50.0;
		foreach (var child in arrangedElements.OfType<ContainerDockNode>()) {
			var desiredSize = child.DockedSize;
			extent += this.GetSizeExtent(desiredSize);
			ascent = Math.Max(ascent, this.GetSizeAscent(desiredSize));
		}

		return this.CreateSize(extent, ascent);
	}

	/// <summary>
	/// The cross size is the smallest child maximum, since every slot shares it; with no docked
	/// elements there is no limit.
	/// </summary>
	internal Size CalculateMaxSize() {
		var arrangedElements = this.GetDockedElements().ToArray();
		if (arrangedElements.Length == 0)
			return new Size(double.PositiveInfinity, double.PositiveInfinity);

		var splitterSize = this.GetSplitterThickness();
		var extent = this.GetSplitterCount() * splitterSize;
		var ascent = double.PositiveInfinity;
		foreach (var child in arrangedElements.OfType<ContainerDockNode>()) {
			var desiredSize = child.MaxSize;
			extent += this.GetSizeExtent(desiredSize);
			ascent = Math.Min(ascent, this.GetSizeAscent(desiredSize));
		}

		return this.CreateSize(extent, ascent);
	}

	internal Size CalculateMinSize() {
		var arrangedElements = this.GetDockedElements().ToArray();
		if (arrangedElements.Length == 0)
			return default;

		var splitterSize = this.GetSplitterThickness();
		var extent = this.GetSplitterCount() * splitterSize;
		var ascent = 0.0;
		foreach (var child in arrangedElements.OfType<ContainerDockNode>()) {
			var desiredSize = child.MinSize;
			extent += this.GetSizeExtent(desiredSize);
			ascent = Math.Max(ascent, this.GetSizeAscent(desiredSize));
		}

		return this.CreateSize(extent, ascent);
	}

	private int getVisibleSlotCount() {
		return this.GetDockedElements().Count();
	}

	/// <summary>
	/// Returns an enumerable collection of slot elements that are visible.
	/// </summary>
	/// <returns>
	/// An enumerable collection of slot elements that are visible.
	/// </returns>
	internal IEnumerable<Control> GetDockedElements() => this.SlotElements.Where(e => isVisibleLeaf(e));

	private static bool isVisibleLeaf(Control control) {
		// Only dock nodes holding windows or the workspace get a slot length and a splitter
		// position; other slot elements are still measured but take no space.
		return control is ContainerDockNode child && (child.ContainsDockingWindows || child.ContainsWorkspace);
	}

	private void onOrientationChanged() {
		var orientation = this.Orientation;

		// Update the orientation of the splitters
		foreach (var splitter in this.splitters)
			splitter.Orientation = orientation;

		// Invalidate layout
		this.InvalidateMeasure();
		this.InvalidateArrange();
	}

	private void onSlotElementsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		// Children are cleared too, so all splitters are recreated by the loop below.
		if (e.Action == NotifyCollectionChangedAction.Reset) {
			// Rebuild the children from the slot elements
			this.Children.Clear();
			this.splitters.Clear();

			foreach (var child in this.SlotElements) {
				if (child != null)
					this.Children.Add(child);
			}
		}
		else {
			// Remove old items
			if (e.OldItems != null) {
				foreach (var child in e.OldItems.OfType<Control>()) {
					if (child != null && this.Children.Contains(child))
						this.Children.Remove(child);
				}
			}

			// Insert new items at the front of the children
			if (e.NewItems != null) {
				// Insertion at the front keeps splitters, which are added later, after the slot
				// elements in Children.
				foreach (var child in e.NewItems.OfType<Control>()) {
					if (child != null && !this.Children.Contains(child))
						this.Children.Insert(0, child);
				}
			}
		}

		// Ensure that there is one splitter between each pair of slot elements
		var splitterCount = Math.Max(0, this.SlotElements.Count - 1);

		// Remove splitters that are too many
		while (this.splitters.Count > splitterCount) {
			// Splitters can be dropped from any end because their neighbours and positions are
			// reassigned on every arrange.
			var splitter = this.splitters[0];
			this.Children.Remove(splitter);
			this.splitters.Remove(splitter);
		}

		// Add splitters that are missing
		while (this.splitters.Count < splitterCount) {
			var splitter = new SplitContainerSplitter() {
				Orientation = this.Orientation
			};
			this.Children.Add(splitter);
			this.splitters.Add(splitter);
		}
	}
	
	/// <summary>
	/// Copies each slot length back into DockedSize, keeping the cross size, so the next
	/// distribution starts from the lengths a drag produced.
	/// </summary>
	internal void UpdateDockedSizes() {
		foreach (var e in this.GetDockedElements().ToArray()) {
			if (e is not ContainerDockNode childNode)
				continue;

			childNode.DockedSize = this.CreateSize(GetSlotLength(e), this.GetSizeAscent(childNode.DockedSize));

			// Nested split containers with the opposite orientation share this slot's length
			if (childNode is SplitContainer childContainer && childContainer.Orientation != this.Orientation) {
				var childPanel = childContainer.Panel;
				if (childPanel != null) {
					// In an opposite-oriented nested container, this panel's axis is the cross
					// axis of its nodes, so each gets this slot's length as its cross size.
					foreach (var nestedNode in childPanel.GetDockedElements().ToArray().OfType<ContainerDockNode>())
						nestedNode.DockedSize = this.CreateSize(this.GetSizeExtent(childNode.DockedSize), this.GetSizeAscent(nestedNode.DockedSize));
				}
			}
		}
	}
	
	/// <include file='Documentation/CodeComments.xml' path='Comments/Member[@name="M:QuaneniaSoftware.Windows.Controls.Docking.Primitives.SplitContainerPanel.MeasureOverride(QuaneniaSoftware.Windows.Size)"]/*' />
	protected override Size MeasureOverride(Size availableSize) {
		var splitterSize = this.GetSplitterThickness();
		var splittersExtent = this.GetSplitterCount() * splitterSize;
		var size = this.CreateSize(splittersExtent, 0);
		// Flooring keeps the distributed lengths whole pixels.
		var available = Math.Floor(this.GetSizeExtent(availableSize));
		var ascent = Math.Floor(this.GetSizeAscent(availableSize));

		// Measure child split containers that have no panel yet
		this.measurePendingSplitContainers(availableSize);

		// Distribute the available length among the slots
		this.distributeSizes(available, false);

		// Measure each child
		foreach (var child in this.SlotElements) {
			if (child != null) {
				// Elements that are not visible leaves are measured with whatever slot length they
				// hold but add nothing to the desired size.
				child.Measure(this.CreateSize(
					GetSlotLength(child),
					ascent
				));

				if (isVisibleLeaf(child)) {
					size = this.CreateSize(
						this.GetSizeExtent(size) + this.GetSizeExtent(child.DesiredSize),
						Math.Max(this.GetSizeAscent(size), this.GetSizeAscent(child.DesiredSize)));
				}
			}
		}

		// Measure each splitter
		foreach (var splitter in this.splitters) {
			splitter.Measure(this.CreateSize(splitterSize, ascent));
		}
		
		return size;
	}

	/// <include file='Documentation/CodeComments.xml' path='Comments/Member[@name="M:QuaneniaSoftware.Windows.Controls.Docking.Primitives.SplitContainerPanel.ArrangeOverride(QuaneniaSoftware.Windows.Size)"]/*' />
	protected override Size ArrangeOverride(Size finalSize) {
		var availableSize = Math.Floor(this.GetSizeExtent(finalSize));
		var ascent = Math.Floor(this.GetSizeAscent(finalSize));

		// Distribute the available length and position the splitters
		this.distributeSizes(availableSize, true);

		var position = 0.0;
		var splitterSize = this.GetSplitterThickness();
		
		// Arrange each visible child using its associated size
		var orientation = this.Orientation;
		var childIndex = 0;
		// Each step adds the slot length plus one splitter, the same sum distributeSizes uses for
		// splitter positions: slots 300 and 200 with a 5 splitter sit at 0 and 305, with the
		// splitter at 300.
		while (childIndex < this.SlotElements.Count) {
			var child = this.SlotElements[childIndex];

			if (isVisibleLeaf(child)) {
				var length = GetSlotLength(child);
				var rect = orientation == Orientation.Horizontal
					? new Rect(position, 0, length, ascent)
					: new Rect(0, position, ascent, length);

				child.Arrange(rect);
				position += length + splitterSize;
			}
			childIndex++;
		}
		
		// Arrange the splitters
		foreach (var splitter in this.splitters) {
			if (splitter.IsHitTestVisible) {
				if (orientation == Orientation.Horizontal)
					splitter.Arrange(new Rect(splitter.GetPosition(), 0, splitterSize, ascent));
				else
					splitter.Arrange(new Rect(0, splitter.GetPosition(), ascent, splitterSize));
			}
			else {
				// Splitters with no pair of slots to separate are arranged to an empty rectangle
				// so they take no space.
				splitter.Arrange(default);
			}
		}

		return finalSize;
	}
	
	[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
	private void distributeSizes(double totalSize, bool updateSplitters) {
		var splitterSize = this.GetSplitterThickness();
		var elements = this.GetDockedElements().ToArray();

		if (elements.Length > 0) {
			// Length left for the slots once the splitters are taken out; never negative.
			var available = Math.Max(0, totalSize - this.GetSplitterCount() * splitterSize);
			var sizeChildren = new List<SlotMetrics>();
			var totalDesired = 0.0;
			var totalMin = 0.0;
			ContainerDockNode? workspaceNode = null;
			Control? workspaceElement = null;

			foreach (var element in elements) {
				if (element is not ContainerDockNode dockNode)
					continue;

				// If more than one node holds the workspace, only the last one found is kept.
				if (dockNode.ContainsWorkspace) {
					// The workspace takes the remaining length
					workspaceNode = dockNode;
					workspaceElement = element;
					continue;
				}

				var minLength = Math.Ceiling(this.GetSizeExtent(dockNode.MinSize));
				var maxLength = Math.Ceiling(this.GetSizeExtent(dockNode.MaxSize));
				// The docked length is clamped to the range from min to max, rounded up and made
				// at least 1; when min exceeds max, min wins. With min 100, max 400 and docked 50
				// the result is 100.
				var desiredLength = Math.Ceiling(Math.Max(1, Math.Max(minLength, Math.Min(maxLength, this.GetSizeExtent(dockNode.DockedSize)))));
				totalDesired += desiredLength;
				totalMin += minLength;

				sizeChildren.Add(new SlotMetrics(element) {
					MinLength = minLength,
					MaxLength = maxLength,
					DesiredLength = desiredLength,
					Length = desiredLength
				});
			}

			if (workspaceNode != null && workspaceElement != null) {
				var workspaceMinLength = Math.Ceiling(this.GetSizeExtent(workspaceNode.MinSize));
				// There are three cases: all desired lengths fit beside the workspace minimum, so
				// the workspace takes the rest; only the minimums fit, so the workspace gets its
				// minimum and the others shrink; or nothing fits, so the length is shared evenly.
				if (totalDesired <= available - workspaceMinLength) {
					SetSlotLength(workspaceElement, available - totalDesired);
				}
				else if (totalMin <= available - workspaceMinLength) {
					SetSlotLength(workspaceElement, workspaceMinLength);

					if (sizeChildren.Count > 0) {
						// Shrink the other slots evenly until the workspace minimum fits
						var excess = Math.Ceiling(Math.Max(0, totalDesired - (available - workspaceMinLength)));
						while (excess > 0) {
							var shrinkable = sizeChildren.Where(item => item.Length > item.MinLength);
							var shrinkableCount = shrinkable.Count();
							if (shrinkableCount == 0)
								break;

							var reduced = 0.0;
							var share = Math.Ceiling(excess / shrinkableCount);
							foreach (var child in shrinkable) {
								var amount = Math.Min(Math.Max(0, child.Length - child.MinLength), Math.Min(share, excess));
								child.Length -= amount;
								reduced += amount;
								excess -= amount;
							}

							// Stops when a pass can make no progress.
							if (reduced == 0)
								break;
						}
					}
				}
				else {
					// The divisor counts the workspace as well; the workspace gets whatever
					// flooring leaves over. With 1000 and three elements the others get 333 and
					// the workspace gets 334.
					var setLength = Math.Floor(available / elements.Length);
					SetSlotLength(workspaceElement, available - sizeChildren.Count * setLength);
					foreach (var child in sizeChildren)
						child.Length = setLength;
				}
			}
			else {
				foreach (var child in sizeChildren)
					child.Ratio = Math.Max(child.MinLength, child.DesiredLength) / totalDesired;

				if (totalMin <= available) {
					if (sizeChildren.Count > 0) {
						SlotMetrics? lastAdjusted = null;
						// A positive value means the slots must shrink; a negative value means
						// they can grow.
						var remainingSize = totalDesired - available;

						if (remainingSize > 0) {
							// Shrink slots proportionally to their ratios
							remainingSize = Math.Ceiling(remainingSize);
							while (remainingSize > 0) {
								var shrinkable = sizeChildren.Where(item => item.Length > item.MinLength);
								if (!shrinkable.Any())
									break;

								var totalRatio = shrinkable.Sum(item => item.Ratio);
								var reduced = 0.0;
								foreach (var child in shrinkable) {
									// Each pass takes at least 1 pixel from a slot but never goes
									// below its minimum. The pass stops once the shortfall is
									// covered, so slots earlier in order give first.
									var amount = Math.Min(Math.Max(0, child.Length - child.MinLength), Math.Max(1, Math.Round(child.Ratio / totalRatio * remainingSize)));
									child.Length -= amount;
									reduced += amount;
									lastAdjusted = child;
									if (remainingSize - reduced <= 0)
										break;
								}

								if (reduced == 0)
									break;
								remainingSize -= reduced;
							}
						}
						else if (remainingSize < 0) {
							// Grow slots proportionally to their ratios
							remainingSize = Math.Ceiling(Math.Abs(remainingSize));
							while (remainingSize > 0) {
								var growable = sizeChildren.Where(item => item.Length < item.MaxLength);
								if (!growable.Any())
									break;

								var totalRatio = growable.Sum(item => item.Ratio);
								var added = 0.0;
								foreach (var child in growable) {
									// A pass is not cut short here, so rounding can overshoot and
									// leave remainingSize negative.
									var amount = Math.Min(Math.Max(0, child.MaxLength - child.Length), Math.Max(1, Math.Round(child.Ratio / totalRatio * remainingSize)));
									child.Length += amount;
									added += amount;
									lastAdjusted = child;
								}

								if (added == 0)
									break;
								remainingSize -= added;
							}
						}

						// The overshoot is taken back from the last slot grown. For example, a
						// need of 10 over three slots rounded to 4 each adds 12, so the last slot
						// loses 2.
						if (remainingSize < 0 && lastAdjusted != null)
							lastAdjusted.Length = Math.Max(0, lastAdjusted.Length + remainingSize);
					}
				}
				else {
					// Not even the minimum lengths fit, so share the length evenly
					var slotLength = available;
					// Each slot but the last gets the floored share and the last takes the
					// remainder: 100 over three gives 33, 33 and 34.
					var setLength = Math.Floor(slotLength / elements.Length);
					for (var index = 0; index < sizeChildren.Count; index++) {
						var child = sizeChildren[index];
						if (index >= sizeChildren.Count - 1) {
							child.Length = slotLength;
							slotLength = 0;
						}
						else {
							child.Length = setLength;
							slotLength = Math.Max(0, slotLength - setLength);
						}
					}
				}
			}

			// Only non-workspace slots are written here; the workspace length was set above.
			foreach (var child in sizeChildren)
				SetSlotLength(child.Element, child.Length);
		}

		if (updateSplitters) {
			var position = 0.0;
			for (var index = 0; index < this.splitters.Count; index++) {
				var splitter = this.splitters[index];
				// Splitters beyond the visible pairs are disabled. Each splitter sits after the
				// sum of the earlier slot lengths and splitters, matching arrange.
				if (index >= elements.Length - 1) {
					splitter.IsHitTestVisible = false;
				}
				else {
					position += GetSlotLength(elements[index]);
					splitter.SetPosition(position);
					splitter.ElementBefore = elements[index];
					splitter.ElementAfter = elements[index + 1];
					splitter.IsHitTestVisible = true;
					position += splitterSize;
				}
			}
		}
	}

	/// <summary>
	/// Gets the value of the SlotLength attached property from the specified element.
	/// </summary>
	/// <param name="obj">The element from which the property value is read.</param>
	/// <returns>
	/// The SlotLength property value for the element.
	/// </returns>
	public static double GetSlotLength(AvaloniaObject obj) {
		return obj.GetValue(SlotLengthProperty);
	}

	/// <summary>
	/// Sets the value of the SlotLength attached property to a specified element.
	/// </summary>
	/// <param name="obj">The element to which the attached property is written.</param>
	/// <param name="value">The needed SlotLength value.</param>
	public static void SetSlotLength(AvaloniaObject obj, double value) {
		obj.SetValue(SlotLengthProperty, value);
	}
	
	/// <summary>
	/// Working values for one slot during distribution; only Length is written back as the slot
	/// length.
	/// </summary>
	private class SlotMetrics {
		public SlotMetrics(Control element) {
			this.Element = element ?? throw new ArgumentNullException(nameof(element));
		}
		
		public double DesiredLength { get; set; }
		
		public double Ratio { get; set; }
		
		public Control Element { get; }
		
		public double Length { get; set; }
		
		public double MaxLength { get; set; }
		
		public double MinLength { get; set; }
	}
}
