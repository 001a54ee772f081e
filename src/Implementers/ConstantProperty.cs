using System.Collections.Generic;
using System.Linq;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Implements a get-only property that returns a constant value.</summary>
	/// <typeparam name="T">The type of the property.</typeparam>
	public sealed class ConstantProperty<T> : AccessorImplementer<T> {
		internal const string DescriptionFormat = "Gets {0}.";

		private readonly string value_;

		/// <summary>Initializes a new instance of the <see cref="ConstantProperty&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="name">The name of the property.</param>
		/// <param name="description">The description of the property.</param>
		/// <param name="value">The value the property returns.</param>
		public ConstantProperty(PartialType parent, string name, string description, T value)
			: base(parent, name, description) {
			value_ = Parent.TypeRepository.GetValueString(value);
		}

		/// <summary>Gets the value as generated code writes it.</summary>
		public string Value { get { return value_; } }

		/// <summary>A constant property stores its value in no field.</summary>
		public override string FieldName { get { return null; } }

		protected override string FieldNamePrefix { get { return null; } }

		protected override IEnumerable<FieldMember> Fields { get { return Enumerable.Empty<FieldMember>(); } }

		protected override IEnumerable<InitializationMember> Initializers { get { return Enumerable.Empty<InitializationMember>(); } }

		protected override AccessorMember Accessor {
			get {
				return new AccessorMember(AccessorName, TypeName) {
					Doc = CreateDoc().AddSummary(DescriptionFormat, Description),
					Modifiers = AccessorModifiers,
					ObserveMember = CreateAccessorBlock("get", "return " + Value + ";")
				};
			}
		}
	}
}
