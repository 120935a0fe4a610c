/*
 * Delays the opening and closing of a dock host's auto-hide popup with two dispatcher timers.
 * BeginAutoHide records a pending tool window and starts the open timer, and that timer's tick
 * activates the window. EndAutoHide clears the pending window and starts the close timer, and that
 * timer's tick closes the popup unless closing is suppressed or the host must keep it open.
 * SuppressAutoHide and ResumeAutoHide stop and restart the close countdown. Both timers are
 * created on first use, and each delay is read from the dock site and is never less than 100 ms.
 */
namespace QuaneniaSoftware.Internal;

using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using System;
using Avalonia;
using Avalonia.Threading;

/// <summary>
/// Provides management support for auto-hide tool windows.
/// </summary>
internal class AutoHidePopupController
{
	private readonly DockHost dockHost;

	/// <summary>
	/// Set only by SuppressAutoHide and cleared by the other public methods. While it is set, the
	/// first close branch of the close tick is skipped.
	/// </summary>
	private bool isSuppressed;

	private DispatcherTimer closeTimer;

	private DispatcherTimer openTimer;

	/// <summary>
	/// Window that waits for the open timer. Null means no open is pending, which the close tick
	/// requires before its first branch can close the popup.
	/// </summary>
	private ToolWindow pendingToolWindow;

	public AutoHidePopupController(DockHost dockHost)
	{
		this.dockHost = dockHost ?? throw new ArgumentNullException("dockHost");
	}

	public void SuppressAutoHide()
	{
		isSuppressed = true;
		if (dockHost.IsAutoHidePopupOpen)
		{
			StopCloseTimer();
		}
	}

	public void ResumeAutoHide()
	{
		isSuppressed = false;
		if (dockHost.IsAutoHidePopupOpen && dockHost.DockSite != null && !dockHost.ShouldKeepAutoHidePopupOpen())
		{
			StartCloseTimer();
		}
	}

	public void BeginAutoHide(ToolWindow toolWindow, bool force)
	{
		isSuppressed = false;
		if (toolWindow != null && dockHost.AutoHidePopupToolWindow == toolWindow)
		{
			// Moving back to the window the popup already shows cancels a close that is counting
			// down.
			StopCloseTimer();
		}
		if (toolWindow != null && dockHost.DockSite != null && (force || dockHost.DockSite.AutoHidePopupOpensOnMouseHover))
		{
			// Only a different window schedules an open. StartOpenTimer restarts the countdown, so
			// a later window replaces an earlier pending one.
			if (dockHost.AutoHidePopupToolWindow != toolWindow)
			{
				pendingToolWindow = toolWindow;
				StartOpenTimer();
			}
		}
		else
		{
			pendingToolWindow = null;
			StopOpenTimer();
		}
	}

	public void EndAutoHide(ToolWindow toolWindow, bool force)
	{
		isSuppressed = false;
		pendingToolWindow = null;
		StopOpenTimer();
		if (dockHost.IsAutoHidePopupOpen && dockHost.DockSite != null && !dockHost.ShouldKeepAutoHidePopupOpen())
		{
			if (force || dockHost.DockSite.AutoHidePopupOpensOnMouseHover || (toolWindow != null && !toolWindow.IsActive))
			{
				StartCloseTimer();
			}
		}
	}

	private void StartCloseTimer()
	{
		if (closeTimer == null)
		{
			closeTimer = new DispatcherTimer();
			closeTimer.Tick += OnCloseTimerTick;
		}
		// A close countdown that is already running is not restarted, so repeated calls keep the
		// first deadline.
		if (!closeTimer.IsEnabled)
		{
			closeTimer.Interval = TimeSpan.FromMilliseconds(GetCloseDelay());
			closeTimer.Start();
		}
	}

	private void StartOpenTimer()
	{
		StopOpenTimer();
		if (openTimer == null)
		{
			openTimer = new DispatcherTimer();
			openTimer.Tick += OnOpenTimerTick;
		}
		openTimer.Interval = TimeSpan.FromMilliseconds(GetOpenDelay());
		openTimer.Start();
	}

	private void OnCloseTimerTick(object sender, object e)
	{
		StopCloseTimer();
		if (dockHost.IsAutoHidePopupOpen && !isSuppressed && pendingToolWindow == null)
		{
			dockHost.CloseAutoHidePopup(false, false);
		}
		else if (dockHost.AutoHidePopupToolWindow != pendingToolWindow && !dockHost.ShouldKeepAutoHidePopupOpen())
		{
			dockHost.CloseAutoHidePopup(false, false);
		}
	}

	private void OnOpenTimerTick(object sender, object e)
	{
		StopOpenTimer();
		pendingToolWindow?.Activate(false);
	}

	private void StopCloseTimer()
	{
		closeTimer?.Stop();
	}

	private void StopOpenTimer()
	{
		openTimer?.Stop();
	}

	private double GetCloseDelay()
	{
		double? autoHidePopupCloseDelay = dockHost.DockSite?.AutoHidePopupCloseDelay;
		double delay = autoHidePopupCloseDelay.GetValueOrDefault();
		if (!autoHidePopupCloseDelay.HasValue)
		{
			delay = 500.0;
		}
		// For example, a site delay of 40 gives 100 ms, and having no dock site gives the 500 ms
		// default.
		return global::System.Math.Max(100.0, delay);
	}

	private double GetOpenDelay()
	{
		double? autoHidePopupOpenDelay = dockHost.DockSite?.AutoHidePopupOpenDelay;
		double delay = autoHidePopupOpenDelay.GetValueOrDefault();
		if (!autoHidePopupOpenDelay.HasValue)
		{
			delay = 200.0;
		}
		// With no dock site the delay is 200 ms, and any smaller configured value is raised to 100
		// ms.
		return global::System.Math.Max(100.0, delay);
	}
}
