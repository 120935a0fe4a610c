/*
 * Runs the drop-target side of a docking drag. It finds the hosts that can take the dragged host,
 * hit-tests the pointer against them and attaches the guide panel to the chosen host's site. It
 * also reads Ctrl, Shift and Escape from the top level while the drag lasts. TargetHosts is built
 * lazily and cached until ResetTargetMap clears it, and FindDockHostAtPoint reads it on every
 * hit-test. AttachToTopLevel and DetachFromTopLevel pair up so the tunnel key handlers are added
 * once and removed again. The CODE_ANALYSIS symbol makes the SuppressMessage attribute below take
 * effect.
 */
#define CODE_ANALYSIS
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal
{
	internal class DockGuideLayer : DragContext
	{
		/// <summary>
		/// Maps each candidate host to its site and the floating window holding it; a null window
		/// marks the site's primary host.
		/// </summary>
		private Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl>> targetHosts;
		private TopLevel attachedTopLevel;
		private DockSite guideDockSite;
		private readonly FloatingWindowControl floatingWindow;
		/// <summary>
		/// Window position at drag start, handed to CancelDrag when Escape is pressed.
		/// </summary>
		private readonly Point originalFloatingLocation;
		public DockGuideLayer(DockSite dockSite, DragSourceInfo dragInfo) : base(dockSite, dragInfo)
		{
			// With no drag info or no floating window the constructor returns early, so
			// originalFloatingLocation stays at (0,0).
			floatingWindow = (((object)dragInfo) == null) ? (null) : (dragInfo.GetFloatingWindow());
			if (floatingWindow == null)
			{
				return;
			}
			originalFloatingLocation = new Point(floatingWindow.Left, floatingWindow.Top);
			dockSite.BringFloatingWindowToFront(floatingWindow);
		}
		private Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl>> TargetHosts
		{
			get
			{
				// Built on first access only; ResetTargetMap sets the field to null so the next
				// access rebuilds it.
				if (targetHosts == null)
				{
					targetHosts = new Dictionary<DockHost, Tuple<DockSite, FloatingWindowControl>>();
					DockSite dockSite = DockSite;
					if (((object)dockSite) != null)
					{
						DockHost draggedHost = DraggedDockHost;
						foreach (DockHost host in dockSite.GetDockHosts())
						{
							// The dragged host is left out so it can never be offered as its own
							// drop target.
							if (((object)host != null) && ((object)host != (object)draggedHost))
							{
								DockSite hostSite = host.DockSite;
								if (((object)hostSite) != null)
								{
									if (((object)hostSite.PrimaryDockHost) == (object)host)
									{
										targetHosts[host] = Tuple.Create(hostSite, (FloatingWindowControl)null);
									}
									else
									{
										FloatingWindowControl hostWindow = host.FindAncestorOfType<FloatingWindowControl>();
										// A non-primary host counts only when it sits in a
										// floating window that its site reports as visible.
										if (((object)hostWindow != null) && (hostSite.IsFloatingWindowVisible(hostWindow)))
										{
											targetHosts[host] = Tuple.Create(hostSite, hostWindow);
										}
									}
								}
							}
						}
					}
				}
				return targetHosts;
			}
		}
		private void SetTopLevel(TopLevel topLevel)
		{
			// Returning on the same instance keeps handlers from being added twice.
			if ((object)(attachedTopLevel) == (object)(topLevel))
			{
				return;
			}
			if ((object)(attachedTopLevel) != null)
			{
				attachedTopLevel.RemoveHandler(InputElement.KeyUpEvent, OnTopLevelKeyUp);
				attachedTopLevel.RemoveHandler(InputElement.KeyDownEvent, OnTopLevelKeyDown);
			}

			if ((object)(attachedTopLevel = topLevel) == null)
			{
				return;
			}

			// Tunnel routing lets these handlers see modifier keys before child controls; already
			// handled events are not received.
			attachedTopLevel.AddHandler(InputElement.KeyUpEvent, OnTopLevelKeyUp, RoutingStrategies.Tunnel, false);
			attachedTopLevel.AddHandler(InputElement.KeyDownEvent, OnTopLevelKeyDown, RoutingStrategies.Tunnel, false);
		}
		private void OnTopLevelKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LeftCtrl:
				case Key.RightCtrl:
					e.Handled = true;
					// Ctrl re-evaluates the target at once, while Shift only sets state that
					// FindDockHostAtPoint reads on its next hit-test.
					SetCtrlDown(true);
					UpdateTarget();
					break;
				case Key.LeftShift:
				case Key.RightShift:
					e.Handled = true;
					SetShiftDown(true);
					break;
				case Key.Escape:
					e.Handled = true;
					CancelDrag(originalFloatingLocation);
					break;
			}
		}
		private void OnTopLevelKeyUp(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.LeftCtrl:
				case Key.RightCtrl:
					e.Handled = true;
					SetCtrlDown(false);
					UpdateTarget();
					break;
				case Key.LeftShift:
				case Key.RightShift:
					e.Handled = true;
					SetShiftDown(false);
					break;
			}
		}
		protected override void ResetTargetSite()
		{
			if ((object)guideDockSite != null)
			{
				guideDockSite.GuidePanel = null;
				guideDockSite = null;
			}

			base.ResetTargetSite();
		}
		/// <summary>
		/// Falls back to the untransformed point when no guide panel is attached or no transform
		/// exists between the site and the panel.
		/// </summary>
		protected override Point ToGuideSpace(Control control, Point point)
		{
			DockGuidePanel guidePanel;
			if ((((object)guideDockSite) == null) || ((object)(guidePanel = guideDockSite.GuidePanel) == null))
			{
				return point;
			}
			return guideDockSite.TransformToVisual(guidePanel)?.Transform(point) ?? point;
		}
		/// <summary>
		/// Maps a point from the dragging site's space into another site's space; it is unchanged
		/// for the same site or when no transform is available.
		/// </summary>
		protected override Point TransformPointBetweenSites(DockSite dockSite, Point point)
		{
			DockSite sourceSite;
			Matrix? transform;
			if ((((object)(sourceSite = DockSite)) == null) || ((object)dockSite == null) || ((object)sourceSite == (object)dockSite))
			{
				return point;
			}
			if ((transform = sourceSite.TransformToVisual(dockSite)).HasValue == false)
			{
				return point;
			}
			return transform.GetValueOrDefault().Transform(point);
		}
		protected override void SetGuidePanel(DockGuidePanel dockGuidePanel)
		{
			if ((object)dockGuidePanel == null)
			{
				throw new ArgumentNullException("dockGuidePanel");
			}
			// The previous site's panel is cleared first, so at most one site shows the guide at a
			// time.
			if (((object)guideDockSite) != null)
			{
				guideDockSite.GuidePanel = null;
				guideDockSite = null;
			}
			DockHost targetHost;
			if (((object)(targetHost = GetTargetHost()) == null))
			{
				return;
			}
			guideDockSite = targetHost.DockSite;
			if ((((object)guideDockSite) != null))
			{
				guideDockSite.GuidePanel = dockGuidePanel;
			}
		}
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		protected override DockHost FindDockHostAtPoint(Point point)
		{
			List<Tuple<Rect, DockHost>> candidates = null;
			FloatingWindowControl hitWindow = null;
			// Highest ZIndex first, so the topmost floating window wins; entries for primary hosts
			// have no window and sort as 0.
			IEnumerable<Tuple<DockSite, FloatingWindowControl>> orderedSites = TargetHosts.Values?.OrderByDescending(x => x?.Item2?.ZIndex ?? 0);
			if (orderedSites != null)
			{
				foreach (Tuple<DockSite, FloatingWindowControl> entry in orderedSites)
				{
					DockSite site = entry.Item1;
					if ((object)site == null)
					{
						continue;
					}
					Point sitePoint = TransformPointBetweenSites(site, point);
					FloatingWindowControl window = entry.Item2;
					if ((object)window == null)
					{
						// A hit on a primary site only adds a candidate and the loop goes on, so a
						// window later in the order can still claim the point.
						Rect siteBounds = new Rect(0, 0, site.Bounds.Width, site.Bounds.Height);
						if (!siteBounds.Contains(sitePoint))
						{
							continue;
						}
						if (candidates == null)
						{
							candidates = new List<Tuple<Rect, DockHost>>();
						}
						candidates.Add(Tuple.Create(siteBounds, site.PrimaryDockHost));
					}
					else
					{
						Rect windowBounds = new Rect(0, 0, window.Bounds.Width, window.Bounds.Height);
						// The window's origin is mapped into the site's space so its bounds can be
						// compared with sitePoint.
						Point windowPosition = window.TransformToVisual(site)?.Transform(windowBounds.Position) ?? windowBounds.Position;
						windowBounds = new Rect(windowPosition, windowBounds.Size);
						if (windowBounds.Contains(sitePoint))
						{
							hitWindow = window;
							// The first window hit ends the search, and its hosts are collected in
							// the next pass.
							break;
						}
					}
				}
			}
			if ((object)hitWindow != null)
			{
				// Every host in the hit window whose bounds contain the point becomes a candidate,
				// so nested hosts give several candidates.
				foreach (KeyValuePair<DockHost, Tuple<DockSite, FloatingWindowControl>> pair in TargetHosts)
				{
					DockSite site = pair.Value.Item1;
					FloatingWindowControl window = pair.Value.Item2;
					if (((object)site == null) || ((object)window != (object)hitWindow))
					{
						continue;
					}
					Point sitePoint = TransformPointBetweenSites(site, point);
					DockHost host = pair.Key;
					Point hostPosition = host.TransformToVisual(site)?.Transform(default(Point)) ?? default(Point);
					Rect hostBounds = new Rect(hostPosition, host.Bounds.Size);
					if (!hostBounds.Contains(sitePoint))
					{
						continue;
					}
					if (candidates == null)
					{
						candidates = new List<Tuple<Rect, DockHost>>();
					}
					candidates.Add(Tuple.Create(hostBounds, host));
				}
			}
			if (candidates == null)
			{
				return null;
			}
			if (candidates.Count == 1)
			{
				return candidates[0].Item2;
			}
			// A rectangle that contains the other sorts first, giving an outer-to-inner order;
			// with A enclosing B the list reads A, B.
			candidates.Sort((x, y) => !x.Item1.Contains(y.Item1) ? 1 : -1);
			// Picks the innermost candidate whose host belongs to the site that started the drag.
			int index = candidates.FindLastIndex(new Predicate<Tuple<Rect, DockHost>>(IsOnDockSite));
			if (index == -1)
			{
				// Without such a candidate, depth counts the dragging site's ancestor hosts that
				// are targets, capped at the last index; 2 ancestors with 4 candidates give index
				// 2.
				int depth = 0;
				DockHost ancestorHost = DockSite.FindAncestorOfType<DockHost>();
				while ((object)ancestorHost != null)
				{
					if (TargetHosts.ContainsKey(ancestorHost))
					{
						depth++;
					}
					ancestorHost = ancestorHost.FindAncestorOfType<DockHost>();
				}
				index = Math.Min(candidates.Count - 1, depth);
			}
			if (index != -1)
			{
				// Shift moves one level: to the next inner candidate, or one step outward when
				// already innermost; with 3 candidates and index 2 it returns index 1.
				if (!IsShiftDown())
				{
					return candidates[index].Item2;
				}
				if (index != candidates.Count - 1)
				{
					return candidates[Math.Min(candidates.Count - 1, index + 1)].Item2;
				}
				return candidates[Math.Max(0, index - 1)].Item2;
			}
			return candidates[Math.Max(0, candidates.Count - (IsShiftDown() ? 2 : 1))].Item2;
		}
		public override void ResetTargetMap()
		{
			targetHosts = null;
		}
		protected override void AttachToTopLevel()
		{
			base.AttachToTopLevel();
			// Prefers the dragged host's top level and falls back to its site's top level when the
			// host has none.
			TopLevel topLevel = TopLevel.GetTopLevel(DraggedDockHost);
			if ((topLevel == null))
			{
				DockSite dockSite = DraggedDockHost.DockSite;
				if ((dockSite != null))
				{
					topLevel = TopLevel.GetTopLevel(dockSite);
				}
			}

			SetTopLevel(topLevel);
		}
		protected override void DetachFromTopLevel()
		{
			// Key handlers are removed before the base detaches.
			SetTopLevel(null);
			base.DetachFromTopLevel();
		}
		protected override void UpdateFloatingWindow()
		{
			Tuple<DockSite, FloatingWindowControl> entry;
			DockHost targetHost;
			DockSite targetSite;
			// Nothing to do without a dragged window, a target host, its site or a cached entry
			// for it.
			if ((((object)floatingWindow) == null) || ((object)(targetHost = GetTargetHost()) == null) || ((object)(targetSite = targetHost.DockSite) == null) || (false == TargetHosts.TryGetValue(targetHost, out entry)))
			{
				return;
			}
			FloatingWindowControl targetWindow = entry?.Item2;
			// Skips targets on a primary site (no window) and targets inside the dragged window
			// itself.
			if (((object)targetWindow == null) || ((object)targetWindow == (object)floatingWindow))
			{
				return;
			}
			targetSite.KeepDraggedWindowAbove(targetWindow, floatingWindow);
		}
		/// <summary>
		/// Matches candidates whose host belongs to the site that drives this drag.
		/// </summary>
		private bool IsOnDockSite(Tuple<Rect, DockHost> x)
		{
			return (((object)x.Item2?.DockSite) == (object)DockSite);
		}
	}
}
