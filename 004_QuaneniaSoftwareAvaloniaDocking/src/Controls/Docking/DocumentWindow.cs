using Avalonia;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>A document window: a tab in the MDI host of the workspace.</summary>
public class DocumentWindow : DockingWindow
{
	/// <summary>Initializes a new instance of the <see cref="DocumentWindow"/> class.</summary>
	public DocumentWindow() : base(DockingWindowState.Document) { }

	/// <summary>Identifies the <see cref="IsReadOnly"/> property.</summary>
	public static readonly StyledProperty<bool> IsReadOnlyProperty = AvaloniaProperty.Register<DocumentWindow, bool>(nameof(IsReadOnly));

	/// <summary>Whether the document is read-only (its tab shows so).</summary>
	public bool IsReadOnly
	{
		get => this.GetValue(IsReadOnlyProperty);
		set => this.SetValue(IsReadOnlyProperty, value);
	}

	/// <summary>The file name of the document.</summary>
	public string FileName { get; set; }

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new DocumentWindowAutomationPeer(this);
}
