using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
///   Represents a label that splits its text into two balanced lines and can show a popup indicator.
/// </summary>
[PseudoClasses(new string[] { ":indicator-alone" })]
public class TwoLineLabel : TemplatedControl
{
	private string line1Text;
	private string line2Text;
	private static readonly Regex WordRegex;

	/// <summary>
	///   Identifies the HasPopup StyledProperty.
	/// </summary>
	public static readonly StyledProperty<bool> HasPopupProperty;

	/// <summary>
	///   Identifies the Line1Text DirectProperty.
	/// </summary>
	public static readonly DirectProperty<TwoLineLabel, string> Line1TextProperty;

	/// <summary>
	///   Identifies the Line2Text DirectProperty.
	/// </summary>
	public static readonly DirectProperty<TwoLineLabel, string> Line2TextProperty;

	/// <summary>
	///   Identifies the PopupIndicator StyledProperty.
	/// </summary>
	public static readonly StyledProperty<object> PopupIndicatorProperty;

	/// <summary>
	///   Identifies the PopupIndicatorTemplate StyledProperty.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> PopupIndicatorTemplateProperty;

	/// <summary>
	///   Identifies the Text StyledProperty.
	/// </summary>
	public static readonly StyledProperty<string> TextProperty;

	/// <summary>
	///   Identifies the UseSingleLine StyledProperty.
	/// </summary>
	public static readonly StyledProperty<bool> UseSingleLineProperty;


	static TwoLineLabel()
	{
		WordRegex = new Regex(
			"[^\\u0009-\\u000D\\u0020\\u0085\\u1680\\u180E\\u2000-\\u200B\\u2028\\u2029\\u205F\\u3000\\-]+"
			, RegexOptions.Compiled
		);
		HasPopupProperty = AvaloniaProperty.Register<TwoLineLabel, bool>(
			"HasPopup"
			, false
			, false
			, BindingMode.OneWay
		);
		Line1TextProperty = AvaloniaProperty.RegisterDirect<TwoLineLabel, string>(
			"Line1Text",
			(Func<TwoLineLabel, string>)((TwoLineLabel x) => x.Line1Text)
		);
		Line2TextProperty = AvaloniaProperty.RegisterDirect<TwoLineLabel, string>(
			"Line2Text",
			(Func<TwoLineLabel, string>)((TwoLineLabel x) => x.Line2Text)
		);
		PopupIndicatorProperty = AvaloniaProperty.Register<TwoLineLabel, object>(
			"PopupIndicator"
			, (object)null
			, false
			, BindingMode.OneWay
		);
		PopupIndicatorTemplateProperty = AvaloniaProperty.Register<TwoLineLabel, IDataTemplate>(
			"PopupIndicatorTemplate"
		);
		TextProperty = AvaloniaProperty.Register<TwoLineLabel, string>(
			"Text"
			, (string)null
			, false
			, BindingMode.OneWay
		);
		UseSingleLineProperty = AvaloniaProperty.Register<TwoLineLabel, bool>(
			"UseSingleLine"
			, false
			, false
			, BindingMode.OneWay
		);
		// The split is recomputed in MeasureOverride, so these two properties are what trigger a
		// new split.
		Layoutable.AffectsMeasure<TwoLineLabel>(TextProperty, UseSingleLineProperty);
	}

