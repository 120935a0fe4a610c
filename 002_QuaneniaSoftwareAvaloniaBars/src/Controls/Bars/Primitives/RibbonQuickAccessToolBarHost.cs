namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>Represents an container that serves as a host for a <see cref="RibbonItem"/> instance that supports <see cref="Ribbon"/> docking.</summary>
	public class RibbonQuickAccessToolBarHost : global::Avalonia.Controls.Decorator {
	}
}
