using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using System.Collections.Generic;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a gallery that is used to select a size by using the mouse.
	/// </summary>
	[TemplatePart("PART_CellHost", typeof(Control))]
	[ToolboxItem(false)]
	public class BarSizeSelectionMenuGallery : BarMenuGallery
	{

		/// <summary>Identifies the <see cref="ColumnCount"/> dependency property.</summary>
		public static readonly StyledProperty<int> ColumnCountProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, int>(nameof(ColumnCount), 10, validate: Int32Extensions.IsPositive);

		/// <summary>Identifies the <see cref="DefaultHeadingText"/> dependency property.</summary>
		public static readonly StyledProperty<string?> DefaultHeadingTextProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, string?>(nameof(DefaultHeadingText));

		/// <summary>Identifies the <see cref="HeadingText"/> dependency property.</summary>
		public static readonly StyledProperty<string?> HeadingTextProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, string?>(nameof(HeadingText));

		/// <summary>Identifies the <see cref="SizeHeadingTextFormat"/> dependency property.</summary>
		public static readonly StyledProperty<string?> SizeHeadingTextFormatProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, string?>(nameof(SizeHeadingTextFormat));

		/// <summary>Identifies the <see cref="RowCount"/> dependency property.</summary>
		public static readonly StyledProperty<int> RowCountProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, int>(nameof(RowCount), 8, validate: Int32Extensions.IsPositive);

		/// <summary>
		/// Initializes a new instance of the <see cref="BarSizeSelectionMenuGallery"/> class.
		/// </summary>
		public BarSizeSelectionMenuGallery() {
			// Coerce the default values
			this.CoerceValue(MinColumnCountProperty);
			// Both limits use CoerceColumnCount, which ignores the value it is given, so coercing
			// here pins the default minimum and maximum column counts to ColumnCount.
			this.CoerceValue(MaxColumnCountProperty);

			// Items and heading are built up front so the gallery is filled before any property
			// changes; the defaults give 8 × 10 = 80 cells.
			UpdateHeadingText();
			RebuildItems();
		}

		/// <summary>
		/// Gets or sets the number of columns in gallery, if non-negative.
		/// </summary>
		public int ColumnCount {
			get => GetValue(ColumnCountProperty);
			set => SetValue(ColumnCountProperty, value);
		}

		/// <summary>
		/// Called to create the item for the specified row and column.
		/// </summary>
		/// <param name="rowIndex">The zero-based row index.</param>
		/// <param name="columnIndex">The zero-based column index.</param>
		protected virtual object CreateItem(int rowIndex, int columnIndex)
			=> new Size(columnIndex + 1, rowIndex + 1);

		/// <summary>
		/// Gets or sets the default heading text
		/// </summary>
		public string? DefaultHeadingText {
			get => GetValue(DefaultHeadingTextProperty);
			set => SetValue(DefaultHeadingTextProperty, value);
		}

		/// <summary>
		/// Gets the heading text.
		/// </summary>
		public string? HeadingText {
			get => GetValue(HeadingTextProperty);
			private set => SetValue(HeadingTextProperty, value);
		}

		/// <summary>
		/// Called when the <see cref="TemplatedControl.ApplyTemplate"/> method is called.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);

			// Assigning through CellHost moves the PointerExited handler from the previous
			// template part to the new one.
			CellHost = e.NameScope.Get<Control>("PART_CellHost");
		}

		private Control? cellHost;

		/// <summary>
		/// Called when the highlighted item changes.
		/// </summary>
		protected override void OnHighlightedItemChanged() {
			base.OnHighlightedItemChanged();
			// A null highlight leaves the heading and cell highlights as they are; they are
			// refreshed when the pointer leaves the cell host.
			if (HighlightedItem != null) {
				UpdateHeadingText();
				HighlightSizedWrappersAtOrBelowHighlightedValue();
			}
		}

		/// <summary>
		/// Gets or sets the number of rows in gallery, if non-negative.
		/// </summary>
		public int RowCount {
			get => GetValue(RowCountProperty);
			set => SetValue(RowCountProperty, value);
		}

		/// <summary>
		/// Gets or sets the size heading text format where <c>{0}</c> is the width and <c>{1}</c> is the height.
		/// </summary>
		public string? SizeHeadingTextFormat {
			get => GetValue(SizeHeadingTextFormatProperty);
			set => SetValue(SizeHeadingTextFormatProperty, value);
		}

		private void OnColumnCountPropertyChanged(BarSizeSelectionMenuGallery sender, AvaloniaPropertyChangedEventArgs e) {
			CoerceValue(MinColumnCountProperty);
			CoerceValue(MaxColumnCountProperty);
			RebuildItems();
		}

		private void OnCellHostPointerExited(object? sender, PointerEventArgs e) {
			UpdateHeadingText();
			HighlightSizedWrappersAtOrBelowHighlightedValue();
		}

		private void OnDefaultHeadingTextPropertyChanged(BarSizeSelectionMenuGallery sender, AvaloniaPropertyChangedEventArgs e) {
			UpdateHeadingText();
		}

		private void OnRowCountPropertyChanged(BarSizeSelectionMenuGallery sender, AvaloniaPropertyChangedEventArgs e) {
			RebuildItems();
		}

		private void OnSizeHeadingTextFormatPropertyChanged(BarSizeSelectionMenuGallery sender, AvaloniaPropertyChangedEventArgs e) {
			UpdateHeadingText();
		}

		private Control? CellHost {
			get => this.cellHost;
			set {
				// The same-instance guard keeps the handler from being attached twice when the
				// same part is assigned again.
				if (this.cellHost == value)
					return;

				if (this.cellHost != null)
					this.cellHost.PointerExited -= this.OnCellHostPointerExited;

				this.cellHost = value;

				if (this.cellHost != null)
					this.cellHost.PointerExited += this.OnCellHostPointerExited;
			}
		}

		/// <summary>
		/// The proposed value is discarded, so the minimum and maximum column counts always equal
		/// ColumnCount. A ColumnCount change must therefore re-coerce both.
		/// </summary>
		private static int CoerceColumnCount(AvaloniaObject obj, int value)
			=> ((BarSizeSelectionMenuGallery)obj).ColumnCount;

		private void HighlightSizedWrappersAtOrBelowHighlightedValue() {
			// With no Size highlighted, the default 0×0 size marks no cell, because every created
			// item is at least 1×1.
			var currentSize = default(Size);
			if (HighlightedItem is Size highlightedSize)
				currentSize = highlightedSize;

			BarsHelper.ExecuteOnItemsControlChildren<BarGalleryItem>(this, (galleryItem) => {
				if (galleryItem.DataContext is not Size size)
					return;

				// This highlights the rectangle from the top-left cell to the hovered one;
				// hovering 3×2 lights the six cells with width ≤ 3 and height ≤ 2.
				galleryItem.IsHighlighted = (size.Width <= currentSize.Width) && (size.Height <= currentSize.Height);
			});
		}

		private void RebuildItems() {
			int rowCount = RowCount;
			int maxColumnCount = ColumnCount;

			var items = new List<object>();

			// Items are in row-major order, so index = r * ColumnCount + c and CreateItem(r, c)
			// gives Size(c + 1, r + 1); index 12 with 10 columns is 3×2.
			for (int r = 0; r < rowCount; r++) {
				for (int c = 0; c < maxColumnCount; c++)
					items.Add(CreateItem(r, c));
			}

			ItemsSource = items;
		}

		private void UpdateHeadingText() {
			switch (HighlightedItem) {
				case Size size:
					// A blank or whitespace format falls back to DefaultHeadingText; a format of
					// "{0} x {1}" with a 3×2 highlight gives "3 x 2".
					if (string.IsNullOrWhiteSpace(SizeHeadingTextFormat))
						HeadingText = DefaultHeadingText;
					else
						HeadingText = string.Format(SizeHeadingTextFormat, size.Width, size.Height);
					break;
				default:
					HeadingText = DefaultHeadingText;
					break;
			}
		}

		#region Class Initializer

		static BarSizeSelectionMenuGallery() {
			// The cells pick a size rather than hold a selection, so selection is off and each
			// cell defaults to at least 20×20 with a spacing of 1.
			BarGalleryBase.IsSelectionSupportedProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(false);
			BarGalleryBase.ItemSpacingProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(1);
			BarGalleryBase.MinItemHeightProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(20);
			BarGalleryBase.MinItemWidthProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(20);
			BarGalleryBase.UseAccentedItemBorderProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(true);
			// These defaults match ColumnCount's default of 10, but the coerce callback replaces
			// them with ColumnCount in any case.
			MaxColumnCountProperty.OverrideMetadata<BarSizeSelectionMenuGallery>(new StyledPropertyMetadata<int>(10, coerce: BarSizeSelectionMenuGallery.CoerceColumnCount));
			MinColumnCountProperty.OverrideMetadata<BarSizeSelectionMenuGallery>(new StyledPropertyMetadata<int>(10, coerce: BarSizeSelectionMenuGallery.CoerceColumnCount));

			ColumnCountProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>(static (x, e) => x.OnColumnCountPropertyChanged(x, e));
			DefaultHeadingTextProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>(static (x, e) => x.OnDefaultHeadingTextPropertyChanged(x, e));
			RowCountProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>(static (x, e) => x.OnRowCountPropertyChanged(x, e));
			SizeHeadingTextFormatProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>(static (x, e) => x.OnSizeHeadingTextFormatPropertyChanged(x, e));
		}

		#endregion
	}

}
