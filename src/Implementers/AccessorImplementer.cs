#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Boilen.Primitives.Members;

#endregion

namespace Boilen.Primitives.Implementers {
	/// <summary>
	/// Base class for implementers whose primary purpose is to generate an accessor (or method) and field.
	/// </summary>
	/// <typeparam name="T">The type of the target file.</typeparam>
	public abstract class AccessorImplementer<T> : Implementer<T> {
		private readonly List<Guard> guards_ = new List<Guard>();
		private readonly List<AttributeMember> attributes_ = new List<AttributeMember>();

		/// <summary>
		/// Initializes a new instance of the AccessorImplementer class.
		/// </summary>
		/// <param name="parent">The parent partial class to which this instance will write.</param>
		/// <param name="name">The name of the member to generate.</param>
		/// <param name="description">The description of the member to generate.</param>
		protected AccessorImplementer(PartialType parent, string name, string description)
			: base(parent, name, description) {
		}

		/// <summary>
		/// Gets or sets the accessibility of the accessor method.
		/// </summary>
		public Accessibility Accessibility {get; set;}

		/// <summary>
		/// Gets or sets the inheritance semantics of the accessor method.
		/// </summary>
		public Inheritance Inheritance {get; set;}

		/// <summary>
		/// Gets or sets a value for a <see cref="CategoryAttribute" />.
		/// </summary>
		public string Category {get; set;}

		/// <summary>
		/// Gets the <see cref="Guard" />s that protect the accessor method from spurious calls.
		/// </summary>
		public IEnumerable<Guard> Guards {
			// Value guards and call guards are kept in one list and split by IsValueGuard, so each
			// guard lands in exactly one of these two views.
			get { return guards_.Where(g => !g.IsValueGuard); }
		}

		/// <summary>
		/// Gets the <see cref="Guard" />s that protect the value of the accessor from spurious assignment.
		/// </summary>
		public IEnumerable<Guard> AccessorGuards {
			get { return guards_.Where(g => g.IsValueGuard); }
		}

		/// <summary>
		/// Gets a collection of <see cref="AttributeMember" />s to be written on the accessor member.
		/// </summary>
		public IEnumerable<AttributeMember> Attributes {
			get {
				// The category attribute is synthesized on every read and always comes before the
				// explicitly added attributes.
				if (Category != null) {
					TypeRepository typeRepository = Parent.TypeRepository;
					string typeName = typeRepository.GetTypeName(typeof(CategoryAttribute));
					string argValue = typeRepository.GetValueString(Category);
					yield return AttributeMember.Custom(typeName, argValue);
				}

				foreach (AttributeMember attribute in attributes_) {
					yield return attribute;
				}
			}
		}

		/// <summary>
		/// Gets the name of the field that stores the value, or null if there is no field.
		/// </summary>
		public virtual string FieldName {
			// A derived class that has no fields has to override FieldName as well, because with a
			// null prefix this concatenation still yields the accessor name.
			get { return FieldNamePrefix + AccessorName; }
		}

		/// <summary>
		/// Gets the name of the field type.
		/// </summary>
		public virtual string FieldTypeName {
			get { return TypeName; }
		}

		/// <summary>
		/// Gets the modifiers of the field.
		/// </summary>
		public virtual string FieldModifiers {
			get { return "private"; }
		}

		/// <summary>
		/// Gets the name of the accessor method or property.
		/// </summary>
		public string AccessorName {
			get { return MemberName; }
		}

		/// <summary>
		/// Gets the modifiers of the accessor method or property.
		/// </summary>
		public string AccessorModifiers {
			// The accessibility word comes first and the inheritance value carries its own leading
			// space, so Public with Virtual gives "public virtual".
			get { return GetAccessibilityValue() + GetInheritanceValue(); }
		}

		/// <summary>
		/// Gets the fields that will be written.
		/// </summary>
		protected virtual IEnumerable<FieldMember> Fields {
			get {
				yield return new FieldMember(FieldName, FieldTypeName) {
					Modifiers = FieldModifiers
				};
			}
		}

