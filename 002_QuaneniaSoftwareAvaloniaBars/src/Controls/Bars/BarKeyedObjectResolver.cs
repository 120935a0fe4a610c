namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Logging;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Styling;
using global::Avalonia.VisualTree;

/// <summary>Represents the ability to resolve keyed objects by searching the logical tree.</summary>
internal abstract class BarKeyedObjectResolver
{
	/// <summary>
	/// May be null, so every use goes through a null-conditional call.
	/// </summary>
	private static readonly Logger? logger;
	private static readonly IEnumerable<AvaloniaObject> EmptyLogicalChildren = Enumerable.Empty<AvaloniaObject>();

	static BarKeyedObjectResolver() => BarKeyedObjectResolver.logger = LoggerFactory.DefaultInstance.CreateLogger(nameof(BarKeyedObjectResolver));
	/// <summary>
	/// Lazy, and yields nothing for a null or non-visual object.
	/// </summary>
	private static IEnumerable<Visual> EnumerateChildVisuals(Visual ?obj)
	{
		if (obj != null)
		{
			using var visualChildrenEnumerator = obj.GetVisualChildren().GetEnumerator();
			while (visualChildrenEnumerator.MoveNext())
			{
				yield return visualChildrenEnumerator.Current;
			}
		}

	}

	/// <summary>
	/// A null collection gives an empty sequence. Entries that are not AvaloniaObject are skipped.
	/// </summary>
	private static IEnumerable<AvaloniaObject> AsEnumerable(IEnumerable? enumerable) => (enumerable?.OfType<AvaloniaObject>()) ?? BarKeyedObjectResolver.EmptyLogicalChildren;
	/// <summary>
	/// Content that is not an AvaloniaObject, such as plain text, has no children to search.
	/// </summary>
	private static IEnumerable<AvaloniaObject> AsEnumerable(Object? obj) => 
		(obj is not AvaloniaObject avaloniaObject) ? BarKeyedObjectResolver.EmptyLogicalChildren : new[] { avaloniaObject };

	/// <summary>Returns the child object(s) of the specified logical element, if any.</summary>
	private static IEnumerable<AvaloniaObject> GetLogicalChildren(AvaloniaObject avaloniaObject) => avaloniaObject switch
	{
		Ribbon ribbon => 
			AsEnumerable(ribbon.QuickAccessToolBar?.Items).Concat(
			AsEnumerable(ribbon.QuickAccessToolBar?.CommonItems)).Concat(
			AsEnumerable(ribbon.Items)).Concat(
			AsEnumerable(ribbon.Backstage?.Items)),
		BarButton => EmptyLogicalChildren,
		ContentControl contentControl => AsEnumerable(contentControl.Content),
		ItemsControl itemsControl => AsEnumerable(itemsControl.Items),
		_ => EnumerateChildVisuals(avaloniaObject as Visual)
	};

	/// <summary>Finds an element in the logical tree that has a <see cref="BarControlService.KeyProperty"/> value that matches the specified key.</summary>
	/// <returns>An object that has a <see cref="BarControlService.KeyProperty"/> value that matches the specified key.</returns>
	public static Object? Find(AvaloniaObject? rootElement, String key)
	{
		// Depth-first, pre-order search. The root is tested before its children, and the first
		// match wins. Keys are compared with ordinal string equality.
		if (rootElement == null)
		{
			return default;
		}

		if (GetObjectKey(rootElement) == key)
		{
			return rootElement;
		}

		using var scope = logger?.BeginScope();

		// Child order comes from GetLogicalChildren. For a Ribbon, the quick access toolbar comes
		// before the ribbon items and the backstage. BarButton children are never searched.
		foreach (var logicalChild in GetLogicalChildren(rootElement))
		{
			var matchingLogicalChild = Find(logicalChild, key);
			if (matchingLogicalChild != null)
			{
				return matchingLogicalChild;
			}
		}

		return default;
	}

	/// <summary>Retrieves the <see cref="BarControlService.KeyProperty"/> value from the specified object.</summary>
	public static String? GetObjectKey(Object? item)
	{
		var obj = item as AvaloniaObject;
		return obj != null ?
			BarControlService.GetKey(obj) :
			default;
	}
}
