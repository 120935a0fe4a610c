namespace QuaneniaSoftware.Properties.Bars {
	/// <summary>
	/// Provides assembly information for the Bars Edition assembly.
	/// </summary>
	public sealed class AssemblyInfo : UIAssemblyInfoBase {

		private static AssemblyInfo instance;

		private AssemblyInfo() { }

		/// <summary>
		/// Gets the singleton <see cref="AssemblyInfo"/> instance.
		/// </summary>
		/// <returns>The singleton <see cref="AssemblyInfo"/> instance.</returns>
		public static AssemblyInfo Instance {
			get => instance ?? (instance = new AssemblyInfo());
		}

		/// <summary>
		/// Gets the product ID for the assembly.
		/// </summary>
		public override sealed int ProductId {
			get => 1024;
		}

	}
}
