using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides data about events initiated by a <see cref="KeyTipService.KeyTipOpeningEvent"/>.
/// </summary>
public class KeyTipOpeningEventArgs : RoutedEventArgs {

	// Fields
	private KeyTipHorizontalAlignment horizontalAlignment = KeyTipHorizontalAlignment.KeyTipCenterAtTargetCenter;
	/// <summary>
	/// Both offsets start at zero.
	/// </summary>
	private double horizontalOffset;
	/// <summary>
	/// Starts true, so the KeyTip stays visible unless a handler sets this to false.
	/// </summary>
	private bool isVisible = true;
	/// <summary>
	/// Null until a handler assigns a target.
	/// </summary>
	private InputElement? placementTarget;
	/// <summary>
	/// With the horizontal default, the KeyTip is centred horizontally on the target and vertically
	/// on its bottom edge.
	/// </summary>
	private KeyTipVerticalAlignment verticalAlignment = KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom;
	private double verticalOffset;

	/// <summary>
	/// Initializes a new instance of the <see cref="KeyTipOpeningEventArgs"/> class.
	/// </summary>
	public KeyTipOpeningEventArgs()
		: base() {

		// Ties these arguments to KeyTipOpeningEvent, so they can be raised without setting the
		// event again.
		RoutedEvent = KeyTipService.KeyTipOpeningEvent;
	}

	/// <summary>
	/// Gets or sets the horizontal alignment for the KeyTip.
	/// </summary>
	public KeyTipHorizontalAlignment HorizontalAlignment {
		get => horizontalAlignment;
		set => horizontalAlignment = value;
	}

	/// <summary>
	/// Gets or sets the horizontal offset for the KeyTip.
	/// </summary>
	/// <value>The horizontal offset.</value>
	public double HorizontalOffset {
		get => horizontalOffset;
		set => horizontalOffset = value;
	}

	/// <summary>
	/// Gets or sets a value indicating whether the KeyTip should be visible.
	/// </summary>
	public bool IsVisible {
		get => isVisible;
		set => isVisible = value;
	}

	/// <summary>
	/// Gets or sets the placement target for the KeyTip.
	/// </summary>
	public InputElement? PlacementTarget {
		get => placementTarget;
		set => placementTarget = value;
	}

	/// <summary>
	/// Gets or sets the vertical alignment for the KeyTip.
	/// </summary>
	public KeyTipVerticalAlignment VerticalAlignment {
		get => verticalAlignment;
		set => verticalAlignment = value;
	}

	/// <summary>
	/// Gets or sets the vertical offset for the KeyTip.
	/// </summary>
	public double VerticalOffset {
		get => verticalOffset;
		set => verticalOffset = value;
	}

}
