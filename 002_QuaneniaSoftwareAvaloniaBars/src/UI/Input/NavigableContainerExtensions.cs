using Avalonia;
using Avalonia.Controls;
using System;
using System.Linq;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Input {
	/// <summary>Provides extension methods for <see cref="INavigableContainer" /> instances.</summary>
	internal static class NavigableContainerExtensions {
		
		#region Private Methods
		
		/// <summary>
		/// Only Panel containers are navigated, in the order of their Children; any other container
		/// yields null for every direction.
		/// </summary>
		private static IInputElement GetControlInDirectionCore(this INavigableContainer container, NavigationDirection direction, Control from, Orientation orientation, Predicate<Control> childPredicate) {
			// A null predicate accepts every child.
			if (childPredicate == null) childPredicate = (c) => true;
			
			if (container is Panel panel) {
				bool isHorizontal = (orientation == Orientation.Horizontal);
				// When from is null or not a child, index is -1. Next then searches from the first
				// child, and Previous finds nothing because Take(-1) is empty.
				var index = (from != null ? panel.Children.IndexOf(from) : -1);
				
				switch (direction) {
				
					case NavigationDirection.First:
						return panel.Children.Where((c) => childPredicate(c)).FirstOrDefault();
					
					case NavigationDirection.Last:
						return panel.Children.Where((c) => childPredicate(c)).LastOrDefault();
					
					case NavigationDirection.Next:
						return panel.Children.Skip(index + 1).Where((c) => childPredicate(c)).FirstOrDefault();
					
					case NavigationDirection.Previous:
						return panel.Children.Take(index).Where((c) => childPredicate(c)).LastOrDefault();
					
					// Left and Right apply only to a horizontal orientation, and Up and Down only
					// to a vertical one. The cross-axis directions always return null here.
					case NavigationDirection.Left:
						return (isHorizontal ? panel.Children.Take(index).Where((c) => childPredicate(c)).LastOrDefault() : null);
					
					case NavigationDirection.Right:
						return (isHorizontal ? panel.Children.Skip(index + 1).Where((c) => childPredicate(c)).FirstOrDefault() : null);
					
					case NavigationDirection.Up:
						return (!isHorizontal ? panel.Children.Take(index).Where((c) => childPredicate(c)).LastOrDefault() : null);
					
					case NavigationDirection.Down:
						return (!isHorizontal ? panel.Children.Skip(index + 1).Where((c) => childPredicate(c)).FirstOrDefault() : null);
				}
			}
			
			return null;
		}
		
		#endregion
		
		#region Public Methods
		
		/// <summary>Gets the <see cref="IInputElement" /> that is in the specified direction relative to a specified child element.</summary>
		/// <param name="container">An <see cref="INavigableContainer" />.</param>
		/// <param name="direction">The desired <see cref="NavigationDirection" />.</param>
		/// <param name="from">A child <see cref="IInputElement" />.</param>
		/// <param name="wrap"><see langword="true" /> to wrap the direction; otherwise, <see langword="false" />.</param>
		/// <param name="childPredicate">A predicate that indicates if the child should be considered.  The default is <see langword="null" />.</param>
		/// <returns>The <see cref="IInputElement" /> that is in the specified direction relative to a specified child element.</returns>
		public static IInputElement GetControlInDirectionForOrientedPanel(this INavigableContainer container, NavigationDirection direction, IInputElement from, bool wrap, Predicate<Control> childPredicate = null) {
			// A container that is not an IOrientedElement is navigated as vertical.
			var orientation = (container as IOrientedElement)?.Orientation ?? Orientation.Vertical;
			return container.GetControlInDirectionForPanel(direction, from, wrap, orientation, childPredicate);
		}
		
		/// <summary>Gets the <see cref="IInputElement" /> that is in the specified direction relative to a specified child element.</summary>
		/// <param name="container">An <see cref="INavigableContainer" />.</param>
		/// <param name="direction">The desired <see cref="NavigationDirection" />.</param>
		/// <param name="from">A child <see cref="IInputElement" />.</param>
		/// <param name="wrap"><see langword="true" /> to wrap the direction; otherwise, <see langword="false" />.</param>
		/// <param name="orientation">The <see cref="Orientation" /> to consider.</param>
		/// <param name="childPredicate">A predicate that indicates if the child should be considered.  The default is <see langword="null" />.</param>
		/// <returns>The <see cref="IInputElement" /> that is in the specified direction relative to a specified child element.</returns>
		public static IInputElement GetControlInDirectionForPanel(this INavigableContainer container, NavigationDirection direction, IInputElement from, bool wrap, Orientation orientation, Predicate<Control> childPredicate = null) {
			var control = container.GetControlInDirectionCore(direction, from as Control, orientation, childPredicate);
			// Wrapping applies only after the plain lookup finds nothing. It then restarts from
			// the opposite end: First for forward directions and Last for backward ones.
			if ((control == null) && wrap) {
				var horz = (orientation == Orientation.Horizontal);
				
				// Get the opposite direction
				switch (direction) {
					// Down wraps only when vertical; in a horizontal panel it stays null.
					case NavigationDirection.Down:
						if (!horz)
							control = container.GetControlInDirectionCore(NavigationDirection.First, null, orientation, childPredicate);
						break;
					
					case NavigationDirection.Next:
					// PageDown and PageUp have no case in the core lookup, so they always arrive
					// here with null. With wrap on, they land on the first or last child.
					case NavigationDirection.PageDown:
						control = container.GetControlInDirectionCore(NavigationDirection.First, null, orientation, childPredicate);
						break;
					
					case NavigationDirection.Previous:
					case NavigationDirection.PageUp:
						control = container.GetControlInDirectionCore(NavigationDirection.Last, null, orientation, childPredicate);
						break;
					
					// Left and Right wrap only when horizontal; Up and Down wrap only when
					// vertical.
					case NavigationDirection.Left:
						if (horz)
							control = container.GetControlInDirectionCore(NavigationDirection.Last, null, orientation, childPredicate);
						break;
					
					case NavigationDirection.Right:
						if (horz)
							control = container.GetControlInDirectionCore(NavigationDirection.First, null, orientation, childPredicate);
						break;
					
					case NavigationDirection.Up:
						if (!horz)
							control = container.GetControlInDirectionCore(NavigationDirection.Last, null, orientation, childPredicate);
						break;
				}
			}
			
			return control;
		}
		
		#endregion
		
	}
}
