using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace CompiledAvaloniaXaml;

/// <summary>The setters this assembly's compiled XAML uses where the value's kind is known only at run time.</summary>
internal static class XamlDynamicSetters
{
	/// <summary>Sets the <see cref="Control.Tag"/> styled property (the target property these builders set this way) to a binding or a value.</summary>
	public static void Instance_TargetProperty_StyledProperty<T>(object instance, object value)
	{
		var target = (AvaloniaObject)instance;
		var property = (StyledProperty<T>)(AvaloniaProperty)Control.TagProperty;
		if (value is IBinding binding)
			target.Bind(property, binding);
		else
			target.SetValue(property, (T)value);
	}
}
