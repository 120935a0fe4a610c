using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a heading row in a bar menu, which names the section below it and cannot be clicked.
/// </summary>
public class BarMenuHeading : TemplatedControl
{
	/// <summary>Identifies the <see cref="Label"/> property.</summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<BarMenuHeading>();

	static BarMenuHeading() => BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuHeading>(true);

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	public BarMenuHeading() { }

	/// <summary>
	/// Initializes a new instance of the class with the heading text.
	/// </summary>
	public BarMenuHeading(string headingText) => this.Label = headingText;

	/// <summary>Gets or sets the heading text.</summary>
	public string? Label
	{
		get => this.GetValue(LabelProperty);
		set => this.SetValue(LabelProperty, value);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new Automation.Peers.BarMenuHeadingAutomationPeer(this);
}
