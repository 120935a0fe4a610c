/*
 * A drawing image whose drawing is filled in from its XAML markup when it is constructed.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Images;

public class FundamentalsLogo48 : DrawingImage
{
    public FundamentalsLogo48(IServiceProvider? serviceProvider = null) {
        // The optional service provider is passed straight to the XAML loader, and may be null.
        AvaloniaXamlLoader.Load(serviceProvider, this);
    }
}
