namespace Boilen.Primitives.Implementers {
	/// <summary>Base class of implementers of a property stored in a field of its own.</summary>
	/// <typeparam name="T">The type of the property.</typeparam>
	public abstract class Property<T> : ValueAccessor<T>, EquatableInterface.ITarget {
		/// <summary>Initializes a new instance of the <see cref="Property&lt;T&gt;"/> class.</summary>
		protected Property(PartialType parent, string name, string description)
			: base(parent, name, description) {
		}

		/// <summary>Gets or sets a value indicating whether the property takes part in equality checks.</summary>
		public bool Equatable { get; set; }

		/// <summary>Gets the name of the field that stores the value.</summary>
		public string PropertyName { get { return FieldName; } }

		/// <summary>Nothing to record: the property is compared through its field.</summary>
		void EquatableInterface.ITarget.Prepare(EquatableInterface implementer) { }
	}
}
