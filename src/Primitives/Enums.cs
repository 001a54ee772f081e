using System;

namespace Boilen.Primitives {
	/// <summary>The helper namespaces that generated code may use.</summary>
	[Flags]
	public enum Extensions {
		/// <summary>No helpers.</summary>
		None = 0,
		/// <summary>The guard helpers.</summary>
		Validation = 1,
		/// <summary>The dependency property callbacks.</summary>
		DependencyProperties = 2,
		/// <summary>The freezable helpers.</summary>
		Freezable = 4,
	}

	/// <summary>The accessibility of a generated member; a larger value is more restrictive.</summary>
	public enum Accessibility {
		/// <summary>public</summary>
		Public,
		/// <summary>protected</summary>
		Protected,
		/// <summary>internal</summary>
		Internal,
		/// <summary>private</summary>
		Private,
	}

	/// <summary>The inheritance modifier of a generated member.</summary>
	public enum Inheritance {
		/// <summary>No modifier.</summary>
		None,
		/// <summary>virtual</summary>
		Virtual,
		/// <summary>override</summary>
		Override,
		/// <summary>new</summary>
		New,
	}

	/// <summary>Which parts of a member are implemented.</summary>
	[Flags]
	public enum Implementation {
		/// <summary>Nothing is implemented.</summary>
		None = 0,
		/// <summary>The generated part.</summary>
		Auto = 1,
		/// <summary>A call to the user's own part.</summary>
		Custom = 2,
		/// <summary>Both parts.</summary>
		AutoAndCustom = Auto | Custom,
	}

	/// <summary>The places where text may be inserted into the generated code.</summary>
	public enum InsertionPoint {
		/// <summary>After the using directives.</summary>
		Usings,
		/// <summary>Before the type declaration.</summary>
		BeforeTypeDeclaration,
		/// <summary>After the type declaration and its base list.</summary>
		AfterTypeDeclaration,
		/// <summary>At the start of the type body.</summary>
		Body,
	}

	/// <summary>The kind of metadata class, in the order of the metadata type names.</summary>
	public enum DependencyPropertyMetadataKind {
		/// <summary>PropertyMetadata</summary>
		Base,
		/// <summary>UIPropertyMetadata</summary>
		UI,
		/// <summary>FrameworkPropertyMetadata</summary>
		Framework,
	}

	/// <summary>The coerce callback of a dependency property.</summary>
	public enum Coerce {
		/// <summary>No callback.</summary>
		None,
		/// <summary>A callback of the user's.</summary>
		Custom,
		/// <summary>Negative values are coerced to zero.</summary>
		NonNegative,
	}

	/// <summary>The validation callback of a dependency property.</summary>
	public enum Validate {
		/// <summary>No callback.</summary>
		None,
		/// <summary>A callback of the user's.</summary>
		Custom,
		/// <summary>The value must be a defined enum value.</summary>
		Enum,
		/// <summary>The value must not be null.</summary>
		NotNull,
	}

	/// <summary>The changed callback of a dependency property.</summary>
	public enum Changed {
		/// <summary>No callback.</summary>
		None,
		/// <summary>A static callback.</summary>
		Static,
		/// <summary>An instance method taking the old and new values.</summary>
		Instance,
		/// <summary>A protected virtual method taking the old and new values.</summary>
		Virtual,
		/// <summary>An instance method taking no parameters.</summary>
		Parameterless,
	}
}
