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
				// the desktop framework, so it then gets a registration of its own.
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
			DependencyPropertyMetadata metadata = BuildRegistrationArguments(silverlight);
			bool readOnlyKey = IsReadOnly && !silverlight;
			string method = FieldTypeName + ".Register" + (Attached ? "Attached" : "") + (readOnlyKey ? "ReadOnly" : "");
			var arguments = new[] { TypeRepository.EscapeString(AccessorName), "typeof(" + TypeName + ")", "typeof(" + Parent.TypeName + ")" };

			var registration = new InitializationMember(DependencyPropertyKeyFieldName, w => WriteCall(w, method, arguments, metadata)) {
				MemberScope = Parent.TypeNamePrefix,
				ReferencedExtensions = metadata.UsedExtensions,
				Condition = condition
			};
			if (IsReadOnly) {
				registration.DependentInitializer = new InitializationMember(FieldName, DependencyPropertyUpdateName + (readOnlyKey ? ".DependencyProperty" : "")) {
					MemberScope = Parent.TypeNamePrefix
				};
			}
			return registration;
		}

		/// <summary>Writes a call whose arguments stand one to a line, the metadata last.</summary>
		internal static void WriteCall(ICodeWriter writer, string method, IEnumerable<string> arguments, DependencyPropertyMetadata metadata) {
			writer.Write(method);
			using (Enclose.Parenthesis(writer))
			using (Enclose.NewLine(writer))
			using (Enclose.Indent(writer)) {
				foreach (string argument in arguments)
					writer.WriteLine(argument + ",");
				metadata.Write(writer);
			}
		}
	}
}
