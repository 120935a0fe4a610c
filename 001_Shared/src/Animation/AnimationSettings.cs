using System;
using Avalonia.Animation.Easings;

namespace QuaneniaSoftware.UI.Avalonia.Animation;

/// <summary>
/// Provides the durations and easings of the control animations.
/// </summary>
public class AnimationSettings
{
	/// <summary>
	/// Gets the shared instance.
	/// </summary>
	public static AnimationSettings Instance { get; } = new();

	/// <summary>
	/// Gets the duration of an emphasized element entering the view.
	/// </summary>
	public TimeSpan EmphasizedEnterDuration { get; } = TimeSpan.FromMilliseconds(500);

	/// <summary>
	/// Gets the duration of an animation that ends at once.
	/// </summary>
	public TimeSpan InstantDuration { get; } = TimeSpan.Zero;

	/// <summary>
	/// Gets the duration of an element entering the view.
	/// </summary>
	public TimeSpan StandardEnterDuration { get; } = TimeSpan.FromMilliseconds(250);

	/// <summary>
	/// Gets the easing of an element entering the view.
	/// </summary>
	public Easing StandardEnterEasing { get; } = new SplineEasing(0, 0, 0, 1);

	/// <summary>
	/// Gets the duration of an element leaving the view.
	/// </summary>
	public TimeSpan StandardExitDuration { get; } = TimeSpan.FromMilliseconds(167);

	/// <summary>
	/// Gets the easing of an element leaving the view.
	/// </summary>
	public Easing StandardExitEasing { get; } = new SplineEasing(1, 0, 1, 1);

	/// <summary>
	/// Gets the duration of an element moving from one place to another.
	/// </summary>
	public TimeSpan StandardMoveDuration { get; } = TimeSpan.FromMilliseconds(300);

	/// <summary>
	/// Gets the easing of an element moving from one place to another.
	/// </summary>
	public Easing StandardMoveEasing { get; } = new SplineEasing(0.55, 0.55, 0, 1);

	/// <summary>
	/// Gets the duration of a value change.
	/// </summary>
	public TimeSpan ValueChangeDuration { get; } = TimeSpan.FromMilliseconds(250);

	/// <summary>
	/// Gets the easing of a value change.
	/// </summary>
	public Easing ValueChangeEasing { get; } = new CubicEaseOut();
}
