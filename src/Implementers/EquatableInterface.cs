#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using Boilen.Primitives.Members;

#endregion

namespace Boilen.Primitives.Implementers {
	/// <summary>
	/// Implementer that adds support for checking the equivalence of arbitrary instances.
	/// </summary>
	public sealed class EquatableInterface : InterfaceImplementer<IEquatable<object>> {
		/// <summary>
		/// Defines a type which can participate in equality checks.
		/// </summary>
		public interface ITarget : IImplementer {
			/// <summary>
			/// Gets or sets a value indicating whether this target instance can be checked for equality.
			/// </summary>
			bool Equatable {get; set;}

			/// <summary>
			/// Gets the name of the property, field, or parameter that stores the value,
			/// or null if the target has no underlying value to check.
			/// </summary>
			string PropertyName {get;}

			/// <summary>
			/// Notifies the target instance that the implementer is ready to prepare because
			/// all dependent properties and members have been set.
			/// </summary>
			void Prepare(EquatableInterface implementer);
		}

		#region Static Fields and Constants

		/// <summary>
		/// The interface type implemented by this implementer.
		/// </summary>
		static readonly Type InterfaceType = typeof(IEquatable<object>);

		#endregion

		#region Fields and Constructors

		private readonly bool isBaseEquatable_;

		/// <summary>
		/// Initializes a new instance of the EquatableInterface class.
		/// </summary>
		/// <param name="parent">The partial class to which the Interface should be added.</param>
		public EquatableInterface(PartialType parent)
			: base(parent, parent.TypeRepository.GetTypeName(InterfaceType).Replace("<object>", "<" + parent.TypeName + ">")) {
			// The namespace of EqualityComparer is registered because the generated comparisons
			// and operators refer to EqualityComparer<T>.
			Parent.TypeRepository.AddNamespace(typeof(EqualityComparer<>));
			Type baseType = Parent.BaseType;

			// This detects any IEquatable<> on the base type, whatever its type argument is, and
			// that result decides whether generated code chains to base.
			isBaseEquatable_ =
				baseType.GetInterfaces()
					.Where(i => i.IsGenericType)
					.Select(i => i.GetGenericTypeDefinition())
					.Contains(typeof(IEquatable<>));

			// Operators are written by default only when the base is not equatable.
			ImplementOperators = !isBaseEquatable_;
			EqualsImplementation = Implementation.Auto;
			GetHashCodeImplementation = Implementation.Auto;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets a value indicating whether to implement the == and != operator members.
		/// </summary>
		public bool ImplementOperators {get; set;}

		/// <summary>
		/// Gets or sets which parts of the Equals member to implement.
		/// </summary>
		public Implementation EqualsImplementation {get; set;}

		/// <summary>
		/// Gets or sets which parts of the GetHashCode member to implement.
		/// </summary>
		public Implementation GetHashCodeImplementation {get; set;}

		/// <summary>
		/// Gets or sets a value indicating whether to verify the equivalence of the exact types of the left and right values.
		/// </summary>
		public bool VerifyExactType {get; set;}

		/// <summary>
		/// Gets or sets a delegate that receives the parameter and a value that indicates
		/// whether the format is for the Equals method (true) or the GetHashCode method (false),
		/// and returns a custom format string to use for writing the comparison, or null to
		/// use the pre-defined format string.
		/// </summary>
		public Func<EquatableInterface.ITarget, bool, string> FormatSelector {get; set;}

		/// <summary>
		/// Gets a collection of <see cref="Member" />s that should always be present.
		/// </summary>
		protected override IEnumerable<Member> InterfaceMembers {
			get {
				IEnumerable<ITarget> equatableProperties = GetTargetData<ITarget, ITarget>(t => t.Equatable, t => t);
				// Unless Custom is set, at least one equatable target has to exist, or else the
				// generated Equals would contain no comparisons.
				Ensure.Satisfies(EqualsImplementation.HasFlag(Implementation.Custom) || equatableProperties.Any(),
					"No equatable properties found.");

				yield return CreateInterfaceEqualsMethod(equatableProperties);
				if (ImplementOperators) {
					yield return CreateOperatorMethod(true);
					yield return CreateOperatorMethod(false);
				}
				if (EqualsImplementation != Implementation.None) {
					// An equatable base takes an Equals overload on the base type that forwards
					// here, and otherwise object.Equals is overridden.
					if (isBaseEquatable_) {
						yield return CreateInterfaceEqualsOverride();
					} else {
						yield return CreateObjectEqualsOverride();
					}
				}
				if (GetHashCodeImplementation != Implementation.None) {
					yield return CreateObjectGetHashCodeOverride(equatableProperties);
				}
			}
		}

		#endregion

		#region Event Handlers and Overridden Methods

		/// <summary>
		/// Allows the implementer to prepare itself for writing.
		/// </summary>
		public override void Prepare() {
			bool isDependencyObject = typeof(DependencyObject).IsAssignableFrom(Parent.Type);
			// Equality on DependencyObject types is refused before any preparation runs.
			Ensure.Satisfies(!isDependencyObject, "Cannot implement IEquatable<T> on type derived from DependencyObject.");
			base.Prepare();
			// Targets are prepared only after the base implementer has prepared, so everything
			// they depend on is already set.
			PrepareTargets<ITarget>(t => t.Prepare(this));
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sets a value indicating whether to implement the == and != operator members.
		/// </summary>
		/// <param name="implementOperators">true to implement the members, or false to not.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		[DefaultValue("<none>")]
		public EquatableInterface SetImplementOperators(bool implementOperators) {
			ImplementOperators = implementOperators;
			return this;
		}

		/// <summary>
		/// Sets which parts of the Equals member to implement.
		/// </summary>
		/// <param name="equalsImplementation">Which parts of the Equals member to implement.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		[DefaultValue("Auto,Custom,AutoAndCustom")]
		public EquatableInterface SetEqualsImplementation(Implementation equalsImplementation) {
			EqualsImplementation = equalsImplementation;
			return this;
		}

		/// <summary>
		/// Sets which parts of the GetHashCode member to implement.
		/// </summary>
		/// <param name="getHashCodeImplementation">Which parts of the GetHashCode member to implement.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		[DefaultValue("Auto,Custom,AutoAndCustom")]
		public EquatableInterface SetGetHashCodeImplementation(Implementation getHashCodeImplementation) {
			GetHashCodeImplementation = getHashCodeImplementation;
			return this;
		}

		/// <summary>
		/// Sets a value indicating whether to confirm that the types of the left and right values are identical.
		/// </summary>
		/// <param name="verifyExactType">
		/// true to compare the types of the left and right values, or false to compare only the equivalence of each
		/// individual property value specified.
		/// </param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public EquatableInterface SetVerifyExactType(bool verifyExactType) {
			VerifyExactType = verifyExactType;
			return this;
		}

		/// <summary>
		/// Sets the format selector.
		/// </summary>
		/// <param name="formatSelector">
		/// A delegate that receives the parameter and a value that indicates whether the format is for the Equals
		/// method (true) or the GetHashCode method (false), and returns a custom format string to use for writing
		/// the comparison, or null to use the pre-defined format string.
		/// </param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public EquatableInterface SetFormatSelector(Func<ITarget, bool, string> formatSelector) {
			FormatSelector = formatSelector;
			return this;
		}
		#endregion

