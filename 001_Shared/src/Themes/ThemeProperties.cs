using System.Linq;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides attached properties that themes and controls share.
/// </summary>
public static class ThemeProperties
{
	/// <summary>
	/// Identifies the <c>CopyClassesFrom</c> attached property: the element whose style classes the element takes on.
	/// </summary>
	public static readonly AttachedProperty<StyledElement?> CopyClassesFromProperty =
		AvaloniaProperty.RegisterAttached<StyledElement, StyledElement?>("CopyClassesFrom", typeof(ThemeProperties));

	/// <summary>
	/// Identifies the <c>IsActive</c> attached property, which tells whether the element (e.g. its window) is active.
	/// </summary>
	public static readonly AttachedProperty<bool> IsActiveProperty =
		AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsActive", typeof(ThemeProperties));

	/// <summary>
	/// Identifies the <c>IsAnimationEnabled</c> attached property, which tells whether animations run; inherited, <see langword="true"/> by default.
	/// </summary>
	public static readonly AttachedProperty<bool> IsAnimationEnabledProperty =
		AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsAnimationEnabled", typeof(ThemeProperties), true, inherits: true);

	/// <summary>
	/// Identifies the <c>IsOverflowed</c> attached property, which tells whether the element is shown in an overflow area.
	/// </summary>
	public static readonly AttachedProperty<bool> IsOverflowedProperty =
		AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsOverflowed", typeof(ThemeProperties));

	static ThemeProperties()
	{
		CopyClassesFromProperty.Changed.AddClassHandler<StyledElement>((element, e) =>
		{
			if (e.NewValue is StyledElement source)
				element.Classes.AddRange(source.Classes.Where(c => !c.StartsWith(':')));
		});
	}

	/// <summary>
	/// Sets the value of the <see cref="IsActiveProperty"/> attached property.
	/// </summary>
	public static void SetIsActive(AvaloniaObject obj, bool value) => obj.SetValue(IsActiveProperty, value);

	/// <summary>
	/// Gets the value of the <see cref="IsAnimationEnabledProperty"/> attached property.
	/// </summary>
	public static bool GetIsAnimationEnabled(AvaloniaObject obj) => obj.GetValue(IsAnimationEnabledProperty);

	/// <summary>
	/// Sets the value of the <see cref="IsAnimationEnabledProperty"/> attached property.
	/// </summary>
	public static void SetIsAnimationEnabled(AvaloniaObject obj, bool value) => obj.SetValue(IsAnimationEnabledProperty, value);
}
