/*
 * Animates a control's opacity and scale between two values through one AnimationRunner per
 * control. The runners are kept in a static dictionary keyed by weak references. AnimateControl
 * turns a fromFull flag into start and end values and passes them to RunTransition. RunTransition
 * builds matching from and to setters and chooses the enter or the exit easing. GetAnimationRunner
 * scans the dictionary for the control's runner and drops entries whose controls have been
 * collected.
 */
namespace QuaneniaSoftware.Internal;

using global::QuaneniaSoftware.UI.Avalonia.Animation;
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

/// <summary>
/// Provides animated transitions of a control's opacity and scale.
/// </summary>
internal abstract class ViewTransitions
{
	/// <summary>
	/// WeakReference keys compare by reference, so a new WeakReference never finds an existing
	/// entry. For that reason, lookups scan the dictionary and compare the targets instead.
	/// </summary>
	private static readonly Dictionary<WeakReference<Control>, AnimationRunner> runners = new Dictionary<WeakReference<Control>, AnimationRunner>();

	public static void AnimateControl(Control control, global::System.TimeSpan duration, bool animateOpacity, bool animateScale, bool fromFull, double opacity, double scale)
	{
		// For example, fromFull with an opacity of 0.5 animates from 1 to 0.5; without it, from
		// 0.5 to 1.
		double fromOpacity = (fromFull ? 1 : opacity);
		double toOpacity = (fromFull ? opacity : 1);
		double fromScale = (fromFull ? 1 : scale);
		double toScale = (fromFull ? scale : 1);
		RunTransition(control, duration, animateOpacity, animateScale, fromOpacity, toOpacity, fromScale, toScale);
	}

	public static void RunTransition(Control control, global::System.TimeSpan duration, bool animateOpacity, bool animateScale, double fromOpacity, double toOpacity, double fromScale, double toScale)
	{
		if (control == null)
		{
			throw new ArgumentNullException("control");
		}
		if (!animateOpacity && !animateScale)
		{
			return;
		}
		// A transition counts as entering when any animated value increases, and that selects the
		// enter easing over the exit easing.
		bool isEntering = (animateOpacity && toOpacity > fromOpacity) || (animateScale && toScale > fromScale);
		// Properties that are not animated get their current values in both setter sets, so they
		// hold still while the runner always receives all three properties.
		Setter[] fromSetters = new Setter[3]
		{
			new Setter((AvaloniaProperty)Visual.OpacityProperty, animateOpacity ? fromOpacity : control.Opacity),
			new Setter((AvaloniaProperty)ScaleTransform.ScaleXProperty, animateScale ? fromScale : ((AvaloniaObject)control).GetValue<double>(ScaleTransform.ScaleXProperty)),
			new Setter((AvaloniaProperty)ScaleTransform.ScaleYProperty, animateScale ? fromScale : ((AvaloniaObject)control).GetValue<double>(ScaleTransform.ScaleYProperty))
		};
		Setter[] toSetters = new Setter[3]
		{
			new Setter((AvaloniaProperty)Visual.OpacityProperty, animateOpacity ? toOpacity : control.Opacity),
			new Setter((AvaloniaProperty)ScaleTransform.ScaleXProperty, animateScale ? toScale : ((AvaloniaObject)control).GetValue<double>(ScaleTransform.ScaleXProperty)),
			new Setter((AvaloniaProperty)ScaleTransform.ScaleYProperty, animateScale ? toScale : ((AvaloniaObject)control).GetValue<double>(ScaleTransform.ScaleYProperty))
		};
		global::System.Nullable<global::System.TimeSpan> delay = default(global::System.TimeSpan?);
		GetAnimationRunner(control).AnimateSetters(control, new ValueList<Setter>(fromSetters), new ValueList<Setter>(toSetters), duration, isEntering ? QuaneniaSoftware.UI.Avalonia.Animation.AnimationSettings.Instance.StandardEnterEasing : QuaneniaSoftware.UI.Avalonia.Animation.AnimationSettings.Instance.StandardExitEasing, delay);
	}

	private static AnimationRunner GetAnimationRunner(Control control)
	{
		AnimationRunner runner = null;
		// Dead keys are gathered here and removed after the loop, because the dictionary cannot be
		// changed while it is being enumerated.
		HashSet<WeakReference<Control>> hashSet = null;
		foreach (KeyValuePair<WeakReference<Control>, AnimationRunner> item in runners)
		{
			WeakReference<Control> key = item.Key;
			if (key == null)
			{
				continue;
			}
			if (!key.TryGetTarget(out Control target))
			{
				if (hashSet == null)
				{
					hashSet = new HashSet<WeakReference<Control>>();
				}
				hashSet.Add(key);
			}
			else if (control == target)
			{
				runner = item.Value;
				// Stopping at the match leaves any dead entries later in the enumeration for a
				// later call to remove.
				break;
			}
		}
		if (hashSet != null)
		{
			foreach (WeakReference<Control> deadKey in hashSet)
			{
				runners.Remove(deadKey);
			}
		}
		// The first animation of a control creates its runner, and later transitions on that
		// control reuse it.
		if (runner == null)
		{
			runner = new AnimationRunner();
			runners.Add(new WeakReference<Control>(control), runner);
		}
		return runner;
	}
}
