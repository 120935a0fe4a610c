using System.Text;
using QuaneniaSoftware.Properties.Shared;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace QuaneniaSoftware.Properties.Bars {
	/// <summary>A markup extension used to reference strings localized by the <see cref="SR" /> class.</summary>
	public class SRExtension : SRExtensionBase<SRName> {
		/// <summary>
		/// This holds Name. ProvideValue looks it up through SR.GetString on every call with no
		/// format arguments. It stays at the default SRName value until Name is set.
		/// </summary>
		private SRName name;
		
		/// <summary>Initializes a new instance of the <see cref="SRExtension" /> class.</summary>
		public SRExtension() : base() { }
		
		/// <summary>Initializes a new instance of the <see cref="SRExtension" /> class.</summary>
		/// <param name="name">The string name.</param>
		public SRExtension(SRName name) : base(name) { }
		
		/// <summary>Gets or sets the string name to retrieve the value for.</summary>
		/// <value>The string name to retrieve the value for.</value>
		[ConstructorArgument("name")]
		public override SRName Name { get => this.name; set => this.name = value; }
		
		/// <summary>Returns an object that is provided as the value of the target property for this markup extension.</summary>
		/// <returns>The object value to set on the property where the extension is applied.</returns>
		public override string ProvideValue() { return SR.GetString(this.Name); }
	}
}
