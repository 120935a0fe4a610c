namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Media;
using global::Avalonia.Threading;
using global::Avalonia.Styling;

public class RibbonSerializer {
	private static XmlReader CreateXmlReader(string xml) {
		return XmlReader.Create(new StringReader(xml), CreateXmlReaderSettings());
	}

	/// <summary>
	/// IgnoreComments drops the header comment that Serialize writes before the root. CloseInput
	/// also disposes the StringReader with the reader.
	/// </summary>
	private static XmlReaderSettings CreateXmlReaderSettings() {
		return new XmlReaderSettings {
			CloseInput = true,
			IgnoreComments = true,
			IgnoreProcessingInstructions = true,
			IgnoreWhitespace = true,
		};
	}

	private static XmlWriter CreateXmlWriter(StringBuilder builder) {
		return XmlWriter.Create(builder, CreateXmlWriterSettings());
	}

	private static XmlWriterSettings CreateXmlWriterSettings() {
		return new XmlWriterSettings {
			OmitXmlDeclaration = true,
			Indent = true,
			IndentChars = "\t",
		};
	}

	private void DeserializeElement(XElement rootElement, Ribbon ribbon, RibbonSerializerOptions options) {
		foreach (var element in rootElement.Elements()) {
			switch (element.Name.LocalName) {
				case "Properties":
					this.DeserializeProperties(element, ribbon, options);
					break;
				case "QuickAccessToolBarItems":
					this.DeserializeQuickAccessToolBarItems(element, ribbon, options);
					break;
			}
		}
	}

	private void DeserializeProperties(XElement propertiesElement, Ribbon ribbon, RibbonSerializerOptions options) {
		foreach (var element in propertiesElement.Elements())
			this.DeserializeProperty(element, ribbon, options);
	}

	private void DeserializeProperty(XElement element, Ribbon ribbon, RibbonSerializerOptions options) {
		// Only leaf elements carry a value. An element with children is skipped rather than read
		// as concatenated text.
		if (element.HasElements)
			return;

		string name = element.Name.LocalName;
		string value = element.Value;

		SetSerializedRibbonProperty(ribbon, name, value, options);
	}

