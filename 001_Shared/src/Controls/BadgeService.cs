using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides functionality to attach badges to visual elements.
/// </summary>
public class BadgeService
{
	/// <summary>
	/// Identifies the attached <see cref="Badge"/> property.
	/// </summary>
	public static readonly AttachedProperty<Badge?> BadgeProperty = AvaloniaProperty.RegisterAttached<Visual, Badge?>(
		"Badge", typeof(BadgeService));

	/// <summary>
	/// Identifies the attached <see cref="HorizontalAlignment"/> property.
	/// </summary>
	public static readonly AttachedProperty<AdornmentHorizontalAlignment> HorizontalAlignmentProperty = AvaloniaProperty.RegisterAttached<Visual, AdornmentHorizontalAlignment>(
		"HorizontalAlignment", typeof(BadgeService), AdornmentHorizontalAlignment.Right);

	/// <summary>
	/// Identifies the attached <see cref="HorizontalOffsetProperty"/> property.
	/// </summary>
	public static readonly AttachedProperty<double> HorizontalOffsetProperty = AvaloniaProperty.RegisterAttached<Visual, double>(
		"HorizontalOffset", typeof(BadgeService), 0);

	/// <summary>
	/// Identifies the attached <see cref="VerticalAlignment"/> property.
	/// </summary>
	public static readonly AttachedProperty<AdornmentVerticalAlignment> VerticalAlignmentProperty = AvaloniaProperty.RegisterAttached<Visual, AdornmentVerticalAlignment>(
		"VerticalAlignment", typeof(BadgeService), AdornmentVerticalAlignment.Top);

	/// <summary>
	/// Identifies the attached <see cref="VerticalOffset"/> property.
	/// </summary>
	public static readonly AttachedProperty<double> VerticalOffsetProperty = AvaloniaProperty.RegisterAttached<Visual, double>(
		"VerticalOffset", typeof(BadgeService), 0);

	/// <summary>
	/// The table holds the adorner for each adorned visual. Its weak keys let a visual be collected
	/// together with its adorner without ever clearing the property. Every access goes through
	/// syncLock.
	/// </summary>
	private static readonly ConditionalWeakTable<Visual, BadgeAdorner> mappings = new();
	private static readonly object syncLock = new();

	/// <summary>
	/// Initializes static members of the <see cref="BadgeService"/> class.
	/// </summary>
	static BadgeService()
	{
		// These class handlers are registered once for every Visual, so any visual that sets these
		// attached properties is handled here.
		BadgeProperty.Changed.AddClassHandler<Visual>(BadgeOnChanged);
		// Alignment and offset changes only move an existing adorner. Setting them on a visual
		// with no badge does nothing until a badge is attached.
		HorizontalAlignmentProperty.Changed.AddClassHandler<Visual>(BadgeOnAdornmentChanged);
		HorizontalOffsetProperty.Changed.AddClassHandler<Visual>(BadgeOnAdornmentChanged);
		VerticalAlignmentProperty.Changed.AddClassHandler<Visual>(BadgeOnAdornmentChanged);
		VerticalOffsetProperty.Changed.AddClassHandler<Visual>(BadgeOnAdornmentChanged);
	}

	/// <summary>
	/// Prevents instances of the <see cref="BadgeService"/> class from being created.
	/// </summary>
	private BadgeService()
	{
	}

	/// <summary>
	/// Occurs when one or more badge properties change.
	/// </summary>
	/// <param name="c">The <see cref="T:Avalonia.AvaloniaObject" /> on which the property changed.</param>
	/// <param name="e">A <see cref="T:Avalonia.AvaloniaPropertyChangedEventArgs" /> describing the change that occurred.</param>
	private static void BadgeOnAdornmentChanged(
		AvaloniaObject c,
		AvaloniaPropertyChangedEventArgs e)
	{
		// The properties are registered on Visual, but the handler signature takes AvaloniaObject,
		// so other senders are ignored.
		if (c is not Visual visual) return;

		if (TryGetBadgeAdorner(visual, out var adorner))
		{
			adorner.UpdatePosition();
		}
	}

	/// <summary>
	/// Occurs when the <see cref="BadgeProperty"/> is changed.
	/// </summary>
	/// <param name="c">The <see cref="T:Avalonia.AvaloniaObject" /> on which the property changed.</param>
	/// <param name="e">A <see cref="T:Avalonia.AvaloniaPropertyChangedEventArgs" /> describing the change that occurred.</param>
	private static void BadgeOnChanged(
		AvaloniaObject c,
		AvaloniaPropertyChangedEventArgs e)
	{
		if (c is not Visual visual) return;

		var (oldValue, newValue) = e.GetOldAndNewValue<Badge?>();

		// Changing from null to null needs no adorner work.
		if (oldValue == null && newValue == null) return;

		lock (syncLock)
		{
			// Undo old binding
			if (oldValue != null)
			{
				// Dispose of the related adorner
				if (mappings.TryGetValue(visual, out var oldAdorner))
				{
					// The mapping is removed before disposing, so a concurrent TryGetBadgeAdorner
					// never returns a disposed adorner.
					mappings.Remove(visual);
					oldAdorner.Dispose();
				}
			}

			// Apply new binding
			if (newValue != null)
			{
				var adorner = new BadgeAdorner(newValue, visual);
				// ConditionalWeakTable.Add throws when the key already exists, so any leftover
				// entry is removed first. This matters when the old value had no adorner mapped.
				mappings.Remove(visual);
				mappings.Add(visual, adorner);
			}
		}
	}

