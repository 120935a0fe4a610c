using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

/// <summary>Helpers of this assembly's compiled XAML builders.</summary>
internal static class XamlIlHelpers
{
	/// <summary>The target property of a setter's value (what a markup extension in a setter provides).</summary>
	public static object GetSetterValueInfo() => typeof(Setter).GetProperty(nameof(Setter.Value))!;
}
