using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Shows controls as overlays that cover a whole <see cref="TopLevel"/>, in its <see cref="OverlayLayer"/>.
/// </summary>
/// <remarks>
/// There is one manager per <see cref="TopLevel"/>, created when the first overlay is shown on it.
/// </remarks>
public class WindowOverlayManager
{
	private static readonly ConditionalWeakTable<TopLevel, WindowOverlayManager> managers = new();

	private readonly OverlayLayer layer;
	private readonly TopLevel topLevel;
	private readonly List<Control> overlays = new();

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowOverlayManager"/> class.
	/// </summary>
	/// <param name="topLevel">The top level that the overlays cover.</param>
	/// <param name="layer">The overlay layer that holds the overlays.</param>
	private WindowOverlayManager(TopLevel topLevel, OverlayLayer layer)
	{
		this.topLevel = topLevel;
		this.layer = layer;
		this.layer.SizeChanged += (_, _) => this.overlays.ForEach(this.FitToLayer);
	}

	/// <summary>
	/// Gets the overlays that are shown, from bottom to top.
	/// </summary>
	/// <value>The overlays that are shown.</value>
	public IEnumerable<Control> Overlays => this.overlays;

	/// <summary>
	/// Sizes an overlay to cover the client area of the top level (a new overlay layer is not laid out yet).
	/// </summary>
	/// <param name="overlay">The overlay.</param>
	private void FitToLayer(Control overlay)
	{
		overlay.Width = this.topLevel.ClientSize.Width;
		overlay.Height = this.topLevel.ClientSize.Height;
	}

	/// <summary>
	/// Hides an overlay shown on a <see cref="TopLevel"/>.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <param name="overlay">The overlay to hide.</param>
	public static void Hide(TopLevel topLevel, Control overlay)
	{
		if (TryFind(topLevel, out var manager) && manager.overlays.Remove(overlay))
			manager.layer.Children.Remove(overlay);
	}

	/// <summary>
	/// Shows an overlay on top of a <see cref="TopLevel"/>, stretched to its size.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <param name="overlay">The overlay to show.</param>
	/// <exception cref="InvalidOperationException">The top level has no overlay layer.</exception>
	public static void Show(TopLevel topLevel, Control overlay)
	{
		ArgumentNullException.ThrowIfNull(topLevel);
		ArgumentNullException.ThrowIfNull(overlay);

		var manager = managers.GetValue(topLevel, x => new WindowOverlayManager(x,
			OverlayLayer.GetOverlayLayer(x) ?? throw new InvalidOperationException("The top level has no overlay layer.")));
		if (manager.overlays.Contains(overlay))
			return;

		manager.overlays.Add(overlay);
		manager.FitToLayer(overlay);
		manager.layer.Children.Add(overlay);
	}

	/// <summary>
	/// Finds the overlay manager of a <see cref="TopLevel"/>.
	/// </summary>
	/// <param name="topLevel">The top level.</param>
	/// <param name="manager">The overlay manager, if found.</param>
	/// <returns><see langword="true"/> if an overlay was ever shown on <paramref name="topLevel"/>; otherwise, <see langword="false"/>.</returns>
	public static bool TryFind(TopLevel? topLevel, [NotNullWhen(true)] out WindowOverlayManager? manager)
	{
		manager = null;
		return (topLevel is not null) && managers.TryGetValue(topLevel, out manager);
	}
}
