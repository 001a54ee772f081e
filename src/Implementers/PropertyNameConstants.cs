using System.Collections.Generic;
using System.Linq;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Declares a constant with the name of each target property, e.g. <c>WidthPropertyName</c>.</summary>
	public sealed class PropertyNameConstants : Implementer<string> {
		/// <summary>Describes a property that may get a name constant.</summary>
		public interface ITarget : IImplementer {
			/// <summary>Gets a value indicating whether a constant should be created.</summary>
			bool ShouldCreateConstant { get; }

			/// <summary>Gets the name of the property.</summary>
			string PropertyName { get; }

			/// <summary>Gets the accessibility keyword of the constant.</summary>
			string Accessibility { get; }

			/// <summary>Prepares this target for code generation.</summary>
			void Prepare(PropertyNameConstants implementer);
		}

		/// <summary>The suffix that turns a property name into the name of its constant.</summary>
		internal const string NameSuffix = "PropertyName";

		/// <summary>Initializes a new instance of the <see cref="PropertyNameConstants"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		public PropertyNameConstants(PartialType parent)
			: base(parent, "PropertyNameConstants", null) {
		}

		protected override bool EnsureDescription { get { return false; } }

		public override void Prepare() {
			base.Prepare();
			PrepareTargets<ITarget>(t => t.Prepare(this));
		}

		protected override IEnumerable<Member> GetMembers() {
			var group = new MemberGroup("Property Name Constants");
			foreach (var target in GetTargetData<ITarget, ITarget>(t => t.ShouldCreateConstant, t => t)) {
				string name = target.PropertyName + NameSuffix;
				group.Members.Add(new ConstantMember(name, TypeName, TypeRepository.EscapeString(target.PropertyName)) {
					Doc = CreateDoc(name).AddSummary("The name of the {0} property.", "%see:" + target.PropertyName + "%"),
					Modifiers = target.Accessibility + " const"
				});
			}
			if (group.Members.Any())
				yield return group;
		}
	}
}
