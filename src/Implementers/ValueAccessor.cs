using System.Collections.Generic;

namespace Boilen.Primitives.Implementers {
	/// <summary>Base class of implementers of a property that holds a value with default values.</summary>
	/// <typeparam name="T">The type of the value.</typeparam>
	public abstract class ValueAccessor<T> : AccessorImplementer<T> {
		private readonly Dictionary<CompilationSymbol, string> defaultValues_ = new Dictionary<CompilationSymbol, string>();

		/// <summary>Initializes a new instance of the <see cref="ValueAccessor&lt;T&gt;"/> class.</summary>
		protected ValueAccessor(PartialType parent, string name, string description)
			: base(parent, name, description) {
		}

		/// <summary>Gets the default values, as C# expressions, by the condition under which each applies.</summary>
		protected IDictionary<CompilationSymbol, string> DefaultValues { get { return defaultValues_; } }

		/// <summary>Gets the name of the observing accessor.</summary>
		protected string ObserveAccessorName { get { return "get"; } }

		/// <summary>Gets the name of the updating accessor.</summary>
		protected string UpdateAccessorName { get { return "set"; } }

		/// <summary>Gets the kind of member, the suffix of identifier fields.</summary>
		protected string MemberKind { get { return "Property"; } }

		/// <summary>Gets the name of the coerce action, e.g. CoerceWidth.</summary>
		protected string CoerceAction { get { return "Coerce" + AccessorName; } }

		/// <summary>Gets the name of the changing action, e.g. WidthChanging.</summary>
		protected string ChangingAction { get { return GetActionName("Changing"); } }

		/// <summary>Gets the name of the changed action, e.g. WidthChanged.</summary>
		protected string ChangedAction { get { return GetActionName("Changed"); } }

		/// <summary>Gets the name of the validation action, e.g. IsValidWidth.</summary>
		protected string ValidateAction { get { return "IsValid" + AccessorName; } }

		/// <summary>Gets the prefix of the field that stores the value.</summary>
		protected string PropertyFieldNamePrefix { get { return "_"; } }

		protected override string FieldNamePrefix { get { return PropertyFieldNamePrefix; } }

		/// <summary>Sets the default value.</summary>
		/// <param name="value">The default value.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public ValueAccessor<T> SetDefaultValue(T value) {
			return SetDefaultValue(value, CompilationSymbol.None);
		}

		/// <summary>Sets the default value under a condition.</summary>
		/// <param name="value">The default value.</param>
		/// <param name="condition">The condition under which the default applies.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public ValueAccessor<T> SetDefaultValue(T value, CompilationSymbol condition) {
			DefaultValues[condition] = Parent.TypeRepository.GetValueString(value, condition.Equals(CompilationSymbol.Silverlight));
			return this;
		}
	}
}
