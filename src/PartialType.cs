/*
 * Generates the hand-off half of a partial class or struct from a reflected Type. Callers chain
 * fluent calls that record implementers, constructor attributes, namespaces and inserted text,
 * then call Run to emit source. Run prepares the implementers and collects their members, plus a
 * DefaultStyleKey metadata override when one applies. It then registers the extension
 * sub-namespaces those members need and writes the usings, the namespace, the attributes, the type
 * header with base type and interfaces, and the body. The nested PartialTypeMembers sorts the
 * members into ordered buckets and builds the constructors and OnApplyTemplate from initialization
 * members. The shared TypeRepository gathers namespaces during all of this, and RunCore writes the
 * usings only after that gathering is done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using Boilen.Primitives;
using Boilen.Primitives.Implementers;
using Boilen.Primitives.Members;

namespace Boilen.Primitives
{
	/// <summary>
	/// Configuration for one generated type; it is mutated through the fluent methods and public
	/// setters, then read by Run.
	/// </summary>
	public sealed class PartialType
	{
		private readonly string kind_;
		private readonly Type type_;
		private readonly string typeName_;
		private readonly string typeFullName_;
		private readonly string typeNamespace_;
		private readonly string simpleTypeName_;
		private readonly string docTypeName_;
		private readonly bool useFullNamePrefix_;
		private readonly bool isDerivedType_;
		private readonly Type baseType_;
		private readonly string baseTypeName_;
		private readonly string silverlightBaseTypeName_;

		/// <summary>
		/// Text for each insertion point; repeated InsertText calls for one point are concatenated
		/// in call order.
		/// </summary>
		private readonly Dictionary<InsertionPoint, string> insertedText_ = new Dictionary<InsertionPoint, string>();
		/// <summary>
		/// Attributes for the generated static constructor, which is emitted only when static
		/// initializers exist.
		/// </summary>
		private readonly List<AttributeMember> cctorAttributes_ = new List<AttributeMember>();
		/// <summary>
		/// Attributes for the parameterized instance constructor only; the shorter chaining
		/// constructor does not receive them.
		/// </summary>
		private readonly List<AttributeMember> ctorAttributes_ = new List<AttributeMember>();
		/// <summary>
		/// Kept in insertion order: Prepare runs and members are collected in this order.
		/// </summary>
		private readonly List<IImplementer> implementers_ = new List<IImplementer>();
		/// <summary>
		/// Resolves type names and accumulates the namespaces that become using directives.
		/// </summary>
		private readonly TypeRepository typeRepository_ = new TypeRepository();

		/// <summary>
		/// A non-empty derivedTypeName means a new type of that name is generated, and type is then
		/// the type whose reflection data seeds the defaults. Only classes and structs pass the
		/// check.
		/// </summary>
		private PartialType(string derivedTypeName, Type type, Type baseType, string silverlightBaseTypeName)
		{
			Ensure.NotNull(type);
			Ensure.Satisfies(type.IsClass || type.IsValueType, "Can only generate code for class and struct types.");
			type_ = type;

			kind_ = (type.IsClass ? "class" : "struct");
			// True only when an explicit base type is given; only then is the base written into
			// the type header.
			isDerivedType_ = (baseType != null);

			// A supplied name keeps its generic part in TypeName, while SimpleTypeName loses it
			// for constructor names. For example, "Foo<T>" gives TypeName "Foo<T>" and
			// SimpleTypeName "Foo". The index must be > 0, so a name that starts with '<' is left
			// whole.
			if (!string.IsNullOrEmpty(derivedTypeName))
			{
				typeName_ = derivedTypeName;

				int genericParameterStartIndex = derivedTypeName.IndexOf('<');
				if (genericParameterStartIndex > 0)
				{
					derivedTypeName = derivedTypeName.Substring(0, genericParameterStartIndex);
				}
				simpleTypeName_ = derivedTypeName;
			}
			else
			{
				typeName_ = TypeRepository.GetTypeName(type);
				simpleTypeName_ = TypeRepository.GetSimpleTypeName(type);
			}
			typeNamespace_ = TypeRepository.GetTypeNamespace(type);
			// For example, namespace "Root.Controls" with "Foo<T>" gives "Root.Controls.Foo<T>".
			typeFullName_ = typeNamespace_ + "." + typeName_;

			docTypeName_ = Doc.GetDocTypeName(typeName_, true);
			// Without an explicit base, the reflected base type is used for TestType checks and
			// base-constructor lookup.
			baseType_ = baseType ?? type.BaseType;
			baseTypeName_ = TypeRepository.GetTypeName(baseType_);
			// An explicit Silverlight base name wins. Otherwise a Freezable base maps to
			// DependencyObject and a FrameworkContentElement base maps to FrameworkElement. Any
			// other base gives null, and no alias block is written.
			silverlightBaseTypeName_ = (
				silverlightBaseTypeName ??
				(baseType_ == typeof(Freezable) ? TypeRepository.GetTypeName(typeof(DependencyObject)) : null) ??
				(baseType_ == typeof(FrameworkContentElement) ? TypeRepository.GetTypeName(typeof(FrameworkElement)) : null)
				);

			// Defaults come from the reflected type: sealed mirrors it, and abstract types get
			// protected constructors. Abstract types and Panel descendants skip the
			// DefaultStyleKey override. The setters below can change all three.
			IsSealed = Type.IsSealed;
			ConstructorAccessibility = Type.IsAbstract ? Accessibility.Protected : Accessibility.Public;
			OverrideDefaultStyleKey = !Type.IsAbstract && !typeof(Panel).IsAssignableFrom(Type);
			// When the type has a property with its own name, TypeNamePrefix uses the
			// namespace-qualified name. The generated InitializeType call then refers to the type
			// rather than to that property.
			useFullNamePrefix_ = Type.GetProperty(TypeName) != null;

			// IsFreezable goes through TestType, so it also registers the Freezable namespace.
			// Because this runs in the constructor, the FreezableImplementer is first in
			// Implementers.
			if (IsFreezable)
			{
				// Members are declared only when the base is exactly Freezable. A deeper Freezable
				// base already provides them.
				bool inheritsFreezableMembers = (BaseType != typeof(Freezable));
				Implementers.Add(new FreezableImplementer(this) { DeclareMembers = !inheritsFreezableMembers });
			}
		}

		/// <summary>
		/// Generates the other half of an existing type, with no base type written in the header.
		/// </summary>
		public PartialType(Type type)
			: this(null, type, null, null)
		{
		}

		/// <summary>
		/// Passes baseType as both the reflected type and the base, so sealed, abstract and
		/// property checks run against the base. The null check on name runs only after the chained
		/// constructor has finished.
		/// </summary>
		public PartialType(string name, Type baseType)
			: this(name, baseType, baseType, null)
		{
			Ensure.NotNull(name);
		}

		public PartialType(Type type, Type baseType)
			: this(null, type, baseType, null)
		{
			Ensure.NotNull(baseType);
			// This check also runs after the chained constructor, which has already validated
			// type.
			Ensure.ArgSatisfies(type != baseType, "baseType", "Cannot use {0} as its own base type.", type);
		}

		public PartialType(Type type, Type baseType, string silverlightBaseTypeName)
			: this(null, type, baseType, silverlightBaseTypeName)
		{
			Ensure.ArgSatisfies(type != baseType, "baseType", "Cannot use {0} as its own base type.", type);
			Ensure.NotNull(baseType, silverlightBaseTypeName);
		}

		/// <summary>
		/// Each fluent method returns this so calls can be chained before Run.
		/// </summary>
		public PartialType SetIsSealed(bool isSealed)
		{
			IsSealed = isSealed;
			return this;
		}

		public PartialType SetConstructorAccessibility(Accessibility constructorAccessibility)
		{
			ConstructorAccessibility = constructorAccessibility;
			return this;
		}

		/// <summary>
		/// Picks the static or instance list; the attribute only appears if that constructor is
		/// actually generated.
		/// </summary>
		public PartialType AddConstructorSuppressionAttribute(string category, string id, string justification, bool staticConstructor)
		{
			var attributes = (staticConstructor ? cctorAttributes_ : ctorAttributes_);
			attributes.Add(AttributeMember.SuppressMessage(category, id, justification));
			return this;
		}

		public PartialType SetOverrideDefaultStyleKey(bool overrideDefaultStyleKey)
		{
			OverrideDefaultStyleKey = overrideDefaultStyleKey;
			return this;
		}

			/// <summary>
			/// Joins the first segment of the type's namespace to the sub-namespace. For example,
			/// "Root.Controls" with "Extensions" registers "Root.Extensions". A null or empty
			/// setting adds nothing.
			/// </summary>
			private void AddSubNamespace(string subNamespace)
			{
				if (string.IsNullOrEmpty(subNamespace))
				{
					return;
				}

				string rootNamespace = typeNamespace_.Split('.').First();
				TypeRepository.AddNamespace(rootNamespace + "." + subNamespace);
			}

		public PartialType AddNamespace(Type type)
		{
			TypeRepository.AddNamespace(type);
			return this;
		}
		public PartialType AddNamespace(string nmspace)
		{
			TypeRepository.AddNamespace(nmspace);
			return this;
		}
		
		/// <summary>
		/// Text is appended, not replaced, so several callers can target the same point.
		/// </summary>
		public PartialType InsertText(InsertionPoint location, string text)
		{
			if (!insertedText_.ContainsKey(location))
			{
				insertedText_.Add(location, "");
			}
			insertedText_[location] += text;
			return this;
		}

		[Category("Properties")]
		[Description("Gets {0}.")]
		[DisplayName("Constant Property")]
		public PartialType AddConstantProperty<T>(string name, string description, T value, Action<ConstantProperty<T>> configure = null)
		{
			return AddImplementer(new ConstantProperty<T>(this, name, description, value), configure);
		}

		public PartialType AddConstantProperty<T>(string name, T value, Action<ConstantProperty<T>> configure = null)
		{
			// The overloads without a description delegate with a null description.
			return AddConstantProperty(name, (string)null, value, configure);
		}

		[Category("Properties")]
		[Description("Gets {0}.")]
		[DisplayName("Immutable Property")]
		public PartialType AddImmutableProperty<T>(string name, string description, Action<ImmutableProperty<T>> configure = null)
		{
			return AddImplementer(new ImmutableProperty<T>(this, name, description), configure);
		}

		public PartialType AddImmutableProperty<T>(string name, Action<ImmutableProperty<T>> configure = null)
		{
			return AddImmutableProperty(name, (string)null, configure);
		}

		[Category("Properties")]
		[Description("Gets or sets {0}.")]
		[DisplayName("Lazy Property")]
		public PartialType AddLazyProperty<T>(string name, string description, string initializerExpression, Action<LazyProperty<T>> configure = null)
			where T : class
		{
			return AddImplementer(new LazyProperty<T>(this, name, description, initializerExpression), configure);
		}

		public PartialType AddLazyProperty<T>(string name, string initializerExpression, Action<LazyProperty<T>> configure = null)
			where T : class
		{
			return AddLazyProperty(name, (string)null, initializerExpression, configure);
		}

		[Category("Properties")]
		[Description("Gets or sets {0}.")]
		[DisplayName("Mutable Property")]
		public PartialType AddMutableProperty<T>(string name, string description, Action<MutableProperty<T>> configure = null)
		{
			return AddImplementer(new MutableProperty<T>(this, name, description), configure);
		}

		public PartialType AddMutableProperty<T>(string name, Action<MutableProperty<T>> configure = null)
		{
			return AddMutableProperty(name, (string)null, configure);
		}

		[Category("Properties")]
		[Description("Gets [or sets] {0}.")]
		[DisplayName("Dependency Property")]
		public PartialType AddDependencyProperty<T>(string name, string description, Action<NewDependencyProperty<T>> configure = null)
		{
			return AddImplementer(new NewDependencyProperty<T>(this, name, description), configure);
		}

		public PartialType AddDependencyProperty<T>(string name, Action<NewDependencyProperty<T>> configure = null)
		{
			return AddDependencyProperty(name, (string)null, configure);
		}

		[Category("Properties")]
		[DisplayName("Existing Dependency Property")]
		public PartialType AddDependencyProperty<T>(DependencyProperty existingProperty, Action<ExistingDependencyProperty<T>> configure)
		{
			// Wraps an already registered dependency property instead of declaring a new one.
			return AddImplementer(new ExistingDependencyProperty<T>(this, existingProperty), configure);
		}

		public PartialType AddDependencyProperty<T>(DependencyProperty existingProperty)
		{
			// A typed null local selects the public overload; a bare null literal would also match
			// the private overload taking Action<IImplementer>.
			Action<ExistingDependencyProperty<T>> action = null;
			return AddDependencyProperty<T>(existingProperty, action);
		}

		/// <summary>
		/// Adapts an untyped callback to the typed overload; a null callback stays null.
		/// </summary>
		private PartialType AddDependencyProperty<T>(DependencyProperty existingProperty, Action<IImplementer> configure)
		{
			Action<ExistingDependencyProperty<T>> existingDependencyPropertyDelegate = null;
			if (configure != null)
			{
				existingDependencyPropertyDelegate = (p) => { configure(p); };
			}
			return AddDependencyProperty(existingProperty, existingDependencyPropertyDelegate);
		}

		/// <summary>
		/// Bridges to the private generic overload when T is known only at run time. The bridge
		/// finds that overload by reflection, closes it over the property's PropertyType, and
		/// invokes it. Single throws unless exactly one method matches. Exceptions from the call
		/// arrive wrapped by MethodInfo.Invoke.
		/// </summary>
		public PartialType AddDependencyProperty(DependencyProperty existingProperty, Action<IImplementer> configure)
		{
			var method = (
				from m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
				where m.IsGenericMethodDefinition && m.Name == "AddDependencyProperty"
				let parameters = m.GetParameters()
				where parameters.Length == 2 && parameters[0].ParameterType == typeof(DependencyProperty) && parameters[1].ParameterType == typeof(Action<IImplementer>)
				select m
				).Single();
			var genericMethod = method.MakeGenericMethod(existingProperty.PropertyType);
			return (PartialType)genericMethod.Invoke(this, new object[] { existingProperty, configure });
		}

		public PartialType AddDependencyProperty(DependencyProperty existingProperty)
		{
			return AddDependencyProperty(existingProperty, null);
		}

		[Category("Framework")]
		[DisplayName("Metadata Override")]
		public PartialType AddMetadataOverride<T>(DependencyProperty existingProperty, Action<MetadataOverride<T>> configure)
		{
			return AddImplementer(new MetadataOverride<T>(this, existingProperty), configure);
		}

		public PartialType AddMetadataOverride<T>(DependencyProperty existingProperty, T defaultValue)
		{
			// Shortcut that only sets the default value on the override.
			return AddImplementer(new MetadataOverride<T>(this, existingProperty), (o) => { o.SetDefaultValue(defaultValue); });
		}

		[Category("Framework")]
		[Description("Gets {0}.")]
		[DisplayName("Template Part")]
		public PartialType AddTemplatePart<T>(string name, string description, Action<TemplatePart<T>> configure = null)
			where T : class
		{
			return AddImplementer(new TemplatePart<T>(this, name, description), configure);
		}

		public PartialType AddTemplatePart<T>(string name, Action<TemplatePart<T>> configure = null)
			where T : class
		{
			return AddTemplatePart(name, (string)null, configure);
		}

		[Category("Events")]
		[Description("Occurs when {0}.")]
		[DisplayName("Event")]
		public PartialType AddEvent<T>(string name, string description, Action<Event<T>> configure = null)
		{
			return AddImplementer(new Event<T>(this, name, description), configure);
		}
		
		public PartialType AddEvent<T>(string name, Action<Event<T>> configure = null)
		{
			return AddEvent<T>(name, (string)null, configure);
		}

		[Category("Interfaces")]
		[DisplayName("INotifyPropertyChanged")]
		public PartialType ImplementINotifyPropertyChanged(Action<NotifyPropertyChangedInterface> configure = null)
		{
			return AddImplementer(new NotifyPropertyChangedInterface(this), configure);
		}

		[Category("Interfaces")]
		[DisplayName("IEquatable")]
		public PartialType ImplementIEquatable(string[] equatablePropertyNames, Action<EquatableInterface> configure = null)
		{
			var equatableProperties = Implementers.OfType<EquatableInterface.ITarget>();
			if (equatablePropertyNames != null)
			{
				EquatableInterface.ITarget[] equatablePropertiesArray = equatablePropertyNames
					.Join(equatableProperties, name => name, prop => prop.Name, (name, prop) => prop, StringComparer.OrdinalIgnoreCase)
					.ToArray();
				if (equatablePropertiesArray.Length != equatablePropertyNames.Length)
				{
					equatablePropertyNames =
						(from name in equatablePropertyNames
						 where !equatablePropertiesArray.Any(p => name.Equals(p.Name, StringComparison.OrdinalIgnoreCase))
						 select name).ToArray();
					Ensure.Satisfies(false, "Could not find equatable properties for all names: {0}", string.Join(", ", equatablePropertyNames));
				}
				equatableProperties = equatablePropertiesArray;
			}

			foreach (var property in equatableProperties)
			{
				property.Equatable = true;
			}
			return AddImplementer(new EquatableInterface(this), configure);
		}

		/// <summary>
		/// With no arguments this passes an empty array, not null, so no property is marked.
		/// </summary>
		public PartialType ImplementIEquatable(params string[] equatablePropertyNames)
		{
			return ImplementIEquatable(equatablePropertyNames, null);
		}

		[Category("Misc")]
		[DisplayName("Property Name Constants")]
		public PartialType ImplementPropertyNameConstants(Action<PropertyNameConstants> configure = null)
		{
			return AddImplementer(new PropertyNameConstants(this), configure);
		}

		/// <summary>
		/// configure runs before the implementer is appended, so the callback cannot find it in
		/// Implementers yet.
		/// </summary>
		private PartialType AddImplementer<T>(T implementer, Action<T> configure)
			where T : IImplementer
		{
			Ensure.NotNull(implementer);
			if (configure != null)
			{
				configure(implementer);
			}
			implementers_.Add(implementer);
			return this;
		}

		/// <summary>
		/// Tests whether targetType is BaseType or one of its ancestors, not the generated type
		/// itself. A match also registers targetType's namespace, so the IsStyleable and
		/// IsFreezable getters change the repository.
		/// </summary>
		private bool TestType(Type targetType)
		{
			bool result = targetType.IsAssignableFrom(BaseType);
			if (result)
			{
				TypeRepository.AddNamespace(targetType);
			}
			return result;
		}

		public TypeRepository TypeRepository { get { return typeRepository_; } }
		public Type Type { get { return type_; } }

		/// <summary>
		/// The name of the type, for use in member signatures or in doc tags.
		/// </summary>
		/// <seealso cref="AddNamespace(Type)"/>
		public string TypeName { get { return typeName_; } }

		/// <summary>
		/// The name of the type which includes its namespace, for use where type namespaces are not manually added.
		/// </summary>
		/// <seealso cref="TypeName"/>
		/// <seealso cref="AddNamespace(Type)"/>
		public string TypeFullName { get { return typeFullName_; } }

		/// <summary>
		/// The name of the type that should be used as a prefix for members in this type, where it must be explicitly used.
		/// This may include the namespace depending on usage.
		/// </summary>
		public string TypeNamePrefix { get { return (useFullNamePrefix_ ? TypeFullName : TypeName); } }

		public string SimpleTypeName { get { return simpleTypeName_; } }

		public string DocTypeName { get { return docTypeName_; } }

		public string Namespace { get { return typeNamespace_; } }
		/// <summary>
		/// Decided only by the ".Internal" namespace suffix; internal types skip the external
		/// documentation include in constructor docs.
		/// </summary>
		public bool IsInternal { get { return typeNamespace_.EndsWith(".Internal"); } }
		public string Kind { get { return kind_; } }
		public bool IsDerivedType { get { return isDerivedType_; } }
		public Type BaseType { get { return baseType_; } }
		public string BaseTypeName { get { return baseTypeName_; } }
		public string SilverlightBaseTypeName { get { return silverlightBaseTypeName_; } }
		public bool IsStyleable { get { return TestType(typeof(FrameworkElement)) || TestType(typeof(FrameworkContentElement)); } }
		public bool IsFreezable { get { return TestType(typeof(Freezable)); } }
		public bool IsSealed { get; set; }
		public Accessibility ConstructorAccessibility { get; set; }
		public bool OverrideDefaultStyleKey { get; set; }
		public IList<IImplementer> Implementers { get { return implementers_; } }

		/// <summary>
		/// Builds the DefaultStyleKey override first, so its members come before every implementer
		/// member. It reads the non-public static DefaultStyleKeyProperty field from
		/// FrameworkElement or FrameworkContentElement. It sets the generated type as the default
		/// value and applies the override in Silverlight only for Control descendants.
		/// </summary>
		private IList<Member> GetMembers()
		{
			const BindingFlags FindNonPublicFields = (BindingFlags.Static | BindingFlags.NonPublic);

			var members = new List<Member>();
			if (OverrideDefaultStyleKey && IsStyleable)
			{
				var overrideType = TestType(typeof(FrameworkElement)) ? typeof(FrameworkElement) : typeof(FrameworkContentElement);
				var property = (DependencyProperty)overrideType.GetField("DefaultStyleKeyProperty", FindNonPublicFields).GetValue(null);
				var overrideMember = new MetadataOverride<object>(this, property, overrideType);
				overrideMember.SetOverrideInSilverlight(TestType(typeof(System.Windows.Controls.Control)));
				overrideMember.SetDefaultValue(Type);
				overrideMember.Prepare();
				members.AddRange(overrideMember.Members);
			}
			members.AddRange(Implementers.SelectMany(i => i.Members));
			return members;
		}

		/// <summary>
		/// The writer overload starts with a blank line.
		/// </summary>
		public void Run(ICodeWriter writer)
		{
			Run(writer, true);
		}

		/// <summary>
		/// Generates into a buffer without the leading blank line and hands over the text only on
		/// success. On failure the exception escapes before write is called.
		/// </summary>
		public void Run(Action<string> write)
		{
			Ensure.NotNull(write);

			var writer = new StringBuilderCodeWriter();
			Run(writer, false);
			write(writer.ToString());
		}

		/// <summary>
		/// On failure, writes a bare ERROR line and the exception as comment lines into the output,
		/// then rethrows with the original stack trace.
		/// </summary>
		private void Run(ICodeWriter writer, bool includeNewLine)
		{
			Ensure.NotNull(writer);

			try
			{
				if (includeNewLine)
				{
					writer.WriteLine();
				}
				RunCore(writer);
			}
			catch (Exception ex)
			{
				writer.WriteLine("ERROR");
				writer.WriteLine("// Code generation failed:");
				foreach (string line in ex.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None))
				{
					writer.WriteLine("//   " + line);
				}
				throw;
			}
		}

		private void RunCore(ICodeWriter writer)
		{
			// The index loop re-reads Count, so implementers appended during Prepare are prepared
			// too, where a foreach would throw.
			for (int i = 0; i < Implementers.Count; i++)
			{
				var implementer = Implementers[i];
				implementer.Prepare();
			}
			var members = GetMembers();
			// Flags for the extension groups the members use; Freezable is forced for freezable
			// types even if no member reports it.
			var usedGroups = Util.GetUsedExtensions(members);

			if (IsFreezable)
			{
				usedGroups |= Extensions.Freezable;
			}

			if (usedGroups.HasFlag(Extensions.Validation))
			{
				AddSubNamespace(GlobalSettings.ValidationSubNamespace);
			}
			if (usedGroups.HasFlag(Extensions.DependencyProperties))
			{
				AddSubNamespace(GlobalSettings.DependencyPropertySubNamespace);
			}
			if (usedGroups.HasFlag(Extensions.Freezable))
			{
				AddSubNamespace(GlobalSettings.FreezableSubNamespace);
			}

			// Built before the usings are written, because building it resolves base-constructor
			// parameter types through the TypeRepository.
			var groupOrganizer = new PartialTypeMembers(this, members);

			WriteUsingDeclarations(writer);
			writer.WriteLine("namespace {0}", Namespace);
			using (Enclose.Braces(writer))
			{
				writer.WriteLine();
				// Emits a Silverlight-only alias so the base type name resolves to the mapped type
				// there.
				if (!string.IsNullOrEmpty(SilverlightBaseTypeName))
				{
					writer.WriteLineUnindented("#if {0}", CompilationSymbol.Silverlight.Symbol);
					writer.WriteLine("using {0} = {1};", BaseTypeName, SilverlightBaseTypeName);
					writer.WriteLineUnindented("#endif");
					writer.WriteLine();
				}
				WriteAttributes(writer, members);

				WriteInsertion(writer, InsertionPoint.BeforeTypeDeclaration);
				// Write rather than WriteLine, so the base type and interfaces continue on the
				// same line.
				writer.Write("partial {0} {1}", Kind, TypeName);
				WriteInterfaceDeclarations(writer, members);
				WriteInsertion(writer, InsertionPoint.AfterTypeDeclaration);
				writer.WriteLine();
				using (Enclose.Braces(writer))
				{
					WriteInsertion(writer, InsertionPoint.Body);
					groupOrganizer.Write(writer);
				}
				writer.WriteLine();
			}
		}

		private void WriteInsertion(ICodeWriter writer, InsertionPoint location)
		{
			string value;
			if (insertedText_.TryGetValue(location, out value))
			{
				writer.Write(value);
			}
		}

		/// <summary>
		/// Drops each namespace that prefixes the type's own namespace as a string, sorts the rest,
		/// and lists System namespaces first. Within each group, aliases containing '=' sort last
		/// through the "Z" prefix. For example, {"Root", "Root.Util", "X = Root.Y",
		/// "System.Windows"} under "Root.Controls" gives System.Windows, Root.Util, then X =
		/// Root.Y.
		/// </summary>
		private void WriteUsingDeclarations(ICodeWriter writer)
		{
			var usedNamespaces =
				from n in TypeRepository.UsedNamespaces
				where !Namespace.StartsWith(n)
				orderby (n.Contains('=') ? "Z" + n : n)
				group n by n.StartsWith("System") into g
				orderby (g.Key ? 0 : 1)
				from n in g
				select n;
			foreach (string namespaceUsedByType in usedNamespaces)
			{
				writer.WriteLine("using {0};", namespaceUsedByType);
			}
			WriteInsertion(writer, InsertionPoint.Usings);
			writer.WriteLine();
			writer.WriteLine();
		}

		/// <summary>
		/// Only AttributeMember items are written here, above the type declaration;
		/// PartialTypeMembers skips them.
		/// </summary>
		private static void WriteAttributes(ICodeWriter writer, IEnumerable<Member> members)
		{
			var attributes = members.OfType<AttributeMember>().ToArray();
			if (attributes.Any())
			{
				Member.WriteMembers(writer, attributes);
			}
		}

		/// <summary>
		/// Writes " :" and the base name when the header has a base or unconditional interfaces,
		/// with a trailing comma if unconditional interfaces follow. The separator callback writes
		/// a comma and line break for each non-negative index. The group callback, for a later
		/// group or a first group with nothing unconditional before it, writes an indented "," once
		/// a colon exists and ":" otherwise. A first group that follows unconditional entries just
		/// gets a line break.
		/// </summary>
		private void WriteInterfaceDeclarations(ICodeWriter writer, IEnumerable<Member> members)
		{
			var interfaces = members.OfType<InheritanceMember>().ToArray();
			if (IsDerivedType || interfaces.Any())
			{
				bool hasUnconditionalInheritors = interfaces.Any(i => i.Condition.IsUnconditional);
				bool preceded = IsDerivedType || hasUnconditionalInheritors;
				if (preceded)
				{
					writer.Write(" :");
					if (IsDerivedType)
					{
						writer.Write(" " + BaseTypeName + (hasUnconditionalInheritors ? "," : ""));
					}
				}
				Member.WriteConditionalMembers(writer, interfaces,
					(i, last) => {
						if (i >= 0)
						{
							writer.Write(",");
							writer.WriteLine();
						}
					},
					(groups, i) =>
					{
						if (i > 0 || (i == 0 && !hasUnconditionalInheritors))
						{
							writer.WriteLine("    {0}", (i > 0 || preceded) ? "," : ":");
						}
						else if (i == 0)
						{
							writer.WriteLine();
						}
					}
				);
			}
		}

			/// <summary>
			/// Buckets members by kind, and the bucket order sets the order in which they are
			/// written.
			/// </summary>
			private sealed class PartialTypeMembers
			{
				private readonly PartialType Parent;
				private readonly List<Member>[] Lists;
				/// <summary>
				/// Unsupported is -1, so the real buckets index from 0 and Count equals their
				/// number, five.
				/// </summary>
				private enum MemberId
				{
					Unsupported = -1,
					Field,
					Initializer,
					Accessor,
					Method,
					Group,
					Count
				}

				public PartialTypeMembers(PartialType parent, IEnumerable<Member> members)
				{
					Parent = parent;
					Lists = Enumerable.Range(0, (int)MemberId.Count).Select(_ => new List<Member>()).ToArray();
					PopulateLists(members);
				}

				/// <summary>
				/// Empty buckets are skipped, and the output starts and ends with a blank line.
				/// </summary>
				public void Write(ICodeWriter writer)
				{
					// Once a bucket has been written, each further one is led by blank lines.
					bool hasWrittenList = false;
					writer.WriteLine();
					foreach (var list in Lists)
					{
						if (list.Any())
						{
							if (hasWrittenList)
							{
								writer.WriteLine();
								writer.WriteLine();
							}
							else
							{
								hasWrittenList = true;
							}
							Member.WriteMembers(writer, list);
						}
					}
					writer.WriteLine();
				}

				/// <summary>
				/// Resolves the type name through the parent's repository, so base-constructor
				/// parameters use the names registered there.
				/// </summary>
				private ParameterMember CreateParameter(string name, Type type, string description)
				{
					string typeName = Parent.TypeRepository.GetTypeName(type);
					return new ParameterMember(name, typeName);
				}

				/// <summary>
				/// Compares by Name rather than by reference: an item is dropped when any excluded
				/// item shares its name.
				/// </summary>
				private static InitializationMember[] FilterInitializers(IEnumerable<InitializationMember> source, IEnumerable<InitializationMember> exclude)
				{
					return (
						from sourceItem in source
						where !exclude.Any(excludedItem => sourceItem.Name == excludedItem.Name)
						select sourceItem
						).ToArray();
				}

				/// <summary>
				/// Builds the summary phrase from base parameter names followed by initializer
				/// values. The final separator is " and " when its index is 1 and ", and "
				/// otherwise. The doc key is SimpleTypeName followed by the parameters' doc type
				/// names, comma-joined in parentheses.
				/// </summary>
				private void AddParameters(MethodMember constructor, bool isFullConstructor, IEnumerable<ParameterMember> baseParameters, IEnumerable<InitializationMember> parameters)
				{
					string group = Util.Join(baseParameters.Select(p => p.Name).Concat(parameters.Select(p => p.Value)),
						(i, last) => last ? (i == 1 ? " and " : ", and ") : ", ",
						(i, p) => (i == 0 ? " with the specified " : "") + p
						);
					string type = Parent.TypeName;
					string docType = Parent.DocTypeName;
					string docMethodType = Parent.SimpleTypeName + "(" + Util.Join(baseParameters.Select(p => Doc.GetDocTypeName(p.Type)).Concat(parameters.Select(p => Doc.GetDocTypeName(p.Type))),
						",") + ")";
					constructor.Doc = new Doc(docMethodType, type, docType)
						.AddSummary("Initializes a new instance of the %see:type% {0}{1}.", Parent.Type.IsClass ? "class" : "struct", group);
					// Constructors that forward base parameters use an include tag when an
					// external prefix is set and the type is not internal. Otherwise they inherit
					// documentation.
					if (baseParameters.Any())
					{
						if (GlobalSettings.ExternalDocumentationPrefix != null && !Parent.IsInternal)
						{
							constructor.Doc.UseIncludeTag();
						}
						else
						{
							constructor.Doc.InheritFrom = "";
						}

						foreach (ParameterMember baseParameter in baseParameters)
						{
							constructor.Parameters.Add(baseParameter);
						}
					}
					// Guards are documented as exceptions on every constructor. Guard code goes
					// only into the full constructor, because the shorter one chains to it through
					// this(...).
					foreach (var field in parameters)
					{
						constructor.Parameters.Add(new ParameterMember(field.Value, field.Type) { Doc = field.Doc });
						constructor.Doc.AddExceptions(field.Guards);
						if (isFullConstructor)
						{
							constructor.Body.AddGuards(field.Guards);
						}
					}
				}

				/// <summary>
				/// Sorts initializers four ways. Instance ones with a parameter value go to
				/// initFromParam and other instance ones to initInstance. Static ones for
				/// OnApplyTemplate go to initTemplate, and other static ones to initType. Every
				/// other supported member goes straight to its bucket.
				/// </summary>
				private void PopulateLists(IEnumerable<Member> members)
				{
					var initType = new List<InitializationMember>();
					var initFromParam = new List<InitializationMember>();
					var initInstance = new List<InitializationMember>();
					var initTemplate = new List<InitializationMember>();
					foreach (var member in members)
					{
						var memberId = GetMemberId(member);
						if (memberId == MemberId.Unsupported)
						{
							continue;
						}
						if (memberId == MemberId.Initializer)
						{
							var initializer = (InitializationMember)member;
							var listToAddInitializerTo =
								(initializer.IsInstance
									? (initializer.IsParameterValue
										? initFromParam
										: initInstance
										)
									: (initializer.IsOnApplyTemplate
										? initTemplate
										: initType
										)
									);
							listToAddInitializerTo.Add(initializer);
						}
						else
						{
							Lists[(int)memberId].Add(member);
						}
					}

					// Generated constructors and methods go into the Initializer bucket, which is
					// written after fields and before accessors.
					var methods = Lists[(int)MemberId.Initializer];
					var initializerMethods = new List<Member>();
					if (initType.Any())
					{
						// The static constructor runs the static initializers, then calls the
						// InitializeType hook through TypeNamePrefix.
						var body = new BlockMember(".cctor", w =>
						{
							Member.WriteMembers(w, initType);
							w.WriteLine();
							w.WriteLine(Parent.TypeNamePrefix + ".InitializeType();");
						});
						var cctor = new MethodMember(Parent.SimpleTypeName, "", body) { Modifiers = "static" };
						cctor.AddAttributes(Parent.cctorAttributes_);
						// The code-analysis suppression for inline static initialization is added
						// only for classes.
						if (Parent.Type.IsClass)
						{
							cctor.Attributes.Add(AttributeMember.SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", "AUTOGEN: Initializes static members."));
						}
						methods.Add(cctor);
						initializerMethods.Add(new MethodMember("InitializeType", "void", null) { Modifiers = "static" });
					}
					if (initFromParam.Any() || initInstance.Any())
					{
						string constructorModifier = Util.Lowercase(Parent.ConstructorAccessibility.ToString());
						var baseParameters = new ParameterMember[0];
						// The base constructor with the most parameters, public or not, is chosen;
						// ties keep reflection order. Its parameters lead the generated signature
						// and are passed to base.
						var baseConstructors = Parent.BaseType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).OrderByDescending(c => c.GetParameters().Length);
						if (baseConstructors.Any())
						{
							baseParameters = MethodMember.GetParameters(baseConstructors.First(), CreateParameter).ToArray();
						}

						// initOnlyFromValue holds instance initializers with no same-named
						// parameter initializer, and initFromValue holds parameter initializers
						// that also have an instance one. For example, parameters {A,B} and
						// instances {B,C} give {C} and {B}.
						var initOnlyFromValue = FilterInitializers(initInstance, initFromParam);
						var initFromValue = FilterInitializers(initFromParam, initInstance);
						// Class types with any instance initializer always get this constructor,
						// even with no parameters.
						bool hasParameterizedConstructor = initFromParam.Any() || baseParameters.Any() || (initInstance.Any() && Parent.Type.IsClass); // Forcing constructors for class types (despite no parameters).
						// Requires at least one parameter initializer with no same-named instance
						// initializer. Structs also need a remaining parameter, so no explicit
						// parameterless struct constructor is emitted. For example, parameters
						// {A,B} and instances {B} give 1 ≠ 2, so it is emitted.
						bool hasDefaultConstructor = (initFromValue.Length != initFromParam.Count) && (Parent.Type.IsClass || initFromValue.Any());
						Doc mainConstructorDoc = null;
						if (hasParameterizedConstructor)
						{
							string fullBaseConstructorArguments = Util.Join(baseParameters, ", ", (i, baseParam) => baseParam.Name);
							// With base parameters the block name holds the ": base(...)" line,
							// and WriteName is enabled only then.
							string fullConstructorSignature = (baseParameters.Any() ? "    : base(" + fullBaseConstructorArguments + ")" : ".ctor");
							var body = new BlockMember(fullConstructorSignature, w =>
							{
								// Parameter assignments run first, then instance-only values, then
								// the InitializeInstance hook, with blank lines between non-empty
								// groups.
								if (initFromParam.Any())
								{
									Member.WriteMembers(w, initFromParam);
									if (initOnlyFromValue.Any())
									{
										w.WriteLine();
									}
								}

								if (initOnlyFromValue.Any())
								{
									Member.WriteMembers(w, initOnlyFromValue);
								}
								w.WriteLine();
								w.WriteLine("this.InitializeInstance();");
							}){ WriteName = baseParameters.Any() };
							var constructorMethod = new MethodMember(Parent.SimpleTypeName, "", body) { Modifiers = constructorModifier };
							// Parameters that also have an instance initializer come first, then
							// the remaining parameter initializers.
							var parameters = initFromValue.Concat(initFromParam.Except(initFromValue));
							AddParameters(constructorMethod, true, baseParameters, parameters);

							constructorMethod.AddAttributes(Parent.ctorAttributes_);
							mainConstructorDoc = constructorMethod.Doc;
							methods.Add(constructorMethod);
							initializerMethods.Add(new MethodMember("InitializeInstance", "void", null));
						}
						if (hasDefaultConstructor)
						{
							// The shorter constructor forwards the base parameter names, then its
							// own values, to the full constructor through this(...).
							var initFromValueSubset = FilterInitializers(initInstance, initOnlyFromValue);
							string baseConstructorArguments = Util.Join(baseParameters, ", ", (i, baseParam) => baseParam.Name);
							string thisConstructorArguments = Util.Join(initFromValue.Concat(initFromValueSubset), ", ", (i, init) => init.Value);
							string constructorSignature = baseConstructorArguments + (baseConstructorArguments.Length > 0 && thisConstructorArguments.Length > 0 ? ", " : "") + thisConstructorArguments;
							string defaultConstructorSignature = "    : this(" + constructorSignature + ")";
							var body = new BlockMember(defaultConstructorSignature, "") { WriteName = true };
							var constructorMethod = new MethodMember(Parent.SimpleTypeName, "", body) { Modifiers = constructorModifier };
							AddParameters(constructorMethod, false, baseParameters, initFromValue);
							// Makes this constructor's documentation depend on the full
							// constructor's.
							if (mainConstructorDoc != null)
							{
								constructorMethod.DocDependencies.Add(mainConstructorDoc);
							}
							methods.Add(constructorMethod);
						}
					}
					if (initTemplate.Any())
					{
						// Calls base first, then the template-part initializers separated by blank
						// lines, then the InitializeTemplateParts hook.
						var body = new BlockMember("OnApplyTemplate", w =>
						{
							w.WriteLine("base.{0}();", "OnApplyTemplate");
							w.WriteLine();
							Member.WriteMembers(w, initTemplate, (i, last) => { w.WriteLine(); });
							w.WriteLine();
							w.WriteLine("this.{0}();", "InitializeTemplateParts");
						});
						var method = new MethodMember("OnApplyTemplate", "void", body)
						{
							Doc = new Doc(Parent.DocTypeName, Parent.TypeName, Parent.DocTypeName)
							{
								InheritFrom = "System.Windows.FrameworkElement.OnApplyTemplate",
							},
							Modifiers = "public override"
						};
						methods.Add(method);

						initializerMethods.Add(new MethodMember("InitializeTemplateParts", "void", null));
					}

					// Bodiless hook declarations go after all generated methods, in the order
					// InitializeType, InitializeInstance, InitializeTemplateParts for those that
					// apply.
					methods.AddRange(initializerMethods);
				}

				/// <summary>
				/// The first matching type test wins. Attribute and inheritance members return
				/// Unsupported because the parent writes them itself, and any other kind throws.
				/// </summary>
				private static MemberId GetMemberId(Member member)
				{
					if (member is FieldMember)
					{
						return MemberId.Field;
					}
					if (member is InitializationMember)
					{
						return MemberId.Initializer;
					}
					if (member is AccessorMember)
					{
						return MemberId.Accessor;
					}
					if (member is MethodMember)
					{
						return MemberId.Method;
					}
					if (member is MemberGroup)
					{
						return MemberId.Group;
					}
					if (member is AttributeMember || member is InheritanceMember)
					{
						return MemberId.Unsupported;
					}
					throw new InvalidOperationException("Unexpected member: " + member);
				}
			}
	}
}
