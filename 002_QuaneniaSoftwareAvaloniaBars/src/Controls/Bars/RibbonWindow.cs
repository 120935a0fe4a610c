namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Styling;
using global::Avalonia.Automation.Peers;

using QuaneniaSoftware.Properties.Bars;

/// <summary>
/// Represents a window with a Microsoft Office-style ribbon appearance.
/// </summary>
public class RibbonWindow : Window {

	/// <summary>
	/// Identifies the <see cref="TitleBarTheme"/> styled property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme?> TitleBarThemeProperty =
		AvaloniaProperty.Register<RibbonWindow, ControlTheme?>(nameof(TitleBarTheme));

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonWindow"/> class.
	/// </summary>
	public RibbonWindow() {
		// Runs in the constructor, so every window, including derived windows, goes through this
		// check when it is created. StyleKeyOverride returns RibbonWindow itself, so subclasses
		// pick up RibbonWindow styles.
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> instances for Avalonia's automation peer infrastructure.
	/// </summary>
	/// <returns>A class-specific <see cref="AutomationPeer"/> subclass that will be used with Avalonia's automation peer infrastructure.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.RibbonWindowAutomationPeer(this);

	/// <summary>
	/// Gets the key used to locate the style resource.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(RibbonWindow);

	/// <summary>
	/// Gets or sets the <see cref="ControlTheme"/> to apply to the <see cref="TitleBarControl"/>.
	/// </summary>
	public ControlTheme? TitleBarTheme {
		get => GetValue(TitleBarThemeProperty);
		set => SetValue(TitleBarThemeProperty, value);
	}

}