		#region Non-Public Methods

		/// <summary>
		/// Creates a <see cref="MethodMember" /> with the given signature.
		/// </summary>
		MethodMember CreateMethod(string name, string returnType, BlockMember body, XElement existingDoc, string additionalModifiers,
			params ParameterMember[] parameters) {
			MethodMember method = new MethodMember(name, returnType, body) {
				Doc = CreateDoc(),
			}.AddParameters(parameters);

			if (existingDoc == null) {
				// An empty InheritFrom is set when no reflected documentation is found, so that
				// the generated docs still reference the inherited member.
				method.Doc.InheritFrom = "";
			} else {
				method.Doc.AddDocElements(XmlDocumentation.FilterElements(existingDoc, "param", "exception"));
			}

			if (!String.IsNullOrEmpty(additionalModifiers)) {
				method.Modifiers = method.Modifiers + " " + additionalModifiers;
			}

			return method;
		}

		/// <summary>
		/// Creates a <see cref="MethodMember" /> that implements the <see cref="IEquatable{T}.Equals(T)" /> interface method.
		/// </summary>
		MethodMember CreateInterfaceEqualsMethod(IEnumerable<ITarget> equatableProperties) {
			TypeRepository tr = Parent.TypeRepository;
			MethodInfo equalsMethod = InterfaceType.GetGenericTypeDefinition().GetMethod("Equals");
			ParameterMember parameter = MethodMember.GetParameters(equalsMethod, CreateParameter).Single();
			string parameterName = parameter.Name;
			string methodName = equalsMethod.Name;
			string returnType = tr.GetTypeName(equalsMethod.ReturnType);

			Func<ITarget, bool, string> formatSelector = FormatSelector ?? ((p, e) => null);
			BlockMember body = new BlockMember(methodName, w => {
				w.Write("return ");
				using (Enclose.Indent(w)) {
					// Value types cannot be null, so for them the null check is left out. With an
					// equatable base the null check is also left out here, and the comparison
					// begins with base.Equals instead.
					if (isBaseEquatable_) {
						w.WriteLine("base.Equals({0})", parameterName);
						w.Write("&& ");
					} else if (!Parent.Type.IsValueType) {
						w.WriteLine("!object.ReferenceEquals({0}, null)", parameterName);
						w.Write("&& ");
					}

					// Struct types are exact, so the runtime type check is emitted only for
					// reference types.
					if (VerifyExactType && !Parent.Type.IsValueType) {
						w.WriteLine("this.GetType() == {0}.GetType()", parameterName);
						w.Write("&& ");
					}

					IEnumerable<ITarget> targets = GetTargets(equatableProperties, EqualsImplementation);
					Util.Iterate(targets,
						(i, last) => {
							w.WriteLine();
							w.Write("&& ");
						},
						(i, p) => {
							// A null target stands for the custom hook that GetTargets appends,
							// and it becomes a call to EqualsCore.
							if (p == null) {
								w.Write("this.EqualsCore({0})", parameterName);
							} else {
								// The format arguments are {0} for the parameter, {1} for the
								// property and {2} for its type, and a custom format has to use
								// these same indexes.
								string format = formatSelector(p, true) ?? "EqualityComparer<{2}>.Default.Equals(this.{1}, {0}.{1})";
								w.Write(format, parameterName, p.PropertyName, p.TypeName);
							}
						});
					w.WriteLine(";");
				}
			});
			// Equals is virtual only when the type is unsealed and no Custom hook is used.
			string modifiers = Parent.IsSealed || EqualsImplementation.HasFlag(Implementation.Custom) ? null : "virtual";
			var docElement = XmlDocumentation.GetDocMember(equalsMethod);
			return CreateMethod(methodName, returnType, body, docElement, modifiers, parameter);
		}

