using System.Collections.Generic;
using System.Linq;

namespace Boilen.Primitives.Members {
	/// <summary>Abstract base class for members that are followed by helper members, such as partial method
	/// declarations, callback shims and flag fields.</summary>
	public abstract class HelpedMember : ModifiedTypedMember {
		private readonly List<Member> helpers_ = new List<Member>();

		/// <summary>Gets the helpers written after the member, a blank line between.</summary>
		public IList<Member> Helpers { get { return helpers_; } }

		public override Extensions UsedExtensions {
			get { return Util.GetUsedExtensions(Helpers) | Util.GetUsedExtensions(Attributes); }
		}

		/// <summary>Creates a new member whose type is required.</summary>
		protected HelpedMember(string name, string type, string defaultModifiers)
			: base(name, type, defaultModifiers) {
		}

		/// <summary>Creates a new member.</summary>
		protected HelpedMember(string name, string type, bool isTypeRequired, string defaultModifiers)
			: base(name, type, isTypeRequired, defaultModifiers) {
		}

		protected override void PostWrite(ICodeWriter writer) {
			base.PostWrite(writer);
			if (Helpers.Any()) {
				writer.WriteLine();
				WriteMembers(writer, Helpers);
			}
		}
	}
}
