using System;

namespace Boilen.Primitives.Members {
	/// <summary>Abstract base class for member writers which have a specific type.</summary>
	/// <remarks>Typed members are members which explicitly specify a type within the C# output. The name of this type is exposed via the <see cref="Type"/> property.</remarks>
	public abstract class TypedMember : Member {
		private readonly string type_;

		/// <summary>Gets the name of the member's type.</summary>
		public string Type { get { return type_; } }

		protected TypedMember(string name, string type, bool isTypeRequired)
			: base(name) {
			// When a type is not required, null is stored as an empty string, so Type is never
			// null.
			if (isTypeRequired)
				Ensure.NotNullOrEmpty(type);
			type_ = type ?? "";
		}
	}
}
