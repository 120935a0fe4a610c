/*
 * Defines a templated spinner that draws nothing itself; its template and styles do the drawing,
 * driven by three styled properties and one computed value. IsSpinning switches the :clockwise and
 * :stopped pseudo-classes through a class handler. Measure asks for a square, and arrange derives
 * the read-only Radius from the padded size for the template to bind to.
 */
using System;
using System.Runtime.Versioning;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Mixins;
using Avalonia.Controls.Platform;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.VisualTree;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Rendering;
using Avalonia.Styling;
using Avalonia.Utilities;
using Avalonia.Threading;
using QuaneniaSoftware.Properties.Fundamentals;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

[PseudoClasses(new string[] { ":stopped", ":clockwise" })]
public class RingSpinner : TemplatedControl
{
  public static readonly StyledProperty<bool> IsSpinningProperty;

  public static readonly StyledProperty<PenLineCap> LineCapProperty;

  public static readonly StyledProperty<double> LineThicknessProperty;

  public static readonly DirectProperty<RingSpinner, double> RadiusProperty;

  private double radius;

  static RingSpinner()
  {
    // All three styled properties are registered as non-inheriting with one-way default binding.
    // Only IsSpinning gets a change handler, added right after these registrations, because it
    // alone drives the pseudo-classes.
    IsSpinningProperty = AvaloniaProperty.Register<RingSpinner, bool>("IsSpinning", false, false, BindingMode.OneWay, (Func<bool, bool>) null, (Func<AvaloniaObject, bool, bool>) null, false);
    LineCapProperty = AvaloniaProperty.Register<RingSpinner, PenLineCap>("LineCap", PenLineCap.Round, false, BindingMode.OneWay, (Func<PenLineCap, bool>) null, (Func<AvaloniaObject, PenLineCap, PenLineCap>) null, false);
    LineThicknessProperty = AvaloniaProperty.Register<RingSpinner, double>("LineThickness", 2.0, false, BindingMode.OneWay, (Func<double, bool>) null, (Func<AvaloniaObject, double, double>) null, false);
    ((AvaloniaProperty<bool>) RingSpinner.IsSpinningProperty).Changed.AddClassHandler<RingSpinner>((Action<RingSpinner, AvaloniaPropertyChangedEventArgs>) ((x, e) => x.UpdateVisualStates()));
    // Radius is registered with a getter and no setter, so bindings can read it but only the
    // private setter, called during arrange, can change it.
    RingSpinner.RadiusProperty = AvaloniaProperty.RegisterDirect<RingSpinner, double>("Radius", (Func<RingSpinner, double>) (x => x.Radius), (Action<RingSpinner, double>) null, 0.0, BindingMode.OneWay, false);
  }

  public RingSpinner()
  {
    AssemblyInfo.Instance.ValidateLicense((object) this);
    // The pseudo-classes are set here because the class handler fires only on changes. With
    // IsSpinning left at its default of false no change is raised, and :stopped would otherwise
    // never be set.
    this.UpdateVisualStates();
  }

  private void UpdateVisualStates()
  {
    bool isSpinning = this.IsSpinning;
    // The two pseudo-classes are always set to opposite values, so exactly one of them is present
    // at any time.
    this.PseudoClasses.SetWorkaround(":clockwise", isSpinning);
    this.PseudoClasses.SetWorkaround(":stopped", !isSpinning);
  }

  protected override Size ArrangeOverride(Size finalSize)
  {
    Size size = base.ArrangeOverride(finalSize);
    Thickness padding = this.Padding;
    // Radius is half the smaller padded dimension, with each dimension clamped at zero. For
    // example, a final size of 100 by 60 with padding 10 on every side leaves 80 and 40, so Radius
    // becomes 20.
    this.Radius = Math.Min(Math.Max(0.0, finalSize.Width - padding.Left - padding.Right), Math.Max(0.0, finalSize.Height - padding.Top - padding.Bottom)) / 2.0;
    return size;
  }

  public bool IsSpinning
  {
    get => this.GetValue<bool>(RingSpinner.IsSpinningProperty);
    set => this.SetValue<bool>(RingSpinner.IsSpinningProperty, value, BindingPriority.LocalValue);
  }

  public PenLineCap LineCap
  {
    get => this.GetValue<PenLineCap>(RingSpinner.LineCapProperty);
    set => this.SetValue<PenLineCap>(RingSpinner.LineCapProperty, value, BindingPriority.LocalValue);
  }

  public double LineThickness
  {
    get => this.GetValue<double>(RingSpinner.LineThicknessProperty);
    set => this.SetValue<double>(RingSpinner.LineThicknessProperty, value, BindingPriority.LocalValue);
  }

  protected override Size MeasureOverride(Size availableSize)
  {
    base.MeasureOverride(availableSize);
    // The desired size is always square: the available width when finite, otherwise the available
    // height when finite, otherwise 16. For example, 200 by 50 available yields 200 by 200.
    double length = 16.0;
    if (double.IsPositiveInfinity(availableSize.Width))
    {
      if (!double.IsPositiveInfinity(availableSize.Height))
        length = availableSize.Height;
    }
    else
      length = availableSize.Width;
    return new Size(length, length);
  }

  public double Radius
  {
    get => this.radius;
    // SetAndRaise writes the field and raises a change notification only when the value differs,
    // so repeated arrange passes at the same size notify nothing.
    private set => this.SetAndRaise<double>(RingSpinner.RadiusProperty, ref this.radius, value);
  }
}
