using System;
using Avalonia;
using Avalonia.Input;

#nullable disable
namespace QuaneniaSoftware.Internal
{
  internal class PointerDragEventArgs : Avalonia.Interactivity.RoutedEventArgs
  {
    /// <summary>
    /// In logical pixels, while the screen point is a PixelPoint in device pixels.
    /// </summary>
    private readonly Vector offset;
    /// <summary>
    /// Only mutable field: the offset and source args are fixed at construction, but the screen
    /// point can be replaced later and may be null.
    /// </summary>
    private PixelPoint? screenPoint;
    private readonly PointerPressedEventArgs sourceArgs;

    /// <summary>
    /// Initializes a new instance of the <see cref="PointerDragEventArgs"/> class.
    /// </summary>
    public PointerDragEventArgs(Vector delta, PointerPressedEventArgs sourceEventArgs, PixelPoint? startScreenPoint)
    {
      // Rejected here so GetSourceArgs never returns null.
      if (sourceEventArgs == null) {
        throw new ArgumentNullException(nameof (sourceEventArgs));
      }
      this.offset = delta;
      this.sourceArgs = sourceEventArgs;
      this.SetScreenPoint(startScreenPoint);
    }

    /// <summary>
    /// Gets the number of logical pixels the operation has moved from the start position.
    /// </summary>
    /// <value>The number of logical pixels the operation has moved from the start position.</value>
    public Vector GetOffset() => this.offset;

    /// <summary>
    /// Gets the screen point associated with the operation.
    /// </summary>
    /// <value>
    /// The screen point associated with the operation.
    /// </value>
    public PixelPoint? GetScreenPoint() => this.screenPoint;

    /// <summary>
    /// Sets the screen point associated with the operation.
    /// </summary>
    /// <value>
    /// The screen point associated with the operation.
    /// </value>
    public void SetScreenPoint(PixelPoint? value) => this.screenPoint = value;

    /// <summary>Gets the original pointer event args.</summary>
    /// <value>The original pointer event args.</value>
    public PointerPressedEventArgs GetSourceArgs() => this.sourceArgs;
  }
}