		/// <summary>
		/// Creates a <see cref="MethodMember" /> that overrides the base type's <see cref="IEquatable{T}.Equals(T)" /> method.
		/// </summary>
		MethodMember CreateInterfaceEqualsOverride() {
			TypeRepository tr = Parent.TypeRepository;
			string castTypeName = Parent.BaseTypeName;
			MethodInfo baseEqualsMethod = InterfaceType.GetGenericTypeDefinition().GetMethod("Equals");
			ParameterMember parameter = MethodMember.GetParameters(baseEqualsMethod,
				(name, type, description) => new ParameterMember(name, castTypeName)).Single();
			string parameterName = parameter.Name;
			string methodName = baseEqualsMethod.Name;
			string returnType = tr.GetTypeName(baseEqualsMethod.ReturnType);
			BlockMember body = new BlockMember(methodName, w => {
				// An argument of a different derived type becomes null after the "as" cast, and
				// then falls to the null check in the typed Equals.
				w.WriteLine("return this.Equals({0} as {1});", parameterName, Parent.TypeName);
			});
			var method = CreateMethod(methodName, returnType, body, null, "override", parameter);
			method.Attributes.Add(AttributeMember.EditorBrowsableNever);
			return method;
		}

		/// <summary>
		/// Creates a <see cref="MethodMember" /> that implements the == or != operator.
		/// </summary>
		MethodMember CreateOperatorMethod(bool isEqualityOperator) {
			string name = "operator " + (isEqualityOperator ? "==" : "!=");
			string valueDescription = isEqualityOperator ? "the same value" : "different values";
			string nullable = Parent.Type.IsValueType ? "" : " or null";
			ParameterMember parameter1 = new ParameterMember("left", Parent.TypeName);
			ParameterMember parameter2 = new ParameterMember("right", Parent.TypeName);
			string argumentString = parameter1.Name + ", " + parameter2.Name;
			// The operators defer to EqualityComparer<T>.Default, which handles null operands
			// before it calls the typed Equals.
			BlockMember body = new BlockMember(name, w => w.WriteLine("return {0}EqualityComparer<{2}>.Default.Equals({1});",
				isEqualityOperator ? "" : "!", argumentString, Parent.TypeName));
			return new MethodMember(name, "bool", body) {
				Doc = CreateDoc()
					.AddSummary("Determines whether two specified {0} objects have {1}.", "%see:parent_type%", valueDescription)
					.AddReturns("true if the value of %paramref:left% is the same as the value of %paramref:right%; otherwise, false.")
					.AddParam(parameter1.Name, "A {0} object{1}.", "%see:parent_type%", nullable)
					.AddParam(parameter2.Name, "A {0} object{1}.", "%see:parent_type%", nullable),
				Modifiers = "public static",
				Parameters = {parameter1, parameter2},
			};
		}

