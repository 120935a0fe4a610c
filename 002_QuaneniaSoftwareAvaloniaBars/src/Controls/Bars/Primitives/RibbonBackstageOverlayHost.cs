using System;
using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents an <see cref="OverlayHost"/> capable of hosting a <see cref="RibbonBackstage"/>.
/// </summary>
public class RibbonBackstageOverlayHost : OverlayHost
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonBackstageOverlayHost"/> class.
	/// </summary>
	/// <param name="backstage">The <see cref="RibbonBackstage"/> that will be hosted within this overlay host.</param>
	public RibbonBackstageOverlayHost(RibbonBackstage backstage)
	{
		// The backstage is held as Content, so replacing Content changes what Backstage returns.
		this.Backstage = backstage ?? throw new ArgumentNullException(nameof(backstage));
	}

	/// <summary>
	/// Closes the overlay.
	/// </summary>
	private void Close()
	{
		// Escape does nothing when the content is not a RibbonBackstage or the backstage refuses
		// to close.
		if (!(this.Backstage is { CanClose: true }))
			return;

		this.Backstage.IsOpen = false;
	}

	/// <inheritdoc />
	protected override void OnKeyDown(KeyEventArgs e)
	{
		if (e.Key == Key.Escape)
			this.Close();

		// The base handler still runs after Escape, and the event is not marked handled here.
		base.OnKeyDown(e);
	}

	/// <summary>
	/// Gets or sets the <see cref="RibbonBackstage"/>.
	/// </summary>
	private RibbonBackstage? Backstage
	{
		get => this.Content as RibbonBackstage;
		set => this.Content = value;
	}
}
