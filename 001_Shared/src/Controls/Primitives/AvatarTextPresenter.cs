using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using QuaneniaSoftware.Extensions;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Displays text to represent the user's name.
/// </summary>
public class AvatarTextPresenter : Control
{
	/// <summary>
	/// Identifies the <see cref="TextElement.FontFamily"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<FontFamily> FontFamilyProperty;

	/// <summary>
	/// Identifies the <see cref="TextElement.FontWeight"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<FontWeight> FontWeightProperty;

	/// <summary>
	/// Identifies the <see cref="TextElement.Foreground"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> ForegroundProperty;

	/// <summary>
	/// Identifies the <see cref="AvatarTextPresenter.Text"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> TextProperty;

	/// <summary>
	/// Static constructor for <see cref="AvatarTextPresenter"/>.
	/// </summary>
	static AvatarTextPresenter()
	{
		// AddOwner reuses the TextElement properties, so font and brush values inherited from
		// ancestors apply here as they do to text.
		FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner<AvatarTextPresenter>();
		FontWeightProperty = TextElement.FontWeightProperty.AddOwner<AvatarTextPresenter>();
		ForegroundProperty = TextElement.ForegroundProperty.AddOwner<AvatarTextPresenter>();
		TextProperty = AvaloniaProperty.Register<AvatarTextPresenter, string?>(nameof(Text));

		// Affects rendering
		AffectsRender<AvatarTextPresenter>(FontFamilyProperty, FontWeightProperty, ForegroundProperty, TextProperty);
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarTextPresenter"/> class.
	/// </summary>
	public AvatarTextPresenter()
	{
		// Fixed to left to right so a right-to-left parent does not mirror the drawing.
		FlowDirection = FlowDirection.LeftToRight;
	}

	/// <summary>
	/// Gets or sets the font family of the text.
	/// </summary>
	public FontFamily FontFamily
	{
		get => GetValue(FontFamilyProperty);
		set => SetValue(FontFamilyProperty, value);
	}

	/// <summary>
	/// Gets or sets the font weight of the text.
	/// </summary>
	public FontWeight FontWeight
	{
		get => GetValue(FontWeightProperty);
		set => SetValue(FontWeightProperty, value);
	}

	/// <summary>
	/// Gets or sets the text foreground brush to use.
	/// </summary>
	public IBrush? Foreground
	{
		get => GetValue(ForegroundProperty);
		set => SetValue(ForegroundProperty, value);
	}

	/// <summary>
	/// Called to update the control's UI at the normal place in the input/update loop.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	public override void Render(DrawingContext context)
	{
		base.Render(context);
		
		var text = Text;
		
		// Don't draw anything if the text is empty
		if (string.IsNullOrEmpty(text))
			return;

		// Start with a requested font size of half the height
		var fontSize = Math.Max(8d, 0.5 * Bounds.Height).Round(0);
		// The gap is space kept free around the text. With a height of 40 the loop starts at font
		// size 20 with a gap of 14, so the text may measure at most 26.
		var gap = (0.35 * Bounds.Height).Round(0);

		Typeface typeface;
		FormattedText formattedText;

		// Fit the font to the available area
		do
		{
			typeface = new (FontFamily, FontStyle.Normal, FontWeight, FontStretch.Normal);
	
			formattedText = new (
				text,
				System.Globalization.CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				typeface,
				fontSize,
				Foreground);

			// The larger side is used so the text fits a square as tall as the control.
			var textSize = Math.Max(formattedText.Width, formattedText.Height);

			if (textSize + gap <= Bounds.Height)
				break;
		
			// If the text doesn't fit, reduce the font size
			if (fontSize <= 8)
				break;
				
			// Shrinks one point per pass. At 8 the loop stops even if the text still does not fit,
			// so it may overflow.
			fontSize = (fontSize - 1).Round(0);
		} while (true);

		// Draw the text
		var formattedPoint = new Point(
			(Bounds.Width - formattedText.Width) / 2,
			(Bounds.Height - formattedText.Height) / 2);

		// Centred in the bounds, so an overflowing text spills equally on both sides.
		context.DrawText(formattedText, formattedPoint);
	}

	/// <summary>
	/// Gets or sets the text to display.
	/// </summary>
	public string? Text
	{
		get => GetValue(TextProperty);
		set => SetValue(TextProperty, value);
	}
}
