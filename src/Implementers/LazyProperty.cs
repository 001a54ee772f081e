using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Implements a mutable property whose value is created on first read.</summary>
	/// <typeparam name="T">The type of the property.</typeparam>
	public sealed class LazyProperty<T> : MutableProperty<T>
		where T : class {
		private readonly string initializerExpression_;

		/// <summary>Initializes a new instance of the <see cref="LazyProperty&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="name">The name of the property.</param>
		/// <param name="description">The description of the property.</param>
		/// <param name="initializerExpression">The expression that creates the value.</param>
		public LazyProperty(PartialType parent, string name, string description, string initializerExpression)
			: base(parent, name, description) {
			Ensure.NotNullOrEmpty(initializerExpression);
			initializerExpression_ = initializerExpression;
		}

		/// <summary>Gets the expression that creates the value.</summary>
		public string InitializerExpression { get { return initializerExpression_; } }

		protected override AccessorMember Accessor {
			get {
				AccessorMember accessor = base.Accessor;
				// The getter creates the value while the field is still null, then returns it.
				accessor.ObserveMember.PreContent = w => {
					w.WriteLine("if (this.{0} == null)", FieldName);
					using (Enclose.Braces(w))
						w.WriteLine("this.{0} = {1};", FieldName, InitializerExpression);
				};
				return accessor;
			}
		}
	}
}
