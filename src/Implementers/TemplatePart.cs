using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Implements a named part of a control template: the type attribute, a field looked up in
	/// <see cref="FrameworkElement.OnApplyTemplate"/> and a get-only property.</summary>
	/// <typeparam name="T">The type of the part.</typeparam>
	public sealed class TemplatePart<T> : AccessorImplementer<T>
		where T : class {
		internal const string DescriptionFormat = "Gets {0}.";

		/// <summary>Initializes a new instance of the <see cref="TemplatePart&lt;T&gt;"/> class, private by default.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="name">The name of the part, without the PART_ prefix.</param>
		/// <param name="description">The description of the part.</param>
		public TemplatePart(PartialType parent, string name, string description)
			: base(parent, name, description) {
			Accessibility = Accessibility.Private;
		}

		/// <summary>Gets the name of the part in the template, e.g. PART_Track.</summary>
		public string PartName { get { return "PART_" + MemberName; } }

		protected override string FieldNamePrefix { get { return "_"; } }

		protected override IEnumerable<InitializationMember> Initializers {
			get {
				string lookup = string.Format("this.GetTemplateChild({0}) as {1}", TypeRepository.EscapeString(PartName), TypeName);
				yield return new InitializationMember(FieldName, lookup) {
					MemberScope = InitializationMember.OnApplyTemplateMemberScope
				};
			}
		}

		protected override AccessorMember Accessor {
			get {
				return new AccessorMember(AccessorName, TypeName) {
					Doc = Description == null && !EnsureDescription ? null : CreateDoc().AddSummary(DescriptionFormat, Description),
					Modifiers = AccessorModifiers,
					ObserveMember = CreateAccessorBlock("get", "return this." + FieldName + ";")
				};
			}
		}

		protected override IEnumerable<Member> GetMembers() {
			var attribute = AttributeMember.Custom(Parent.TypeRepository.GetTypeName(typeof(TemplatePartAttribute)));
			attribute.NamedArguments["Name"] = TypeRepository.EscapeString(PartName);
			attribute.NamedArguments["Type"] = string.Format("typeof({0})", TypeName);
			return base.GetMembers().Concat(new Member[] { attribute });
		}
	}
}
