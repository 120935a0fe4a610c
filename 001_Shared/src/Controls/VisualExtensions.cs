using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extension methods for visuals and Avalonia objects.
/// </summary>
public static class VisualExtensions
{
	/// <summary>
	/// Binds a property of the target object to a property of a source object.
	/// </summary>
	/// <param name="target">The object whose property is bound.</param>
	/// <param name="targetProperty">The bound property.</param>
	/// <param name="source">The object that provides the value.</param>
	/// <param name="sourceProperty">The property that provides the value.</param>
	/// <param name="mode">The binding mode.</param>
	/// <param name="converter">The optional value converter.</param>
	/// <param name="converterParameter">The optional converter parameter.</param>
	/// <returns>An <see cref="IDisposable"/> that removes the binding when disposed.</returns>
	public static IDisposable BindToProperty(this AvaloniaObject target, AvaloniaProperty targetProperty, object source, AvaloniaProperty sourceProperty,
		BindingMode mode = BindingMode.OneWay, IValueConverter? converter = null, object? converterParameter = null)
	{
		var path = new CompiledBindingPathBuilder()
			.Property(sourceProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
			.Build();
		var binding = new CompiledBindingExtension(path)
		{
			Source = source,
			Mode = mode,
			Converter = converter,
			ConverterParameter = converterParameter,
		};
		return target.Bind(targetProperty, binding);
	}

	/// <summary>
	/// Returns the first visible, enabled and focusable descendant of a visual, searching depth first.
	/// </summary>
	/// <param name="visual">The visual whose descendants are searched.</param>
	/// <returns>The first focusable descendant, if any.</returns>
	public static InputElement? GetFirstFocusableVisualDescendant(this Visual visual)
		=> visual.GetVisualDescendants().OfType<InputElement>()
			.FirstOrDefault(x => x.Focusable && x.IsEffectivelyEnabled && x.IsEffectivelyVisible);

	/// <summary>
	/// Returns the first visible, enabled descendant of a visual that is a tab stop, searching depth first.
	/// </summary>
	public static InputElement? GetFirstTabStopVisualDescendant(this Visual visual)
		=> visual.GetVisualDescendants().OfType<InputElement>()
			.FirstOrDefault(x => x.Focusable && x.IsTabStop && x.IsEffectivelyEnabled && x.IsEffectivelyVisible);

	/// <summary>
	/// Gets the element that has the keyboard focus in a top level.
	/// </summary>
	public static IInputElement? GetFocusedElement(this TopLevel topLevel) => topLevel.FocusManager?.GetFocusedElement();

	/// <summary>
	/// Returns whether the visual or one of its descendants has the keyboard focus.
	/// </summary>
	public static bool IsFocusWithin(this Visual visual)
		=> TopLevel.GetTopLevel(visual)?.FocusManager?.GetFocusedElement() is Visual focused && (focused == visual || visual.IsVisualAncestorOf(focused));

	/// <summary>
	/// Converts a size in device-independent units to screen pixels at the visual's scaling.
	/// </summary>
	public static PixelSize SizeToScreen(Visual visual, Size size)
		=> PixelSize.FromSize(size, TopLevel.GetTopLevel(visual)?.RenderScaling ?? 1);

	/// <summary>
	/// Asynchronously gets the element that has the keyboard focus in a top level.
	/// </summary>
	/// <param name="topLevel">The top level; none (a control that has left the tree) has no focused element.</param>
	/// <returns>The focused element, if any.</returns>
	public static Task<IInputElement?> GetFocusedElementAsync(this TopLevel? topLevel)
		=> Dispatcher.UIThread.InvokeAsync<IInputElement?>(() => topLevel?.FocusManager?.GetFocusedElement()).GetTask();

	/// <summary>
	/// Invalidates the measure of the visual and of its ancestors up to its templated parent.
	/// </summary>
	public static void InvalidateMeasureForAllVisualsInSameTemplate(Visual visual)
	{
		var templatedParent = visual.TemplatedParent;
		for (Visual? current = visual; current is not null && current != templatedParent; current = current.GetVisualParent())
			(current as Layoutable)?.InvalidateMeasure();
		(templatedParent as Layoutable)?.InvalidateMeasure();
	}

	/// <summary>
	/// Invalidates the measure of the visual and of its ancestors up to the first one of type <typeparamref name="T"/>,
	/// which is invalidated too when <paramref name="inclusive"/>.
	/// </summary>
	public static void InvalidateMeasureForVisualAncestorPath<T>(this Visual visual, bool inclusive)
	{
		for (Visual? current = visual; current is not null; current = current.GetVisualParent())
		{
			var isEnd = current is T && current != visual;
			if (!isEnd || inclusive)
				(current as Layoutable)?.InvalidateMeasure();
			if (isEnd)
				break;
		}
	}

	/// <summary>
	/// Returns whether a visual is attached to a visual tree with a root.
	/// </summary>
	/// <param name="visual">The visual.</param>
	public static bool IsAttachedToVisualTree(Visual visual) => visual.GetVisualRoot() is not null;

	/// <summary>
	/// Returns whether all radii of a <see cref="CornerRadius"/> are zero.
	/// </summary>
	/// <param name="value">The corner radius.</param>
	/// <returns><see langword="true"/> if all radii are zero; otherwise, <see langword="false"/>.</returns>
	public static bool IsZero(this CornerRadius value)
		=> (value.TopLeft == 0d) && (value.TopRight == 0d) && (value.BottomRight == 0d) && (value.BottomLeft == 0d);

	/// <summary>
	/// Returns whether all sides of a <see cref="Thickness"/> are zero.
	/// </summary>
	/// <param name="value">The thickness.</param>
	/// <returns><see langword="true"/> if all sides are zero; otherwise, <see langword="false"/>.</returns>
	public static bool IsZero(this Thickness value)
		=> (value.Left == 0d) && (value.Top == 0d) && (value.Right == 0d) && (value.Bottom == 0d);
}
