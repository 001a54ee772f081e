using System;
using System.Collections.Generic;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Implements an existing dependency property on another owner: <c>AddOwner</c> for WPF and a
	/// registration of its own for Silverlight, which has no <c>AddOwner</c>.</summary>
	/// <typeparam name="T">The type of the property.</typeparam>
	public sealed class ExistingDependencyProperty<T> : DependencyProperty<T> {
		private readonly System.Windows.DependencyProperty existingProperty_;

		/// <summary>Initializes a new instance of the <see cref="ExistingDependencyProperty&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="existingProperty">The property to add the parent type as an owner of.</param>
		public ExistingDependencyProperty(PartialType parent, System.Windows.DependencyProperty existingProperty)
			: base(parent, existingProperty.Name, null) {
			existingProperty_ = existingProperty;
			FromExistingProperty = true;
		}

		protected override bool EnsureDescription { get { return false; } }

		/// <summary>Refuses: <c>AddOwner</c> takes no validation callback.</summary>
		public override DependencyProperty<T> SetValidate(Validate validate) {
			throw new InvalidOperationException("An existing dependency property cannot be validated: AddOwner takes no validation callback.");
		}

		/// <summary>Refuses: <c>AddOwner</c> takes no validation callback.</summary>
		public override DependencyProperty<T> SetValidate(string validateHandler) {
			return SetValidate(Validate.Custom);
		}

		protected override IEnumerable<InitializationMember> Initializers {
			get {
				string existingField = Parent.TypeRepository.GetTypeName(existingProperty_.OwnerType) + "." + existingProperty_.Name + MemberKind;
				yield return CreateRegistration(FieldName, existingField + ".AddOwner", new[] { "typeof(" + Parent.TypeName + ")" },
					false, CompilationSymbol.NotSilverlight.Append(Condition));
				yield return CreateRegistration(FieldName, FieldTypeName + ".Register", RegistrationArguments,
					true, CompilationSymbol.Silverlight.Append(Condition));
			}
		}
	}
}
