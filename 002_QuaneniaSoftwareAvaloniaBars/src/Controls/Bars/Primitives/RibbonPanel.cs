using System;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>
	/// Represents the panel within a <see cref="Ribbon"/>.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonPanel : Panel {


		/// <summary>
		/// Gets the <see cref="Ribbon"/> that owns this <see cref="RibbonPanel"/>.
		/// </summary>
		/// <returns>The <see cref="Ribbon"/> that owns this <see cref="RibbonPanel"/>.</returns>
		private Ribbon GetRibbon() {
			// Null when this panel is not in a Ribbon's template, so callers must check it.
			return this.TemplatedParent as Ribbon;
		}

		/// <summary>
		/// Measures the provided space required by this <see cref="RibbonPanel"/>.
		/// </summary>
		/// <param name="availableSize">The available size.</param>
		/// <returns>The required <see cref="Size"/>.</returns>
		protected override Size MeasureOverride(Size availableSize) {
			var result = base.MeasureOverride(availableSize);

			// Only the height is raised, to at least the ribbon's ItemsPresenterMinHeight. For
			// example, children measuring 40 high with a minimum of 92 give 92. Without a ribbon,
			// the base size stands.
			var ribbon = this.GetRibbon();
			if (ribbon != null)
				result = result.WithHeight(Math.Max(result.Height, ribbon.ItemsPresenterMinHeight));

			return result;
		}

	}
}
