using System;
using System.Globalization;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Automation.Peers;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls {
	/// <summary>
	/// Represents a control that indicates the progress of an operation.
	/// </summary>
	[PseudoClasses(":determinate", ":indeterminate", ":has-progress-text", ":no-progress-text")]
	public class CircularProgressBar : RangeBase {

		/// <summary>
		/// Identifies the <see cref="IndicatorBrush"/> property.
		/// </summary>
		public static readonly StyledProperty<IBrush?> IndicatorBrushProperty =
			AvaloniaProperty.Register<CircularProgressBar, IBrush?>(nameof(IndicatorBrush));

		/// <summary>
		/// Identifies the <see cref="IsAnimationEnabled"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
			Themes.ThemeProperties.IsAnimationEnabledProperty.AddOwner<CircularProgressBar>();

		/// <summary>
		/// Identifies the <see cref="IsIndeterminate"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsIndeterminateProperty =
			AvaloniaProperty.Register<CircularProgressBar, bool>(nameof(IsIndeterminate));

		/// <summary>
		/// Identifies the <see cref="IsProgressTextAllowed"/> property.
		/// </summary>
		public static readonly StyledProperty<bool> IsProgressTextAllowedProperty =
			AvaloniaProperty.Register<CircularProgressBar, bool>(nameof(IsProgressTextAllowed), defaultValue: true);

		/// <summary>
		/// Identifies the <see cref="LineCap"/> property.
		/// </summary>
		public static readonly StyledProperty<PenLineCap> LineCapProperty =
			AvaloniaProperty.Register<CircularProgressBar, PenLineCap>(nameof(LineCap), defaultValue: PenLineCap.Round);

		/// <summary>
		/// Identifies the <see cref="LineDashArray"/> property.
		/// </summary>
		public static readonly StyledProperty<AvaloniaList<double>?> LineDashArrayProperty =
			AvaloniaProperty.Register<CircularProgressBar, AvaloniaList<double>?>(nameof(LineDashArray));

		/// <summary>
		/// Identifies the <see cref="LineDashOffset"/> property.
		/// </summary>
		public static readonly StyledProperty<double> LineDashOffsetProperty =
			AvaloniaProperty.Register<CircularProgressBar, double>(nameof(LineDashOffset));

		/// <summary>
		/// Identifies the <see cref="LineThickness"/> property.
		/// </summary>
		public static readonly StyledProperty<double> LineThicknessProperty =
			AvaloniaProperty.Register<CircularProgressBar, double>(nameof(LineThickness), defaultValue: 4d);

		/// <summary>
		/// Identifies the <see cref="ProgressTextFormat"/> property.
		/// </summary>
		public static readonly StyledProperty<string> ProgressTextFormatProperty =
			AvaloniaProperty.Register<CircularProgressBar, string>(nameof(ProgressTextFormat), GetDefaultProgressTextFormat());

		/// <summary>
		/// Identifies the <see cref="TrackBrush"/> property.
		/// </summary>
		public static readonly StyledProperty<IBrush?> TrackBrushProperty =
			AvaloniaProperty.Register<CircularProgressBar, IBrush?>(nameof(TrackBrush));

		/// <summary>
		/// One settings object lives for the whole control lifetime. Template bindings to
		/// TemplateSettings therefore stay valid and only observe property changes.
		/// </summary>
		private readonly CircularProgressBarTemplateSettings templateSettings = new CircularProgressBarTemplateSettings();

		/// <summary>
		/// Initializes the <see cref="CircularProgressBar"/> type.
		/// </summary>
		static CircularProgressBar() {
			// Watch for changes
			IsIndeterminateProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.OnPartIsIndeterminateChanged());
			// IsProgressTextAllowed affects only the text pseudo-classes. It does not change
			// ProgressText.
			IsProgressTextAllowedProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.UpdateVisualStates());
			// Every input of the percentage or the text triggers a full recompute of the template
			// settings.
			MaximumProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.OnPartValueChanged());
			MinimumProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.OnPartValueChanged());
			ProgressTextFormatProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.OnPartValueChanged());
			ValueProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.OnPartValueChanged());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CircularProgressBar"/> class.
		/// </summary>
		public CircularProgressBar() {
			// The pseudo-classes and template settings are initialized here, because class
			// handlers fire only on later changes, not on default values.
			AssemblyInfo.Instance.ValidateLicense(this);

			this.UpdateVisualStates();
			this.OnPartValueChanged();
		}

		/// <summary>
		/// Returns the default <see cref="ProgressTextFormat"/> property value.
		/// </summary>
		/// <returns>The default <see cref="ProgressTextFormat"/> property value.</returns>
		private static string GetDefaultProgressTextFormat() {
			// PercentPositivePattern maps as follows: 0 is "n %", 1 is "n%", 2 is "%n" and 3 is "%
			// n". Pattern 1 and any unknown value fall through to "n%". Placeholder {1} is the
			// percentage times 100. This runs once, at property registration, so the default
			// follows the culture current at that time, not later culture changes.
			switch (CultureInfo.CurrentCulture.NumberFormat.PercentPositivePattern) {
				case 0:
					return "{1:0} %"; // n %
				case 2:
					return "%{1:0}"; // %n
				case 3:
					return "% {1:0}"; // % n
				default:
					return "{1:0}%"; // n%
			}
		}

		/// <summary>
		/// Occurs when the value of the <see cref="IsIndeterminate"/> property changes.
		/// </summary>
		private void OnPartIsIndeterminateChanged() {
			// Both pseudo-classes and geometry depend on IsIndeterminate, so both are refreshed.
			this.UpdateVisualStates();
			this.OnPartValueChanged();
		}
		
		/// <summary>
		/// Occurs when the value of the <see cref="RangeBase.Value"/> property changes.
		/// </summary>
		private void OnPartValueChanged() {
			var _templateSettings = this.TemplateSettings;
			// An empty range, where Maximum equals Minimum, counts as complete so the division by
			// zero is avoided. For example, Minimum 0, Maximum 200 and Value 50 give 0.25.
			_templateSettings.Percentage = (Math.Abs(this.Maximum - this.Minimum) < Double.Epsilon ? 1.0 : (this.Value - this.Minimum) / (this.Maximum - this.Minimum)).ClampToPercentage();

			// Update progress text
			_templateSettings.ProgressText = String.Format(this.ProgressTextFormat, this.Value, _templateSettings.Percentage * 100, this.Minimum, this.Maximum);

			// Indeterminate mode draws a fixed quarter arc and ignores Value. Angles are in
			// degrees.
			if (this.IsIndeterminate) {
				_templateSettings.StartAngle = 0;
				_templateSettings.SweepAngle = 90;
			}
			else {
				_templateSettings.StartAngle = 0;
				// For example, 0.25 gives a sweep of 90 degrees starting from angle 0.
				_templateSettings.SweepAngle = 360 * _templateSettings.Percentage;
			}
		}

		/// <summary>
		/// Updates the visual states.
		/// </summary>
		private void UpdateVisualStates() {
			this.PseudoClasses.SetWorkaround(":determinate", !this.IsIndeterminate);
			this.PseudoClasses.SetWorkaround(":indeterminate", this.IsIndeterminate);
			// Progress text is shown only in determinate mode and only when allowed. Exactly one
			// of the two text pseudo-classes is set.
			var hasProgressText = !this.IsIndeterminate && this.IsProgressTextAllowed;
			this.PseudoClasses.SetWorkaround(":has-progress-text", hasProgressText);
			this.PseudoClasses.SetWorkaround(":no-progress-text", !hasProgressText);
		}

		/// <summary>
		/// Gets or sets the indicator brush.
		/// </summary>
		/// <value>The indicator brush.</value>
		public IBrush? IndicatorBrush {
			get => this.GetValue(CircularProgressBar.IndicatorBrushProperty);
			set => this.SetValue(CircularProgressBar.IndicatorBrushProperty, value);
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether an animation is used.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if an animation is used; otherwise <see langword="false"/>.
		/// </value>
		public bool IsAnimationEnabled {
			get => this.GetValue(CircularProgressBar.IsAnimationEnabledProperty);
			set => this.SetValue(CircularProgressBar.IsAnimationEnabledProperty, value);
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the progress is indeterminate.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if the progress is indeterminate; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsIndeterminate {
			get => this.GetValue(CircularProgressBar.IsIndeterminateProperty);
			set => this.SetValue(CircularProgressBar.IsIndeterminateProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether displaying progress text is allowed in the control.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if displaying progress text in the control is allowed; otherwise, <see langword="false"/>.
		/// The default is <see langword="true"/>.
		/// </value>
		public bool IsProgressTextAllowed {
			get => this.GetValue(CircularProgressBar.IsProgressTextAllowedProperty);
			set => this.SetValue(CircularProgressBar.IsProgressTextAllowedProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the line cap.
		/// </summary>
		/// <value>The line cap.</value>
		public PenLineCap LineCap {
			get => this.GetValue(CircularProgressBar.LineCapProperty);
			set => this.SetValue(CircularProgressBar.LineCapProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the line dash array.
		/// </summary>
		/// <value>The line dash array.</value>
		public AvaloniaList<double>? LineDashArray {
			get => this.GetValue(CircularProgressBar.LineDashArrayProperty);
			set => this.SetValue(CircularProgressBar.LineDashArrayProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the line dash offset.
		/// </summary>
		/// <value>The line dash offset.</value>
		public double LineDashOffset {
			get => this.GetValue(CircularProgressBar.LineDashOffsetProperty);
			set => this.SetValue(CircularProgressBar.LineDashOffsetProperty, value);
		}
		
		/// <summary>
		/// Gets or sets the line thickness.
		/// </summary>
		/// <value>The line thickness.</value>
		public double LineThickness {
			get => this.GetValue(CircularProgressBar.LineThicknessProperty);
			set => this.SetValue(CircularProgressBar.LineThicknessProperty, value);
		}
		
		/// <summary>
		/// Measures the control.
		/// </summary>
		/// <param name="availableSize">The available size that parent controls can give to the child.</param>
		protected override Size MeasureOverride(Size availableSize) {
			// The base result is discarded, and the control always measures as a square.
			base.MeasureOverride(availableSize);

			// When both dimensions are unbounded, the fallback is 16 by 16. Otherwise the square
			// uses the smaller bounded side. For example, 100 by 40 gives 40 by 40, and infinite
			// by 30 gives 30 by 30.
			var size = 16d;
			if (!double.IsPositiveInfinity(availableSize.Height))
				size = Double.IsPositiveInfinity(availableSize.Width) ? availableSize.Height : Math.Min(availableSize.Width, availableSize.Height);
			else if (!double.IsPositiveInfinity(availableSize.Width))
				size = availableSize.Width;
			return new Size(size, size);
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		/// <param name="e">Event data for the event.</param>
		/// <remarks>Override this method to influence the default post-template logic of a class.</remarks>
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);
			// The settings are recomputed once the template exists, so its first bindings see
			// current values.
			this.OnPartValueChanged();
		}

		/// <summary>
		/// Arranges the content of the <see cref="T:Avalonia.Controls.Control" />.
		/// </summary>
		/// <param name="finalSize">The size that this <see cref="T:Avalonia.Controls.Control" /> should use to arrange its child elements.</param>
		/// <returns></returns>
		protected override Size ArrangeOverride(Size finalSize) {
			var result = base.ArrangeOverride(finalSize);
			var padding = this.Padding;
			// The radius is half the smaller side left after padding, with each side floored at
			// zero. For example, 50 by 40 with padding 4 on every side gives min(42, 32) / 2 = 16.
			this.TemplateSettings.Radius = Math.Min(Math.Max(0, finalSize.Width - padding.Left - padding.Right), Math.Max(0, finalSize.Height - padding.Top - padding.Bottom)) / 2;
			return result;
		}

		///<inheritdoc/>
		protected override AutomationPeer OnCreateAutomationPeer() {
			return new ProgressBarAutomationPeer(this);
		}

		/// <summary>
		/// Gets or sets the progress text format string.
		/// </summary>
		/// <value>The progress text format string.</value>
		public string ProgressTextFormat {
			get => this.GetValue(CircularProgressBar.ProgressTextFormatProperty);
			set => this.SetValue(CircularProgressBar.ProgressTextFormatProperty, value);
		}

		/// <summary>
		/// Gets the template settings.
		/// </summary>
		/// <value>The template settings.</value>
		public CircularProgressBarTemplateSettings TemplateSettings => this.templateSettings;

		/// <summary>
		/// Gets or sets the track brush.
		/// </summary>
		/// <value>The track brush.</value>
		public IBrush? TrackBrush {
			get => this.GetValue(CircularProgressBar.TrackBrushProperty);
			set => this.SetValue(CircularProgressBar.TrackBrushProperty, value);
		}

		/// <summary>
		/// Provides settings that are used by the template of a <see cref="CircularProgressBar"/>.
		/// </summary>
		public class CircularProgressBarTemplateSettings : AvaloniaObject {
			private double percentage;
			/// <summary>
			/// This is null until OnPartValueChanged runs in the control constructor, which sets it
			/// before any caller can read it.
			/// </summary>
			private string progressText = null!;
			private double radius;
			private double startAngle;
			private double sweepAngle;
			
			/// <summary>
			/// Identifies the <see cref="Percentage"/> property.
			/// </summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> PercentageProperty =
				AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(Percentage), x => x.Percentage, null, 0d, BindingMode.OneWay);
			
			/// <summary>
			/// Identifies the <see cref="ProgressText"/> property.
			/// </summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, string> ProgressTextProperty =
				AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, string>(nameof(ProgressText), x => x.ProgressText, null, null!, BindingMode.OneWay);
			
			/// <summary>
			/// Identifies the <see cref="Radius"/> property.
			/// </summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> RadiusProperty =
				AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(Radius), x => x.Radius, null, 0d, BindingMode.OneWay);

			/// <summary>
			/// Identifies the <see cref="StartAngle"/> property.
			/// </summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> StartAngleProperty =
				AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(StartAngle), x => x.StartAngle, null, 0d, BindingMode.OneWay);
			
			/// <summary>
			/// Identifies the <see cref="SweepAngle"/> property.
			/// </summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> SweepAngleProperty =
				AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(SweepAngle), x => x.SweepAngle, null, 0d, BindingMode.OneWay);

			/// <summary>
			/// Gets the percentage.
			/// </summary>
			/// <value>The percentage.</value>
			public double Percentage {
				get => this.percentage;
				internal set => this.SetAndRaise(CircularProgressBarTemplateSettings.PercentageProperty, ref this.percentage, value);
			}
			
			/// <summary>
			/// Gets the progress text.
			/// </summary>
			/// <value>The text.</value>
			public string ProgressText {
				get => this.progressText;
				internal set => this.SetAndRaise(CircularProgressBarTemplateSettings.ProgressTextProperty, ref this.progressText, value);
			}
			
			/// <summary>
			/// Gets the radius.
			/// </summary>
			/// <value>The radius.</value>
			public double Radius {
				get => this.radius;
				internal set => this.SetAndRaise(CircularProgressBarTemplateSettings.RadiusProperty, ref this.radius, value);
			}
			
			/// <summary>
			/// Gets the start angle.
			/// </summary>
			/// <value>The start angle.</value>
			public double StartAngle {
				get => this.startAngle;
				internal set => this.SetAndRaise(CircularProgressBarTemplateSettings.StartAngleProperty, ref this.startAngle, value);
			}
			
			/// <summary>
			/// Gets the sweep angle.
			/// </summary>
			/// <value>The sweep angle.</value>
			public double SweepAngle {
				get => this.sweepAngle;
				internal set => this.SetAndRaise(CircularProgressBarTemplateSettings.SweepAngleProperty, ref this.sweepAngle, value);
			}
		}
	}
}