		/// <summary>
		/// Gets a collection of <see cref="InitializationMember" />s that set up the field and/or accessor.
		/// </summary>
		protected abstract IEnumerable<InitializationMember> Initializers {get;}

		/// <summary>
		/// Gets the <see cref="AccessorMember" /> to write.
		/// </summary>
		protected abstract AccessorMember Accessor {get;}

		/// <summary>
		/// Gets the prefix of the field to write, or null if the implementer does not write fields.
		/// </summary>
		protected abstract string FieldNamePrefix {get;}

		/// <summary>
		/// Gets a value indicating whether this member should set the description property in its XML documentation.
		/// </summary>
		/// <remarks>Defaults to true if the accessibility is not Internal or Private.</remarks>
		protected override bool EnsureDescription {
			// This relies on the Accessibility enum placing the public-facing levels below
			// Internal, so only those demand a description.
			get { return base.EnsureDescription && Accessibility < Accessibility.Internal; }
		}

		/// <summary>
		/// Adds the specified <see cref="Guard" /> that protects the accessor value from spurious assignment.
		/// </summary>
		/// <remarks>Use the published extension methods instead of calling this method directly.</remarks>
		/// <param name="description">A description of the guard.  Used to populate the 'related' XML doc element.</param>
		/// <param name="configure">An optional lambda to configure the guard before adding.</param>
		/// <param name="condition">The fail condition of the guard.</param>
		/// <param name="format">The format string of the message to display if the guard fails.</param>
		/// <param name="args">The arguments used to format <paramref name="format" />.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AccessorSatisfies(string description, Action<Guard> configure,
			string condition, string format, params string[] args) {
			// The guard is tied to "this" and documented through a fresh doc object, and it is
			// configured before it is stored.
			return AddGuard(Guard.AccessorSatisfies(CreateDoc(), "this", description, condition, format, args), configure);
		}