	private void DeserializeQuickAccessToolBarItems(XElement rootElement, Ribbon ribbon, RibbonSerializerOptions options) {
		if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarItems))
			return;

		if (ribbon.QuickAccessToolBar == null)
			throw new InvalidOperationException("Unable to restore Quick Access ToolBar items because the 'Ribbon.QuickAccessToolBar' is undefined.");

		// Clearing first makes the restored list replace the current items rather than append to
		// them. A failure throws before any item is added.
		if (!this.TryClearQuickAccessToolBarItems(ribbon.QuickAccessToolBar))
			throw new InvalidOperationException("Unable to restore Quick Access ToolBar items because the current collection of items could not be cleared. Ensure the 'RibbonQuickAccessToolBar.ItemsSource' supports modification and/or remove the 'RibbonSerializerOptions.QuickAccessToolBarItems' option when deserializing.");

		// Failed adds are ignored. Unknown keys and UnsupportedItem entries are dropped, so the
		// restored toolbar may hold fewer items than were saved.
		foreach (var element in rootElement.Elements())
			this.DeserializeQuickAccessToolBarItem(element, ribbon);
	}

	private bool DeserializeQuickAccessToolBarItem(XElement element, Ribbon ribbon) {
		bool result = false;

		if (element.Name.LocalName == "Key") {
			var itemKey = element.Value;
			if (!string.IsNullOrEmpty(itemKey))
				result = this.TryAddQuickAccessToolBarItem(itemKey, ribbon);
		}

		return result;
	}

	private bool TryAddQuickAccessToolBarItem(string itemKey, Ribbon ribbon) {
		if (string.IsNullOrEmpty(itemKey))
			return false;

		var quickAccessToolBar = ribbon.QuickAccessToolBar;
		if (quickAccessToolBar != null)
			return quickAccessToolBar.TryAddElement(itemKey);

		return false;
	}

	private bool TryClearQuickAccessToolBarItems(RibbonQuickAccessToolBar quickAccessToolBar) {
		return quickAccessToolBar.TryClearItems();
	}

	private static void WriteSerializedProperties(XmlWriter writer, IEnumerable<KeyValuePair<string, string>> properties) {
		if (properties == null)
			return;

		// Properties section

		bool hadProperties = false;
		// The Properties element is opened lazily, so an empty sequence writes nothing, not an
		// empty element.
		foreach (var kvp in properties) {
			if (!hadProperties) {
				writer.WriteStartElement("Properties");
				hadProperties = true;
			}

			WriteSerializedValue(writer, kvp.Key, kvp.Value);
		}

		if (hadProperties)
			writer.WriteEndElement();
	}

	private static void WriteSerializedValue(XmlWriter writer, string elementName, string value) {
		// A null or empty value writes no element, so on load that property keeps its current
		// value.
		if (string.IsNullOrEmpty(value))
			return;

		writer.WriteStartElement(elementName);
		writer.WriteString(value);
		writer.WriteEndElement();
	}

	private void WriteSerializedQuickAccessToolBarItem(XmlWriter writer, Ribbon ribbon, object item, RibbonSerializerOptions options) {
		if (item == null)
			return;

		var itemKey = this.GetQuickAccessToolBarItemKey(ribbon, item);
		if (!string.IsNullOrEmpty(itemKey)) {
			writer.WriteStartElement("Key");
			writer.WriteString(itemKey);
			writer.WriteEndElement();
		}
		else {
			// Items without a key are still recorded by their ToString text, or by their type name
			// if that is null. Only Key elements are read back.
			writer.WriteStartElement("UnsupportedItem");
			writer.WriteString(item.ToString() ?? item.GetType().ToString());
			writer.WriteEndElement();
		}
	}

	private void WriteSerializedQuickAccessToolBarItems(XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options) {
		if (!options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarItems))
			return;

		// If there is no toolbar, or it holds only null items, no QuickAccessToolBarItems element
		// is written. Deserializing such XML then leaves the existing items untouched instead of
		// clearing them.
		if (ribbon.QuickAccessToolBar == null)
			return;

		bool hadItems = false;
		foreach (object item in ribbon.QuickAccessToolBar.Items) {
			if (item == null)
				continue;

			if (!hadItems) {
				writer.WriteStartElement("QuickAccessToolBarItems");
				hadItems = true;
			}

			this.WriteSerializedQuickAccessToolBarItem(writer, ribbon, item, options);
		}

		if (hadItems)
			writer.WriteEndElement();
	}

	private void WriteSerializedRibbon(XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options) {
		// Start
		writer.WriteStartElement(nameof(Ribbon));
		// The format version is written as the attribute value "1". Deserialize does not read it.
		writer.WriteAttributeString(nameof(Version), 1.ToString());

		// Properties
		this.WriteSerializedRibbonProperties(writer, ribbon, options);

		// Quick Access ToolBar items
		this.WriteSerializedQuickAccessToolBarItems(writer, ribbon, options);

		// End
		writer.WriteEndElement();  // Ribbon
	}

	private void WriteSerializedRibbonProperties(XmlWriter writer, Ribbon ribbon, RibbonSerializerOptions options) {
		WriteSerializedProperties(writer, this.GetSerializedRibbonProperties(ribbon, options));
	}

	/// <summary>
	/// Deserializes the Xml content to initialize the specified ribbon.
	/// This method uses the default options.
	/// </summary>
	/// <remarks>To deserialize specific portions of the Xml, the <see cref="Deserialize(Ribbon, string, RibbonSerializerOptions)"/> overload must be used.</remarks>
	/// <param name="ribbon">The ribbon to initialize.</param>
	/// <param name="xml">The Xml to deserialize.</param>
	public void Deserialize(Ribbon ribbon, string xml) {
		this.Deserialize(ribbon, xml, RibbonSerializerOptions.All);
	}

	/// <summary>
	/// Deserializes the Xml content to initialize the specified ribbon.
	/// </summary>
	/// <param name="ribbon">The ribbon to initialize.</param>
	/// <param name="xml">The Xml to deserialize.</param>
	/// <param name="options">An enumeration containing options for specific portions of the serialize Xml to include in the deserialization.</param>
	public void Deserialize(Ribbon ribbon, string xml, RibbonSerializerOptions options) {
		if (ribbon == null)
			throw new ArgumentNullException(nameof(ribbon));

		// Nothing is parsed when no option is set, so malformed or null XML does not throw in that
		// case.
		if (options == RibbonSerializerOptions.None)
			return;

		using (var reader = CreateXmlReader(xml)) {
			var xmlDocument = XDocument.Load(reader);
			// XML whose root is not named Ribbon is ignored without error. Elements other than
			// Properties and QuickAccessToolBarItems are also ignored.
			if (xmlDocument.Root?.Name.LocalName == nameof(Ribbon))
				this.DeserializeElement(xmlDocument.Root, ribbon, options);
		}
	}

	/// <summary>
	/// Returns a key that can be used to lookup the specified item.
	/// The behavior of this method is designed for serialization.
	/// </summary>
	protected virtual string GetQuickAccessToolBarItemKey(Ribbon ribbon, object item) {
		string result;

		// The resolver key wins. Without one, an AvaloniaObject item gets no key; other items fall
		// back to the key of their generated container.
		if ((result = BarKeyedObjectResolver.GetObjectKey(item)) != null)
			return result;

		if (item is AvaloniaObject)
			return null!;

		Control container;
		if (ribbon.QuickAccessToolBar != null && ribbon.QuickAccessToolBar.Items.Contains(item) && (container = ribbon.QuickAccessToolBar.ContainerFromItem(item)) != null)
			return BarControlService.GetKey(container)!;

		return null!;
	}

	/// <summary>
	/// Returns a key/value collection of serialized Ribbon properties.
	/// </summary>
	protected virtual IEnumerable<KeyValuePair<string, string>> GetSerializedRibbonProperties(Ribbon ribbon, RibbonSerializerOptions options) {
		// Layout mode
		if (options.HasFlag(RibbonSerializerOptions.LayoutMode))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.LayoutMode), ribbon.LayoutMode.ToString());

		// Minimized state
		if (options.HasFlag(RibbonSerializerOptions.MinimizedState))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.IsMinimized), XmlConvert.ToString(ribbon.IsMinimized));

		// Quick access toolbar - labels
		if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarAllowLabels))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.AllowLabelsOnQuickAccessToolBar), XmlConvert.ToString(ribbon.AllowLabelsOnQuickAccessToolBar));

		// Quick access toolbar
		if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarLocation))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.QuickAccessToolBarLocation), ribbon.QuickAccessToolBarLocation.ToString());
		// Keep Mode and AllowLabels after IsMinimized in this sequence. Deserialization applies
		// properties in document order, and both setters must run after the minimized state.
		if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarMode))
			yield return new KeyValuePair<string, string>(nameof(Ribbon.QuickAccessToolBarMode), ribbon.QuickAccessToolBarMode.ToString());
	}

	/// <summary>
	/// Serializes the layout of the specified ribbon as Xml and returns the result.
	/// This method uses the default options.
	/// </summary>
	/// <param name="ribbon">The ribbon whose layout is to be serialized.</param>
	public string Serialize(Ribbon ribbon) {
		return this.Serialize(ribbon, RibbonSerializerOptions.All);
	}

	/// <summary>
	/// Serializes the layout of the specified ribbon as Xml and returns the result.
	/// </summary>
	/// <param name="ribbon">The ribbon whose layout is to be serialized.</param>
	/// <param name="options">An enumeration containing options for specific portions of the Xml to include in the serialization.</param>
	public string Serialize(Ribbon ribbon, RibbonSerializerOptions options) {
		if (ribbon == null)
			throw new ArgumentNullException(nameof(ribbon));

		var builder = new StringBuilder();
		using XmlWriter writer = CreateXmlWriter(builder);
		writer.WriteStartDocument();
		writer.WriteComment(" Quanenia Avalonia Bars - Ribbon layout (quaneniasoftware.example) ");

		this.WriteSerializedRibbon(writer, ribbon, options);

		writer.WriteEndDocument();
		// The writer is disposed only when the method returns, so it must be flushed before the
		// builder is read.
		writer.Flush();

		return builder.ToString();
	}

	/// <summary>
	/// Sets the specified Ribbon property based on the serialized value.
	/// </summary>
	protected virtual void SetSerializedRibbonProperty(Ribbon ribbon, string name, string value, RibbonSerializerOptions options) {
		if (ribbon == null)
			throw new ArgumentNullException(nameof(ribbon));

		switch (name) {
			case nameof(Ribbon.AllowLabelsOnQuickAccessToolBar):
				// XmlConvert writes "true"/"false", which bool.TryParse accepts. Any other text
				// leaves the property unchanged.
				if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarAllowLabels) && bool.TryParse(value, out bool allowLabels))
					// Must set after minimized state
					ribbon.AllowLabelsOnQuickAccessToolBar = allowLabels;
				break;

			case nameof(Ribbon.IsMinimized):
				if (options.HasFlag(RibbonSerializerOptions.MinimizedState) && bool.TryParse(value, out bool isMinimized))
					ribbon.IsMinimized = isMinimized;
				break;

			case nameof(Ribbon.LayoutMode):
				// Enum.TryParse is case-sensitive here, and it also accepts numeric text,
				// including numbers outside the declared members.
				if (options.HasFlag(RibbonSerializerOptions.LayoutMode) && Enum.TryParse(value, out RibbonLayoutMode layoutMode))
					ribbon.LayoutMode = layoutMode;
				break;

			case nameof(Ribbon.QuickAccessToolBarLocation):
				if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarLocation) && Enum.TryParse(value, out RibbonQuickAccessToolBarLocation quickAccessToolBarLocation))
					ribbon.QuickAccessToolBarLocation = quickAccessToolBarLocation;
				break;

			case nameof(Ribbon.QuickAccessToolBarMode):
				if (options.HasFlag(RibbonSerializerOptions.QuickAccessToolBarMode) && Enum.TryParse(value, out RibbonQuickAccessToolBarMode quickAccessToolBarMode))
					// Must set after minimized state
					ribbon.QuickAccessToolBarMode = quickAccessToolBarMode;
				break;
		}
	}
}
