global using IOrientedElement = QuaneniaSoftware.UI.Avalonia.Controls.Primitives.IOrientedElement;
