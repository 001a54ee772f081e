using System.Collections.Generic;
using System.Linq;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Implements a new dependency property, registered in the type initializer.</summary>
	/// <typeparam name="T">The type of the property.</typeparam>
	public sealed class NewDependencyProperty<T> : DependencyProperty<T> {
		/// <summary>Initializes a new instance of the <see cref="NewDependencyProperty&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="name">The name of the property.</param>
		/// <param name="description">The description of the property.</param>
		public NewDependencyProperty(PartialType parent, string name, string description)
			: base(parent, name, description) {
		}

		protected override IEnumerable<InitializationMember> Initializers {
			get {
				// Silverlight registers neither read-only properties nor the options and shims of
				// WPF, so it then gets a registration of its own.
				bool silverlightRequired = IsSilverlightInitializerRequired;
				yield return CreateRegistration(false, silverlightRequired ? CompilationSymbol.NotSilverlight.Append(Condition) : CompilationSymbol.None);
				if (silverlightRequired)
					yield return CreateRegistration(true, CompilationSymbol.Silverlight.Append(Condition));

				// A new instance as a read-only default would be shared by every owner, so each
				// instance gets its own through the key.
				foreach (var defaultValue in DefaultValues.Where(d => InitializeDefaultValueInConstructor(d.Value))) {
					yield return new InitializationMember(FieldName, w => w.Write("this.SetValue({0}, {1})", DependencyPropertyUpdateName, defaultValue.Value)) {
						WriteVariableAssignment = false,
						Condition = defaultValue.Key.Append(Condition)
					};
				}
			}
		}

		private InitializationMember CreateRegistration(bool silverlight, CompilationSymbol condition) {
			bool readOnlyKey = IsReadOnly && !silverlight;
			string method = FieldTypeName + ".Register" + (Attached ? "Attached" : "") + (readOnlyKey ? "ReadOnly" : "");
			var registration = CreateRegistration(DependencyPropertyKeyFieldName, method, RegistrationArguments, silverlight, condition);
			if (IsReadOnly) {
				registration.DependentInitializer = new InitializationMember(FieldName, DependencyPropertyUpdateName + (readOnlyKey ? ".DependencyProperty" : "")) {
					MemberScope = Parent.TypeNamePrefix
				};
			}
			return registration;
		}
	}
}