		/// <summary>
		/// Creates a <see cref="MethodMember" /> that overrides the <see cref="object.Equals(object)" /> method.
		/// </summary>
		MethodMember CreateObjectEqualsOverride() {
			MethodInfo originalEqualsMethod = typeof(object).GetMethod("Equals", new[] {typeof(object)});
			ParameterMember parameter = MethodMember.GetParameters(originalEqualsMethod, CreateParameter).Single();
			string parameterName = parameter.Name;
			string castTypeName = Parent.TypeName;
			string methodName = originalEqualsMethod.Name;
			string returnType = Parent.TypeRepository.GetTypeName(originalEqualsMethod.ReturnType);

			BlockMember body = new BlockMember(methodName, w => {
				if (Parent.Type.IsValueType) {
					w.WriteLine("return {0} is {1}", parameterName, castTypeName);
					using (Enclose.Indent(w)) {
						w.WriteLine("&& this.Equals(({1}){0});", parameterName, castTypeName);
					}
				} else {
					w.WriteLine("return this.Equals({0} as {1});", parameterName, castTypeName);
				}
			});
			// For reference types the override is sealed so that subclasses keep to the typed
			// Equals. Value types are implicitly sealed, so the keyword is not allowed there.
			string modifiers = (Parent.Type.IsValueType ? "" : "sealed ") + "override";
			var docElement = XmlDocumentation.GetDocMember(originalEqualsMethod);
			return CreateMethod(methodName, returnType, body, docElement, modifiers, parameter);
		}

		/// <summary>
		/// Creates a <see cref="MethodMember" /> that overrides the <see cref="object.GetHashCode()" /> method.
		/// </summary>
		MethodMember CreateObjectGetHashCodeOverride(IEnumerable<ITarget> equatableProperties) {
			MethodInfo originalGetHashCodeMethod = typeof(object).GetMethod("GetHashCode", Type.EmptyTypes);
			string methodName = originalGetHashCodeMethod.Name;
			string returnType = Parent.TypeRepository.GetTypeName(originalGetHashCodeMethod.ReturnType);

			Func<ITarget, bool, string> formatSelector = FormatSelector ?? ((p, e) => null);
			BlockMember body = new BlockMember(methodName, w => {
				IEnumerable<ITarget> targets = GetTargets(equatableProperties, GetHashCodeImplementation).ToArray();
				w.Write(returnType + " hash = ");
				if (isBaseEquatable_) {
					w.WriteLine("base.GetHashCode();");
					if (targets.Any())
						w.Write("hash = ");
				} else if (!targets.Any()) {
					// Without terms every object hashes alike, which agrees with any Equals.
					w.WriteLine("0;");
				}

				Util.Iterate(targets,
					(i, last) => {
						w.Write("hash = ");
					},
					(i, p) => {
						// Each term after the first is mixed in as hash*33 xor term, since
						// (h<<5)+h is h*33. With an equatable base, the first property is mixed
						// with the base hash too.
						if (isBaseEquatable_ || i > 0) {
							w.Write("((hash << 5) + hash) ^ ");
						}
						if (p == null) {
							w.Write("this.GetHashCodeCore()");
						} else {
							string format = formatSelector(p, false) ?? "EqualityComparer<{1}>.Default.GetHashCode(this.{0})";
							w.Write(format, p.PropertyName, p.TypeName);
						}
						w.WriteLine(";");
					});
				w.WriteLine("return hash;");
			});
			// GetHashCode is sealed only for reference types that use the Custom hook.
			string modifiers = (Parent.Type.IsValueType || !GetHashCodeImplementation.HasFlag(Implementation.Custom) ? "" : "sealed ") + "override";
			var docElement = XmlDocumentation.GetDocMember(originalGetHashCodeMethod);
			return CreateMethod(methodName, returnType, body, docElement, modifiers);
		}

		/// <summary>
		/// Gets the collection of targets, conditionally including the custom target if applicable.
		/// </summary>
		static IEnumerable<ITarget> GetTargets(IEnumerable<ITarget> equatableProperties, Implementation implementation) {
			List<ITarget> list = new List<ITarget>();
			if (implementation.HasFlag(Implementation.Auto)) {
				list.AddRange(equatableProperties);
			}
			if (implementation.HasFlag(Implementation.Custom)) {
				// A null entry marks where the custom EqualsCore or GetHashCodeCore call goes, and
				// it always comes after the automatic properties.
				list.Add(null);
			}
			return list;
		}

		#endregion
	}
}
