/*
 * Fills a font combo box, a size combo box, a grouped styles gallery and a colour gallery, and
 * reports the commands in the Status text block. The preview command writes hover previews,
 * applied styles and cancelled previews to that same text.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace Example;

public partial class ComboGalleryDemo : UserControl
{
	/// <summary>A font in the font combo box.</summary>
	public record FontItem(string Name);

	/// <summary>A paragraph style in the styles gallery, in a category.</summary>
	public record StyleItem(string Name, string Category)
	{
		/// <summary>
		/// The gallery and the status text show only the style's name, not the record's default
		/// printout of all its members.
		/// </summary>
		public override string ToString() => this.Name;
	}

	public ComboGalleryDemo()
	{
		// Both commands are created before InitializeComponent, so they already hold values when
		// the markup is loaded. A colour gallery item arrives as a NamedColorShade and shows its
		// Name; any other parameter is shown as itself.
		this.RunCommand = new DelegateCommand<object?>(p => this.Status.Text = $"Ran: {(p as NamedColorShade)?.Name ?? p}");
		this.PreviewCommand = new StylePreviewCommand(this);
		this.InitializeComponent();
		this.FontCombo.ItemsSource = new[] { new FontItem("Arial"), new FontItem("Calibri"), new FontItem("Courier New") };
		this.SizeCombo.ItemsSource = new[] { "8", "10", "12", "14" };
		this.StylesGallery.ItemsSource = new CollectionView<StyleItem>(new StyleItem[] {
			new("Normal", "Text"), new("Quote", "Text"), new("Heading 1", "Headings"), new("Heading 2", "Headings") })
		{
			// Groups the four styles by category: Text holds Normal and Quote, and Headings holds
			// the two headings.
			GroupDescriptions = { new GroupDescription<StyleItem>(s => s.Category) },
		};
		// Each base colour is expanded into its generated shades, and all shades are flattened
		// into one list.
		this.ColorGallery.ItemsSource = new[] { (Colors.Blue, "Blue"), (Colors.Red, "Red") }
			.SelectMany(c => ColorShadeGenerator.Generate(c.Item1, c.Item2)).ToList();
	}

	public ICommand RunCommand { get; }

	public ICommand PreviewCommand { get; }

	/// <summary>Shows the previewed style while a gallery item is hovered, and the applied one on a click.</summary>
	private sealed class StylePreviewCommand(ComboGalleryDemo owner) : IPreviewableCommand
	{
		public event EventHandler? CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object? parameter) => true;

		public void Execute(object? parameter) => owner.Status.Text = $"Applied: {parameter}";

		public void Preview(object? parameter) => owner.Status.Text = $"Preview: {parameter}";

		public void CancelPreview(object? parameter) => owner.Status.Text = $"Preview cancelled: {parameter}";
	}
}
