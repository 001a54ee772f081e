using System.Collections.Generic;

namespace Boilen.Primitives.Members {
	/// <summary>Abstract base class for typed members that are written with modifiers and attributes.</summary>
	public abstract class ModifiedTypedMember : TypedMember {
		private readonly List<AttributeMember> attributes_ = new List<AttributeMember>();

		/// <summary>Gets or sets the modifiers written before the member's type, e.g. <c>public static</c>.</summary>
		public string Modifiers { get; set; }

		/// <summary>Gets the attributes written after the documentation and before the member's code.</summary>
		public IList<AttributeMember> Attributes { get { return attributes_; } }

		/// <summary>Creates a new member whose type is required.</summary>
		protected ModifiedTypedMember(string name, string type, string defaultModifiers)
			: this(name, type, true, defaultModifiers) {
		}

		/// <summary>Creates a new member.</summary>
		protected ModifiedTypedMember(string name, string type, bool isTypeRequired, string defaultModifiers)
			: base(name, type, isTypeRequired) {
			Modifiers = defaultModifiers;
		}

		/// <summary>Adds attributes to the member.</summary>
		/// <param name="attributes">The attributes to add.</param>
		/// <returns>The same member.</returns>
		public ModifiedTypedMember AddAttributes(IEnumerable<AttributeMember> attributes) {
			attributes_.AddRange(attributes);
			return this;
		}

		protected override void PreWrite(ICodeWriter writer) {
			base.PreWrite(writer);
			WriteMembers(writer, Attributes);
		}
	}
}