	/// <summary>
	/// Attempts to find the <see cref="BadgeAdorner"/> associated with the specified <see cref="Visual"/>.
	/// </summary>
	/// <param name="visual">The parent <see cref="Visual"/>.</param>
	/// <param name="adorner">When this method returns, contains the <see cref="BadgeAdorner"/> associated with the specified <paramref name="visual"/> or <see langword="null"/> if no association is found.</param>
	/// <returns><see langword="true"/> when an adorner is found; otherwise, <see langword="false"/>.</returns>
	private static bool TryGetBadgeAdorner(
		Visual visual,
		[NotNullWhen(true)] out BadgeAdorner? adorner)
	{
		// Taking the same lock as BadgeOnChanged means a lookup never sees the table halfway
		// through a replace.
		lock (syncLock)
		{
			return mappings.TryGetValue(visual, out adorner);
		}
	}

	/// <summary>
	/// Gets the value of the <see cref="BadgeProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> from which to retrieve the attached property value.</param>
	/// <returns>The value of the <see cref="BadgeProperty"/> on the specified <see cref="AvaloniaObject"/>.</returns>
	public static Badge? GetBadge(AvaloniaObject obj)
	{
		return obj.GetValue(BadgeProperty);
	}

	/// <summary>
	/// Sets the value of the <see cref="BadgeProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> on which to set the attached property value.</param>
	/// <param name="value">The value to set for the <see cref="BadgeProperty"/> on the specified <see cref="AvaloniaObject"/>.</param>
	public static void SetBadge(AvaloniaObject obj, Badge? value)
	{
		if (value != null)
		{
			// Force setter
			var isActive = value.IsActive;
			// Toggling IsActive off and then back on raises an IsActive change after the badge is
			// attached. The badge then re-coerces IsVisible against the adorned element and
			// applies :show. An inactive badge is left untouched.
			if (isActive)
				value.IsActive = false;
			obj.SetValue(BadgeProperty, value);
			value.IsActive = isActive;
		}
		else
		{
			// A null value clears the property, and BadgeOnChanged then disposes the visual's
			// adorner.
			obj.SetValue(BadgeProperty, value);
		}
	}

	/// <summary>
	/// Gets the value of the <see cref="HorizontalAlignmentProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> from which to retrieve the attached property value.</param>
	/// <returns>The value of the <see cref="HorizontalAlignmentProperty"/> on the specified <see cref="AvaloniaObject"/>.</returns>
	public static AdornmentHorizontalAlignment GetHorizontalAlignment(AvaloniaObject obj)
	{
		return obj.GetValue(HorizontalAlignmentProperty);
	}

	/// <summary>
	/// Sets the value of the <see cref="HorizontalAlignmentProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> on which to set the attached property value.</param>
	/// <param name="value">The value to set for the <see cref="HorizontalAlignmentProperty"/> on the specified <see cref="AvaloniaObject"/>.</param>
	public static void SetHorizontalAlignment(AvaloniaObject obj, AdornmentHorizontalAlignment value)
	{
		obj.SetValue(HorizontalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets the value of the <see cref="HorizontalOffsetProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> from which to retrieve the attached property value.</param>
	/// <returns>The value of the <see cref="HorizontalOffsetProperty"/> on the specified <see cref="AvaloniaObject"/>.</returns>
	public static double GetHorizontalOffset(AvaloniaObject obj)
	{
		return obj.GetValue(HorizontalOffsetProperty);
	}

	/// <summary>
	/// Sets the value of the <see cref="HorizontalOffsetProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> on which to set the attached property value.</param>
	/// <param name="value">The value to set for the <see cref="HorizontalOffsetProperty"/> on the specified <see cref="AvaloniaObject"/>.</param>
	public static void SetHorizontalOffset(AvaloniaObject obj, double value)
	{
		obj.SetValue(HorizontalOffsetProperty, value);
	}

	/// <summary>
	/// Gets the value of the <see cref="VerticalAlignmentProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> from which to retrieve the attached property value.</param>
	/// <returns>The value of the <see cref="VerticalAlignmentProperty"/> on the specified <see cref="AvaloniaObject"/>.</returns>
	public static AdornmentVerticalAlignment GetVerticalAlignment(AvaloniaObject obj)
	{
		return obj.GetValue(VerticalAlignmentProperty);
	}

	/// <summary>
	/// Sets the value of the <see cref="VerticalAlignmentProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> on which to set the attached property value.</param>
	/// <param name="value">The value to set for the <see cref="VerticalAlignmentProperty"/> on the specified <see cref="AvaloniaObject"/>.</param>
	public static void SetVerticalAlignment(AvaloniaObject obj, AdornmentVerticalAlignment value)
	{
		obj.SetValue(VerticalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets the value of the <see cref="VerticalOffsetProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> from which to retrieve the attached property value.</param>
	/// <returns>The value of the <see cref="VerticalOffsetProperty"/> on the specified <see cref="AvaloniaObject"/>.</returns>
	public static double GetVerticalOffset(AvaloniaObject obj)
	{
		return obj.GetValue(VerticalOffsetProperty);
	}

	/// <summary>
	/// Sets the value of the <see cref="VerticalOffsetProperty"/> on a given <see cref="AvaloniaObject"/>.
	/// </summary>
	/// <param name="obj">The <see cref="AvaloniaObject"/> on which to set the attached property value.</param>
	/// <param name="value">The value to set for the <see cref="VerticalOffsetProperty"/> on the specified <see cref="AvaloniaObject"/>.</param>
	public static void SetVerticalOffset(AvaloniaObject obj, double value)
	{
		obj.SetValue(VerticalOffsetProperty, value);
	}
}