	private void UpdateLines()
	{
		string text = Text;
		// Null text is treated as empty, and newlines become spaces before splitting.
		string normalizedText = ((text != null) ? text : string.Empty).Replace("\n", " ").Trim();
		if (UseSingleLine)
		{
			// In single-line mode the text goes to Line2 and Line1 is left empty.
			Line1Text = string.Empty;
			Line2Text = normalizedText;
			return;
		}

		MatchCollection matches = WordRegex.Matches(normalizedText);
		if (matches.Count <= 1)
		{
			Line1Text = normalizedText;
			Line2Text = string.Empty;
			return;
		}

		double[] widths = new double[matches.Count];
		double totalWidth = 0.0;
		Typeface typeface = new Typeface(base.FontFamily, base.FontStyle, base.FontWeight, base.FontStretch);
		double fontSize = base.FontSize;
		for (int i = 0; i < widths.Length; i++)
		{
			// Only word widths are summed, so separator widths are ignored when balancing. The
			// brush has no effect on the width.
			widths[i] = new FormattedText(matches[i].Value.Trim(), CultureInfo.CurrentCulture, base.FlowDirection, typeface, fontSize, Brushes.Black).Width;
			totalWidth += widths[i];
		}

		// Text whose word widths total less than 28 is never split.
		if (totalWidth < 28.0)
		{
			Line1Text = normalizedText;
			Line2Text = string.Empty;
			return;
		}

		int first = 0;
		int last = widths.Length - 1;
		int splitIndex = 1;
		double line1Width = widths[first++];
		double line2Width = widths[last--];
		while (first <= last)
		{
			if (line1Width <= line2Width)
			{
				line1Width += widths[first++];
				splitIndex = first;
			}
			else
			{
				line2Width += widths[last--];
				splitIndex = last + 1;
			}
		}

		int splitPosition = matches[splitIndex].Index;
		Line1Text = normalizedText.Substring(0, splitPosition).Trim();
		Line2Text = normalizedText.Substring(splitPosition).Trim();
	}

	private void UpdatePseudoClasses()
	{
		PseudoClassesExtensionsWorkaround.SetWorkaround(base.PseudoClasses, ":indicator-alone", string.IsNullOrEmpty(Line2Text));
	}

	/// <summary>
	///   Gets or sets the value of the HasPopup StyledProperty.
	/// </summary>
	public bool HasPopup
	{
		get
		{
			return (bool)GetValue(HasPopupProperty);
		}
		set
		{
			SetValue(HasPopupProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	///   Gets the value of the Line1Text DirectProperty.
	/// </summary>
	public string Line1Text
	{
		get
		{
			return line1Text;
		}
		private set
		{
			SetAndRaise(Line1TextProperty, ref line1Text, value);
		}
	}

	/// <summary>
	///   Gets the value of the Line2Text DirectProperty.
	/// </summary>
	public string Line2Text
	{
		get
		{
			return line2Text;
		}
		private set
		{
			SetAndRaise(Line2TextProperty, ref line2Text, value);
		}
	}

	protected override Size MeasureOverride(Size availableSize)
	{
		// The lines are updated before the base measure, so the template measures the new text.
		UpdateLines();
		UpdatePseudoClasses();
		return base.MeasureOverride(availableSize);
	}

	/// <summary>
	///   Gets or sets the value of the PopupIndicator StyledProperty.
	/// </summary>
	public object PopupIndicator
	{
		get
		{
			return GetValue(PopupIndicatorProperty);
		}
		set
		{
			SetValue(PopupIndicatorProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	///   Gets or sets the value of the PopupIndicatorTemplate StyledProperty.
	/// </summary>
	public IDataTemplate PopupIndicatorTemplate
	{
		get
		{
			return (IDataTemplate)GetValue(PopupIndicatorTemplateProperty);
		}
		set
		{
			SetValue(PopupIndicatorTemplateProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	///   Gets or sets the value of the Text StyledProperty.
	/// </summary>
	public string Text
	{
		get
		{
			return GetValue<string>(TextProperty);
		}
		set
		{
			SetValue(TextProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	///   Gets or sets the value of the UseSingleLine StyledProperty.
	/// </summary>
	public bool UseSingleLine
	{
		get
		{
			return GetValue<bool>(UseSingleLineProperty);
		}
		set
		{
			SetValue(UseSingleLineProperty, value, BindingPriority.LocalValue);
		}
	}


	public TwoLineLabel()
	{
	}
}
