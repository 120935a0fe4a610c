namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a collection of <see cref="ToolWindow"/> objects.
/// </summary>
public class ToolWindowCollection : DeferrableObservableCollection<ToolWindow> {

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	public ToolWindowCollection() : base(null, false) {
	}

}
