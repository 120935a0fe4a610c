namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using global::Avalonia;
using global::Avalonia.Data;

/// <summary>
/// Represents a class to help evaluate <see cref="IBinding"/> instances to determine their resulting values.
/// </summary>
internal class BindingExpressionHelper : StyledElement
{
	/// <summary>Identifies the <see cref="Value"/> dependency property.</summary>
	public static readonly StyledProperty<Object?> ValueProperty =
		AvaloniaProperty.Register<BindingExpressionHelper, Object?>(
			nameof(Value),
			default,
			defaultBindingMode: BindingMode.OneWay);

	/// <summary>Obtains the value from the <see cref="Value"/> dependency property when previously bound to the specified binding.</summary>
	/// <typeparam name="T">The <see cref="Type"/> to return.</typeparam>
	/// <param name="binding">The <see cref="IBinding"/> from which to retrieve the value.</param>
	/// <param name="dataContext">The <see cref="DataContext"/> value to assign to the underlying element to ensure proper binding evaluation.</param>
	/// <returns>The value of the <see cref="Value"/> dependency property when previously bound to the specified binding.</returns>
	public T? GetBindingValue<T>(IBinding binding, Object? dataContext)
		where T: class
	{
		// The finally block clears the binding and any data context it assigned, so each call
		// starts without leftover state from the previous one.
		try
		{
			// With a null data context the binding evaluates against whatever DataContext the
			// element already has, and that context is left in place afterwards.
			if (dataContext != null)
			{
				this.DataContext = dataContext;
			}

			this.Bind(ValueProperty, binding);

			// The value is read right after Bind. A value that is not a T comes back as null.
			return this.GetValue(ValueProperty) as T;
		}
		finally
		{
			this.ClearValue(ValueProperty);
			if (dataContext != null)
			{
				this.ClearValue(StyledElement.DataContextProperty);
			}
		}
	}

	/// <summary>Gets a value that indicates the last known value applied to the <see cref="Value"/> dependency property.</summary>
	/// <remarks>When using this property with a databinding expression, it can act as a way to evaluate a binding to determine the bound value.</remarks>
	public Object? Value
	{
		get => this.GetValue(ValueProperty);
		set => this.SetValue(ValueProperty, value);
	}
}
