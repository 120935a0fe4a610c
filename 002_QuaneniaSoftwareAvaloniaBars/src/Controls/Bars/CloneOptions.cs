using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// Represents options specified for a clone operation.
	/// </summary>
	public class CloneOptions {

		/// <summary>
		/// The type is created through its public parameterless constructor, so that constructor
		/// must survive trimming.
		/// </summary>
		[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
		private Type? cloneType;
		private bool excludeCloneableObjects = false;
		private Func<object>? instanceFactory = null;
		/// <summary>
		/// With the default true, an object that cannot be cloned is used as is in the clone.
		/// </summary>
		private bool useOriginalObjectWhenCloneUnavailable = true;

		/// <summary>
		/// Gets the type to use for cloning.
		/// </summary>
		[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
		public Type? CloneType { get => cloneType; set => cloneType = value; }

		/// <summary>
		/// Gets whether to exclude cloneable objects during the cloning process.
		/// </summary>
		public bool IgnoreCloneableObjects { get => excludeCloneableObjects; set => excludeCloneableObjects = value; }

		/// <summary>
		/// Gets a function that returns an instance to use for cloning.
		/// </summary>
		public Func<object>? InstanceFactory { get=> instanceFactory; set=> instanceFactory = value; }

		/// <summary>
		/// Gets whether to use the original object when cloning is unavailable due to it being sealed or otherwise not having a clone method.
		/// </summary>
		/// <remarks>The default value is <see langword="true"/>.</remarks>
		public bool UseOriginalObjectWhenCloneUnavailable { get => useOriginalObjectWhenCloneUnavailable; set => useOriginalObjectWhenCloneUnavailable = value; }

	}
}