		/// <summary>
		/// Adds the specified <see cref="Guard" /> that protects the accessor value from spurious assignment.
		/// </summary>
		/// <remarks>Use the published extension methods instead of calling this method directly.</remarks>
		/// <param name="description">A description of the guard.  Used to populate the 'related' XML doc element.</param>
		/// <param name="condition">The fail condition of the guard.</param>
		/// <param name="format">The format string of the message to display if the guard fails.</param>
		/// <param name="args">The arguments used to format <paramref name="format" />.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AccessorSatisfies(string description,
			string condition, string format, params string[] args) {
			return AccessorSatisfies(description, null, condition, format, args);
		}

		/// <summary>
		/// Adds the specified guard.
		/// </summary>
		/// <remarks>
		/// This method is called by the various extension methods that perform the
		/// more common checks.  Use those extensions instead of calling this directly.
		/// </remarks>
		/// <param name="guard">The guard to add.</param>
		/// <param name="configure">An optional lambda to configure the guard before adding.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AddGuard(Guard guard, Action<Guard> configure) {
			Ensure.NotNull(guard);
			// Configuration runs before the guard is added, so its IsValueGuard setting decides
			// which guard view it shows up in.
			if (configure != null) {
				configure(guard);
			}
			guards_.Add(guard);
			return this;
		}

		/// <summary>
		/// Sets the <see cref="Accessibility" /> of the accessor method.
		/// </summary>
		/// <param name="accessibility">The accessibility to apply.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> SetAccessibility(Accessibility accessibility) {
			Accessibility = accessibility;
			return this;
		}

		/// <summary>
		/// Sets the <see cref="Inheritance" /> of the accessor method.
		/// </summary>
		/// <param name="inheritance">The accessibility to apply.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> SetInheritance(Inheritance inheritance) {
			Inheritance = inheritance;
			return this;
		}

		/// <summary>
		/// Sets the <see cref="CategoryAttribute" /> for the accessor.
		/// </summary>
		/// <param name="category">The category to apply to the accessor.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> SetCategory(string category) {
			Category = category;
			return this;
		}

		/// <summary>
		/// Adds a custom attribute to the accessor member.
		/// </summary>
		/// <param name="type">The type of the attribute to add.  Must derive from Attribute.</param>
		/// <param name="positionalArguments">Ordinal arguments to pass to the attribute initializer (literal behavior).</param>
		/// <param name="namedArguments">
		/// Named property arguments to pass to the attribute initializer (name=value behavior).
		/// </param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AddAttribute(Type type, string[] positionalArguments,
			params string[] namedArguments) {
			return AddAttribute(type, CompilationSymbol.None, positionalArguments, namedArguments);
		}

		/// <summary>
		/// Adds a custom attribute to the accessor member.
		/// </summary>
		/// <param name="type">The type of the attribute to add.  Must derive from Attribute.</param>
		/// <param name="condition">A preprocessor conditional symbol to wrap the attribute usage in, or null.</param>
		/// <param name="positionalArguments">Ordinal arguments to pass to the attribute initializer (literal behavior).</param>
		/// <param name="namedArguments">
		/// Named property arguments to pass to the attribute initializer (name=value behavior).
		/// </param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AddAttribute(Type type, CompilationSymbol condition,
			string[] positionalArguments, params string[] namedArguments) {
			// A type that does not derive from Attribute is rejected before any name is registered
			// with the type repository.
			Ensure.Satisfies(typeof(Attribute).IsAssignableFrom(type), "{0} is not an Attribute type.", type);
			string typeName = Parent.TypeRepository.GetTypeName(type);

			AttributeMember attribute = AttributeMember.Custom(typeName, positionalArguments);
			attribute.Condition = condition;
			for (int index = 0; index < namedArguments.Length; ++index) {
				// Only the first '=' splits an argument, so "Name=a=b" gives the name "Name" and
				// the value "a=b". An entry with no '=' leaves kvp with a single element, so
				// kvp[1] throws.
				string[] kvp = namedArguments[index].Split(new[]{'='}, 2, StringSplitOptions.RemoveEmptyEntries);
				string name = kvp[0];
				string value = kvp[1];
				// Assigning by key means a repeated name keeps only its last value.
				attribute.NamedArguments[name] = value;
			}
			attributes_.Add(attribute);
			return this;
		}

		/// <summary>
		/// Adds a custom single-argument attribute to the accessor member.
		/// </summary>
		/// <typeparam name="TArg">
		/// The type of argument to pass the attribute.
		/// Must be <see cref="Boolean" />, <see cref="String" />, or an <see cref="Enum" /> type.
		/// </typeparam>
		/// <param name="type">The type of the attribute to add.  Must derive from Attribute.</param>
		/// <param name="arg">The argument to pass independently of the normal positional or named arguments.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AddAttribute<TArg>(Type type, TArg arg) {
			return AddAttribute(type, CompilationSymbol.None, arg);
		}

		/// <summary>
		/// Adds a custom single-argument attribute to the accessor member.
		/// </summary>
		/// <typeparam name="TArg">
		/// The type of argument to pass the attribute.
		/// Must be <see cref="Boolean" />, <see cref="String" />, or an <see cref="Enum" /> type.
		/// </typeparam>
		/// <param name="type">The type of the attribute to add.  Must derive from Attribute.</param>
		/// <param name="condition">A preprocessor conditional symbol to wrap the attribute usage in, or null.</param>
		/// <param name="arg">The argument to pass independently of the normal positional or named arguments.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AddAttribute<TArg>(Type type, CompilationSymbol condition, TArg arg) {
			Ensure.Satisfies(typeof(Attribute).IsAssignableFrom(type), "{0} is not an Attribute type.", type);
			TypeRepository tr = Parent.TypeRepository;
			string typeName = tr.GetTypeName(type);
			// The argument is turned into source text by the type repository, so its type has to
			// be one the repository can render.
			string argValue = tr.GetValueString(arg);
			AttributeMember attribute = AttributeMember.Custom(typeName, argValue);
			attribute.Condition = condition;
			attributes_.Add(attribute);
			return this;
		}

		/// <summary>
		/// Adds a suppression attribute for FxCop and Code Analysis tools.
		/// </summary>
		/// <param name="category">The category of the message to suppress.</param>
		/// <param name="id">The ID of the message to suppress.</param>
		/// <param name="justification">The justification for suppressing the message.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public AccessorImplementer<T> AddSuppressionAttribute(string category, string id, string justification) {
			attributes_.Add(AttributeMember.SuppressMessage(category, id, justification));
			return this;
		}

		/// <summary>
		/// Gets the members of the member tree to write to the file.
		/// </summary>
		/// <returns>An enumeration of the generated members.</returns>
		protected override IEnumerable<Member> GetMembers() {
			// Fields are yielded first, then initializers, then the accessor, and this order is
			// the order of the members in the file.
			foreach (FieldMember field in Fields) {
				yield return field;
			}

			foreach (InitializationMember initializer in Initializers) {
				yield return initializer;
			}

			AccessorMember accessor = Accessor;
			// Accessor is read only once, so the attributes are added to the same instance that
			// gets yielded.
			Ensure.NotNull(accessor);
			// Because the iterator is lazy, the attributes are attached only when enumeration
			// reaches this point, and enumerating a second time adds them again to whatever
			// instance Accessor returns.
			accessor.AddAttributes(Attributes);
			yield return accessor;
		}

		/// <summary>
		/// Gets the value of the accessibility modifier.
		/// </summary>
		string GetAccessibilityValue() {
			return GetAccessibilityValue(Accessibility);
		}

		/// <summary>
		/// Gets the value of the accessibility modifier.
		/// </summary>
		protected static string GetAccessibilityValue(Accessibility accessibility) {
			// The enum name lowercased becomes the keyword, so Public becomes "public", and this
			// only holds while the enum names match C# keywords.
			return Util.Lowercase(accessibility.ToString());
		}

		/// <summary>
		/// Gets the value of the inheritance modifier.
		/// </summary>
		string GetInheritanceValue() {
			switch (Inheritance) {
				case Inheritance.Virtual:
					return " virtual";
				case Inheritance.Override:
					return " override";
				case Inheritance.New:
					return " new";
				default:
					return "";
			}
		}

		/// <summary>
		/// Gets the full name of an action method inside the type.
		/// </summary>
		/// <param name="action">The action to perform.</param>
		protected string GetActionName(string action) {
			return AccessorName + action;
		}

		/// <summary>
		/// Creates a <see cref="BlockMember" /> that should be included with the the accessor member.
		/// </summary>
		/// <param name="name">The signature name of the block, or null to write without a name.</param>
		/// <param name="content">The contents of the block.</param>
		/// <returns>An initialized <see cref="BlockMember" />.</returns>
		protected BlockMember CreateAccessorBlock(string name, string content) {
			return InitializeAccessorBlock(new BlockMember(name, content));
		}

		/// <summary>
		/// Creates a <see cref="BlockMember" /> that should be included with the the accessor member.
		/// </summary>
		/// <param name="name">The signature name of the block, or null to write without a name.</param>
		/// <param name="content">The <see cref="Action" /> to perform to write the contents of the block.</param>
		/// <returns>An initialized <see cref="BlockMember" />.</returns>
		protected BlockMember CreateAccessorBlock(string name, Action<ICodeWriter> content) {
			return InitializeAccessorBlock(new BlockMember(name, content));
		}

		/// <summary>
		/// Initializes a <see cref="BlockMember" /> to be included in the accessor member.
		/// </summary>
		/// <param name="block">The <see cref="BlockMember" /> initialize.</param>
		/// <returns>A reference to the initialized <see cref="BlockMember" />.</returns>
		BlockMember InitializeAccessorBlock(BlockMember block) {
			block.WriteName = true;
			// Blocks made for the accessor get the value guards, while call guards are left for
			// the accessor itself.
			block.AddGuards(AccessorGuards);
			return block;
		}
	}
}
