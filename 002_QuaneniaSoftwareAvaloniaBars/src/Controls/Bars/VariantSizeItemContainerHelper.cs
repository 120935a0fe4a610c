using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuaneniaSoftware.Logging;
using Avalonia;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Provides functionality allowing an item container can support item variant sizes.
	/// </summary>
	internal class VariantSizeItemContainerHelper {
		private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger<VariantSizeItemContainerHelper>();

		private bool isApplyVariantSizingCacheDirty = true;  // Default to true since inner size won't have been applied
		private double? applyVariantSizingInnerSize = null;
		private ReadOnlyCollection<SizeVariantInternal>? variantsInternalCache = null;
		private IVariantSizeItemContainer container;

		/// <summary>
		/// -1 means no variant is applied, so every item is at its maximum size and last step.
		/// Higher values give smaller layouts.
		/// </summary>
		private int variantIndex = -1;


		/// <summary>
		/// Initializes a new instance of the <see cref="VariantSizeItemContainerHelper"/> class.
		/// </summary>
		/// <param name="container">The container to support item variant sizes on.</param>
		/// <exception cref="ArgumentNullException">The container is a null reference.</exception>
		public VariantSizeItemContainerHelper(IVariantSizeItemContainer container) {
			Container = container ?? throw new ArgumentNullException(nameof(container));
		}

		/// <summary>
		/// Applies <see cref="IVariantSizeItem.VariantSize"/> and <see cref="IVariantSizeItem.VariantStepIndex"/> to all
		/// items.
		/// </summary>
		internal virtual void ApplyResolvedItemSizes() {
			using var scope = logger?.BeginScope();

			var items = Container.Items.ToArray();
			if (items.Length == 0)
				return;

			// Every variant up to the current index, newest first. For each item, FirstOrDefault
			// picks the most recently applied (smallest) variant.
			var variantGroup = (variantIndex != -1)
				? VariantsInternal.Where(x => x.VariantIndex <= variantIndex).OrderByDescending(x => x.VariantIndex).ToList()
				: null;
			for (int i = items.Length - 1; i >= 0; i--) {
				var relativeVariant = variantGroup?.FirstOrDefault(x => x.TargetItemIndex == i);
				var item = items[i];

				if (relativeVariant == null) {
					// Items untouched by any applied variant return to their maximum size at the
					// last, largest step.
					item.VariantSize = GetMaxVariantSize(Container, item);

					var stepCount = Math.Max(1, item.GetVariantStepCount(item.VariantSize));
					if (stepCount > 0)
						item.VariantStepIndex = stepCount - 1;
				}
				else {
					item.VariantSize = relativeVariant.Size;
					item.VariantStepIndex = relativeVariant.StepIndex;
				}
			}

			// Overflow flags depend on the sizes just assigned, so they are refreshed last.
			UpdateHasOverflowedItems(items);
		}

		/// <summary>
		/// Performs the basic measurement.
		/// </summary>
		/// <param name="availableSize">The available size to use when measurement the item.</param>
		internal Size BasicMeasure(Size availableSize) {
			double extent = 0;
			double ascent = 0;
			// Extents add up along the stacking axis and ascent takes the largest value. Extents
			// 40 and 60 with ascents 30 and 20 give extent 100 and ascent 30.
			foreach (var item in Container.Items) {
				var measuredSize = item.MeasureDesiredSize(Container, availableSize);
				extent += Container.GetSizeExtent(measuredSize);
				ascent = Math.Max(ascent, Container.GetSizeAscent(measuredSize));
			}
			return Container.CreateSize(extent, ascent);
		}

		/// <summary>
		/// Gets a value indicating whether it is possible to move to a next larger variant item.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if it is possible to move to the next larger variant item; otherwise, <see langword="false"/>.
		/// </value>
		internal bool CanMoveToNextLargerVariantItem {
			get {
				if (!VariantsInternal.Any())
					return false;
				// -1 is already the largest layout.
				return VariantIndex != -1;
			}
		}

		/// <summary>
		/// Gets a value indicating whether it is possible to move to a next smaller variant item.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if it is possible to move to the next smaller variant item; otherwise, <see langword="false"/>.
		/// </value>
		internal bool CanMoveToNextSmallerVariantItem {
			get {
				if (!VariantsInternal.Any())
					return false;

				var x = VariantIndex;
				// Valid indexes run from 0 to MaxVariantIndex. -1 can still shrink to 0.
				return x == -1 || (0 <= x && x < MaxVariantIndex);
			}
		}

		/// <summary>
		/// Gets or sets the container to support item variant sizes.
		/// </summary>
		/// <value>The container to support item variant sizes.</value>
		internal virtual IVariantSizeItemContainer Container {
			get => this.container;
			private set => this.container = value;
		}

		/// <summary>
		/// Creates <see cref="VariantsInternal"/>.
		/// </summary>
		/// <returns>
		/// An internal collection of <see cref="SizeVariantInternal"/> objects.
		/// </returns>
		internal virtual ReadOnlyCollection<SizeVariantInternal> CreateVariantsInternal() {
			// Variants get increasing indexes in shrink order. First come each item's smaller
			// steps at its maximum size, last item first; then the container's declared variants;
			// then automatic size reductions.
			var result = new List<SizeVariantInternal>();

			var items = this.Container.Items.ToList();

			var variantIndex = 0;
			var itemMaxSizes = new Dictionary<int, VariantSize>();
			// Each sub-container maps to the keys of the non-collapsed items after it, up to the
			// next sub-container. Items without a key are not tracked.
			var itemSubContainerSizes = new Dictionary<int, HashSet<string>>();

			var subContainerSizes = new HashSet<string>();
			for (int i = items.Count - 1; i >= 0; i--) {
				var item = items[i];
				var maxVariantSize = GetMaxVariantSize(this.Container, item);
				var stepCount = Math.Max(1, item.GetVariantStepCount(maxVariantSize));

				itemMaxSizes[i] = maxVariantSize;

				// The last step is the default at the maximum size, so only smaller steps become
				// variants. A single-step item adds none.
				for (var j = stepCount - 2; j >= 0; j--)
					result.Add(new SizeVariantInternal(variantIndex++, maxVariantSize, j, i, item.Key));

				if (item is ISubContainerVariantSizeItem) {
					if (item.IsVariantSizeSupported(this.Container, VariantSize.Collapsed))
						itemSubContainerSizes[i] = subContainerSizes;
					subContainerSizes = new HashSet<string>();
				}
				else if (maxVariantSize != VariantSize.Collapsed && item.Key != null)
					subContainerSizes.Add(item.Key);
			}

			// Add items from SizeVariants
			var variants = this.Container.Variants?.ToArray();
			// Lets the code below tell whether any declared variant actually matched an item.
			var count = result.Count;
			if (variants != null) {
				foreach (var variant in variants) {
					// Declared variants whose key matches no item are skipped.
					if (variant is ISizeVariant sizeVariant && sizeVariant.TargetKey != null) {
						var index = items.FindIndex(x => x.Key == sizeVariant.TargetKey);
						if (index < 0)
							continue;

						var item = items[index];
						int stepCount = Math.Max(1, item.GetVariantStepCount(sizeVariant.Size));
						for (int i = stepCount - 1; i >= 0; i--)
							result.Add(new SizeVariantInternal(variantIndex++, sizeVariant.Size, i, index, sizeVariant.TargetKey));
					}
					else if (variant is IVariantSet variantSet) {
						int? variantIndexToReuse = null;
						List<ISizeVariant>? multiStepSizeVariants = null;

						foreach (var sub in variantSet.SizeVariants) {
							if (sub is not null) {
								var index = items.FindIndex(x => x.Key == sub.TargetKey);
								if (index >= 0) {
									var item = items[index];

									var stepCount = Math.Max(1, item.GetVariantStepCount(sub.Size));
									var stepIndex = Math.Max(0, stepCount - 1);

									if (stepCount > 1) {
										multiStepSizeVariants ??= new List<ISizeVariant>();
										multiStepSizeVariants.Add(sub);
									}

									// Every member of a set shares one index, so the whole set is
									// applied in a single step. Each member starts at its last
									// step.
									variantIndexToReuse ??= variantIndex++;
									result.Add(new SizeVariantInternal(variantIndexToReuse.Value, sub.Size, stepIndex, index, sub.TargetKey));
								}
							}
							else
								logger?.LogWarning("{0} defines unsupported child {1} and will be ignored.", variantSet.GetType().Name, sub?.GetType().Name);
						}

						if (multiStepSizeVariants is not null) {
							foreach (var multiStepSizeVariant in multiStepSizeVariants) {
								var index = items.FindIndex(x => x.Key == multiStepSizeVariant.TargetKey);
								// Only members found above are listed, so index is never negative
								// here.
								var item = items[index];

								var maxStepIndex = Math.Max(1, item.GetVariantStepCount(multiStepSizeVariant.Size)) - 2;  // Start with -2 because variant has already been added
								for (var i = maxStepIndex; i >= 0; i--)
									result.Add(new SizeVariantInternal(variantIndex++, multiStepSizeVariant.Size, i, index, multiStepSizeVariant.TargetKey));
							}
						}
					}
				}
			}

			// Auto-add when layout allows
			VariantSize[] sizes;
			bool hasVariantSets;
			// With declared variants present, only Collapsed is added automatically, and only for
			// items those variants do not already collapse.
			if (result.Count > count) {
				// Only need collapsed sizes if variant sets have already been declared
				sizes = new VariantSize[] { VariantSize.Collapsed };
				hasVariantSets = true;
			}
			else {
				sizes = new VariantSize[] { VariantSize.Medium, VariantSize.Small,  VariantSize.Collapsed };
				hasVariantSets = false;
			}

			// Each size runs across all items, last item first. Every item therefore reaches
			// Medium before any reaches Small.
			foreach (var size in sizes) {
				for (int i = items.Count - 1; i >= 0; i--) {
					// Sub-containers are collapsed separately in UpdateSubContainerVariants. Sizes
					// not below the item's maximum are skipped, using the enum order from smallest
					// to largest.
					if ((items[i] as ISubContainerVariantSizeItem)?.IsSubContainer == true
						|| !items[i].IsVariantSizeSupported(Container, size)
						|| size >= itemMaxSizes[i]
						|| (hasVariantSets && result.Any(x => x.TargetItemIndex == i && x.Size == size)))
						continue;

					var item = items[i];

					var stepCount = Math.Max(1, item.GetVariantStepCount(size));
					for (var j = stepCount - 1; j >= 0; j--)
						result.Add(new SizeVariantInternal(variantIndex++, size, j, i, item.Key));
				}
			}

			UpdateSubContainerVariants(result, items, itemSubContainerSizes);
			return result.AsReadOnly();
		}

		/// <summary>
		/// Gets the maximum variant size of the specified item.
		/// </summary>
		/// <param name="container">The <see cref="IVariantSizeItemContainer"/>.</param>
		/// <param name="item">The item to return the maximum variant size for.</param>
		/// <returns>
		/// A <see cref="VariantSize"/> value specifying the maximum supported size of an item.
		/// </returns>
		internal static VariantSize GetMaxVariantSize(IVariantSizeItemContainer container, IVariantSizeItem item) {
			// A null item, or one that supports none of the sizes checked, counts as Collapsed.
			if (item is not null) {
				if (item.IsVariantSizeSupported(container, VariantSize.Large)) return VariantSize.Large;

				if (item.IsVariantSizeSupported(container, VariantSize.Medium)) return VariantSize.Medium;

				if (item.IsVariantSizeSupported(container, VariantSize.Small)) return VariantSize.Small;
			}

			return VariantSize.Collapsed;
		}

		/// <summary>
		/// A sub-container collapses once its last tracked key has been collapsed. The insert goes
		/// right after that variant with the same VariantIndex, and i += 1 steps over it. The key
		/// sets are consumed as they are read.
		/// </summary>
		private static void UpdateSubContainerVariants(IList<SizeVariantInternal> variants, IList<IVariantSizeItem> items, Dictionary<int, HashSet<string>> itemSubContainerSizes) {
			if (itemSubContainerSizes.Any()) {
				for (int i = 0; i < variants.Count; i++) {
					var variant = variants[i];
					if (variant.Size == VariantSize.Collapsed) {
						foreach (var subContainerData in itemSubContainerSizes) {
							var subContainerSizes = subContainerData.Value;
							if (variant.TargetKey is not null) {
								if (subContainerSizes.Contains(variant.TargetKey)) {
									subContainerSizes.Remove(variant.TargetKey);
									if (subContainerSizes.Any())
										break;
									else {
										var itemIndex = subContainerData.Key;
										variants.Insert(i += 1, new SizeVariantInternal(variant.VariantIndex, VariantSize.Collapsed, 0, itemIndex, items[itemIndex].Key));
										break;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the max variant index.
		/// </summary>
		internal virtual int MaxVariantIndex {
			get {
				if (!VariantsInternal.Any())
					return -1;

				return VariantsInternal.Max(x => x.VariantIndex);
			}
		}

		/// <summary>
		/// Moves to the next larger variant item.
		/// </summary>
		/// <returns>
		/// <see langword="true"/> if the z-index was changed; otherwise, <see langword="false"/>.
		/// </returns>
		internal bool MoveToNextLargerGroupVariant() {
			if (CanMoveToNextLargerVariantItem) {
				VariantIndex--;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves to the next smaller variant item.
		/// </summary>
		/// <returns>
		/// <see langword="true"/> if the z-index was changed; otherwise, <see langword="false"/>.
		/// </returns>
		internal bool MoveToNextSmallerGroupVariant() {
			if (CanMoveToNextSmallerVariantItem) {
				VariantIndex++;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Called when the item layout properties that affect measurement change.
		/// </summary>
		private void OnMeasurementPropertyChanged() {
			this.ApplyResolvedItemSizes();
		}

		/// <summary>
		/// Resets the <see cref="VariantIndex"/> value, or applies the item sizes again if it was already reset.
		/// </summary>
		private void RefreshVariantIndex() {
			// The setter ignores an unchanged value, so when the index is already -1 the sizes
			// must be applied directly.
			if (VariantIndex != -1)
				VariantIndex = -1;
			else
				ApplyResolvedItemSizes();
		}

		/// <summary>
		/// Updates the value of the <see cref="IVariantSizeItemContainer.HasOverflowedItems"/> property.
		/// </summary>
		/// <param name="items">The container items to check.</param>
		private void UpdateHasOverflowedItems(IList<IVariantSizeItem>? items) {
			bool isOverflowed = false;
			bool nextItemIsCollapsed = false;

			if (items is not null) {
				// Walking backwards, a collapsed item marks the nearest sub-container before it.
				// That sub-container either shows the overflow itself or passes it to the
				// container flag.
				for (int i = items.Count - 1; i >= 0; i--) {
					var item = items[i];
					if (item is ISubContainerVariantSizeItem subContainer) {
						if (nextItemIsCollapsed) {
							if (subContainer.OverflowsToSelf)
								subContainer.HasOverflowedItems = true;
							else {
								subContainer.HasOverflowedItems = false;
								isOverflowed = true;
							}

							nextItemIsCollapsed = false;
						}
						else
							subContainer.HasOverflowedItems = false;
					}
					else if (item.VariantSize == VariantSize.Collapsed)
						nextItemIsCollapsed = true;
				}
			}

			Container.HasOverflowedItems = isOverflowed;
		}

		/// <summary>
		/// Gets the variants.
		/// </summary>
		internal virtual ReadOnlyCollection<SizeVariantInternal> VariantsInternal {
			// Built on first use and kept until InvalidateCache.
			get => this.variantsInternalCache ??= this.CreateVariantsInternal();
		}


		/// <summary>
		/// Applies the variant sizing.
		/// </summary>
		/// <param name="availableSize">The available size to use when measurement the item.</param>
		public Size ApplyVariantSizing(Size availableSize) {
			// Rejected only when both dimensions are zero or negative.
			if (availableSize.Height <= 0 && availableSize.Width <= 0)
				throw new ArgumentException("Available size must define a positive non-zero height and width.", nameof(availableSize));

			// The first sizing after construction or invalidation starts again from the largest
			// layout.
			if (isApplyVariantSizingCacheDirty) {
				isApplyVariantSizingCacheDirty = false;
				this.RefreshVariantIndex();
			}

			var desiredSize = this.BasicMeasure(availableSize);

			if (this.Container.GetSizeExtent(desiredSize) > this.Container.GetSizeExtent(availableSize)) {
				// If we're too big, get smaller
				while (this.Container.GetSizeExtent(desiredSize) > this.Container.GetSizeExtent(availableSize)) {
					using var scope = logger?.BeginScope();
					if (!this.MoveToNextSmallerGroupVariant())
						break;

					// Records the extent that was too large before shrinking.
					applyVariantSizingInnerSize = this.Container.GetSizeExtent(desiredSize);
					desiredSize = this.BasicMeasure(availableSize);
				}
			}
			else if (this.Container.GetSizeExtent(desiredSize) < this.Container.GetSizeExtent(availableSize)
				&& (!applyVariantSizingInnerSize.HasValue || applyVariantSizingInnerSize.Value <= this.Container.GetSizeExtent(availableSize))) {
				// Try a larger size while we're still not big enough to fill the control
				while (this.Container.GetSizeExtent(desiredSize) < this.Container.GetSizeExtent(availableSize)) {
					using var scope = logger?.BeginScope();
					if (!this.MoveToNextLargerGroupVariant())
						break;

					applyVariantSizingInnerSize = null;
					desiredSize = this.BasicMeasure(availableSize);
				}

				// If we've grown too big, use the previous layout
				if (this.Container.GetSizeExtent(desiredSize) > this.Container.GetSizeExtent(availableSize)) {
					using var scope = logger?.BeginScope();
					if (this.MoveToNextSmallerGroupVariant()) {
						applyVariantSizingInnerSize = this.Container.GetSizeExtent(desiredSize);
						desiredSize = this.BasicMeasure(availableSize);
					}
				}
			}

			return desiredSize;
		}

		/// <summary>
		/// Invalidates the cache.
		/// </summary>
		public virtual void InvalidateCache() {
			this.isApplyVariantSizingCacheDirty = true;
			this.applyVariantSizingInnerSize = null;
			// The cache is cleared before the index is reset, so any sizes applied by the setter
			// see the current items.
			this.variantsInternalCache = null;

			this.VariantIndex = -1;
		}

		/// <summary>
		/// Gets or sets the z-index of the current variant group.
		/// </summary>
		/// <value>The z-index of the current variant group.</value>
		public virtual int VariantIndex {
			get => this.variantIndex;
			set {
				if (value == this.variantIndex)
					return;
				// Allowed range is -1 to MaxVariantIndex; anything else throws. Every accepted
				// change reapplies the item sizes.
				if (value != -1) {
					if (0 > value)
						throw new ArgumentOutOfRangeException(nameof(value));
					if (value > MaxVariantIndex)
						throw new ArgumentOutOfRangeException(nameof(value));
				}

				this.variantIndex = value;

				this.OnMeasurementPropertyChanged();
			}
		}

		/// <summary>
		/// Fixed after construction. Several entries can share a VariantIndex, such as set members
		/// and an inserted sub-container collapse.
		/// </summary>
		internal class SizeVariantInternal : ISizeVariant {
			private readonly VariantSize size;
			private readonly int stepIndex;
			private readonly int targetItemIndex;
			private readonly string? targetKey;
			private readonly int variantIndex;

			public SizeVariantInternal(int variantIndex, VariantSize size, int stepIndex, int targetItemIndex, string? targetKey = null) {
				this.size = size;
				this.stepIndex = stepIndex;
				this.targetKey = targetKey;
				this.targetItemIndex = targetItemIndex;
				this.variantIndex = variantIndex;
			}

			public VariantSize Size => this.size;

			public int StepIndex => this.stepIndex;

			public int TargetItemIndex => this.targetItemIndex;

			public string? TargetKey => this.targetKey;

			public int VariantIndex => this.variantIndex;
		}
	}
}
