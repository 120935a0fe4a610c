using Avalonia;
using Avalonia.Styling;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Animation;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

public partial class AdvancedTabItem
{
	/// <summary>
	/// Fades a newly loaded tab in from the half opacity that <see cref="IsLoadAnimationEnabled"/> left it at.
	/// </summary>
	private void StartLoadAnimation()
	{
		var settings = AnimationSettings.Instance;
		_ = PrimaryState.AnimateSetters(this,
			new SingleItemList<Setter>(new Setter(OpacityProperty, Opacity)),
			new SingleItemList<Setter>(new Setter(OpacityProperty, 1d)),
			settings.StandardEnterDuration, settings.StandardEnterEasing);
	}
}
