using System;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the presenter of a control's label (e.g. "Font:") shown next to the control, outside it, in a ribbon control group.
/// </summary>
public class ExternalHeaderPresenter : ContentControl
{
	private IDisposable? labelBinding;

	/// <summary>Identifies the attached property that holds the presenter attached to a control.</summary>
	public static readonly AttachedProperty<ExternalHeaderPresenter?> ExternalHeaderPresenterProperty =
		AvaloniaProperty.RegisterAttached<ExternalHeaderPresenter, Control, ExternalHeaderPresenter?>("ExternalHeaderPresenter");

	/// <summary>Identifies the <see cref="SourceElement"/> property.</summary>
	public static readonly StyledProperty<Control?> SourceElementProperty =
		AvaloniaProperty.Register<ExternalHeaderPresenter, Control?>(nameof(SourceElement));

	/// <summary>Gets or sets whether the content of the control may be indented to line up with the other headers.</summary>
	public bool CanIndentContent { get; set; }

	/// <summary>Gets or sets the control whose label the presenter shows (the context menu targets it).</summary>
	public Control? SourceElement
	{
		get => this.GetValue(SourceElementProperty);
		set => this.SetValue(SourceElementProperty, value);
	}

	/// <summary>Returns the presenter attached to a control, if any.</summary>
	public static ExternalHeaderPresenter? GetExternalHeaderPresenter(AvaloniaObject obj) => obj.GetValue(ExternalHeaderPresenterProperty);

	/// <summary>Returns whether a control asks for its label to be shown outside it (<see cref="BarControlService.HasExternalHeaderProperty"/>).</summary>
	public static bool ShouldAttachPresenter(Control control) => BarControlService.GetHasExternalHeader(control);

	/// <summary>
	/// Adds the presenter to a host panel and shows the label of a control.
	/// </summary>
	/// <param name="host">The panel that hosts the external headers.</param>
	/// <param name="source">The control whose label is shown.</param>
	public void Attach(Panel host, Control source)
	{
		this.SourceElement = source;
		source.SetValue(ExternalHeaderPresenterProperty, this);
		this.labelBinding = this.BindToProperty(ContentProperty, source, BarControlService.LabelProperty);
		host.Children.Add(this);
	}

	/// <summary>
	/// Removes the presenter from its host panel and from the control.
	/// </summary>
	public void Detach()
	{
		this.labelBinding?.Dispose();
		this.labelBinding = null;
		this.SourceElement?.ClearValue(ExternalHeaderPresenterProperty);
		this.SourceElement = null;
		(this.Parent as Panel)?.Children.Remove(this);
	}

	/// <summary>
	/// Sets the size the control group panel gives the header; the default size lets the header size itself.
	/// </summary>
	public void SetRequestedSize(Size size)
	{
		if (size == default)
		{
			this.ClearValue(WidthProperty);
			this.ClearValue(HeightProperty);
		}
		else
		{
			this.Width = size.Width;
			this.Height = size.Height;
		}
	}
}
