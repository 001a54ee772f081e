using System;
using System.Collections.Generic;
using System.Windows;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Implements what a <see cref="Freezable"/> type needs: <c>CreateInstanceCore</c> for WPF and, for
	/// Silverlight, where <see cref="Freezable"/> stands for <see cref="DependencyObject"/>, the members that the
	/// generated dependency property shims call.</summary>
	public sealed class FreezableImplementer : Implementer<Freezable> {
		/// <summary>Describes a property of a freezable type.</summary>
		public interface ITarget : IImplementer {
			/// <summary>Gets a value indicating whether the property's value is itself freezable.</summary>
			bool Freezable { get; }

			/// <summary>Gets the name of the property.</summary>
			string PropertyName { get; }

			/// <summary>Prepares this target for code generation.</summary>
			void Prepare(FreezableImplementer implementer);
		}

		private const string IsFrozenFieldName = "_IsFrozen_SL";

		/// <summary>Initializes a new instance of the <see cref="FreezableImplementer"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		public FreezableImplementer(PartialType parent)
			: base(parent, "Freezable", null) {
		}

		/// <summary>Gets or sets a value indicating whether the Silverlight members are declared, which is the
		/// case when the base type is <see cref="Freezable"/> itself.</summary>
		public bool DeclareMembers { get; set; }

		protected override bool EnsureDescription { get { return false; } }

		public override void Prepare() {
			base.Prepare();
			PrepareTargets<ITarget>(t => t.Prepare(this));
		}

		protected override IEnumerable<Member> GetMembers() {
			if (!Parent.Type.IsAbstract) {
				yield return new MethodMember("CreateInstanceCore", TypeName, new BlockMember("CreateInstanceCore", w => w.WriteLine("return new {0}();", Parent.TypeName))) {
					Doc = new Doc(Parent.DocTypeName, Parent.TypeName, Parent.DocTypeName) { InheritFrom = "" },
					Modifiers = "protected override",
					Condition = CompilationSymbol.NotSilverlight
				};
			}

			if (DeclareMembers) {
				var group = new MemberGroup("Freezable Members") { Condition = CompilationSymbol.Silverlight };
				string boolTypeName = Parent.TypeRepository.GetTypeName(typeof(bool));
				string eventHandlerTypeName = Parent.TypeRepository.GetTypeName(typeof(EventHandler));
				group.Members.Add(new FieldMember(IsFrozenFieldName, boolTypeName));
				group.Members.Add(new AccessorMember("IsFrozen", boolTypeName) {
					Doc = CreateDoc("IsFrozen").AddSummary("Gets a value that indicates whether the object is modifiable."),
					ObserveMember = new BlockMember("get", "return this." + IsFrozenFieldName + ";") { WriteName = true }
				});
				group.Members.Add(new FieldMember("Changed", eventHandlerTypeName) {
					Doc = CreateDoc("Changed").AddSummary("Occurs when the object or an object that it contains is modified."),
					Modifiers = "public event"
				});
				group.Members.Add(new MethodMember("Freeze", "void", new BlockMember("Freeze", w => {
					foreach (string propertyName in GetTargetData<ITarget, string>(t => t.Freezable, t => t.PropertyName))
						w.WriteLine("this.{0}.SafeFreeze();", propertyName);
					w.WriteLine("this.{0} = true;", IsFrozenFieldName);
				})) {
					Doc = CreateDoc("Freeze").AddSummary("Makes the object and its freezable properties unmodifiable.")
				});
				group.Members.Add(new MethodMember("OnSubpropertyChanged", "void", new BlockMember("OnSubpropertyChanged", w => {
					w.WriteLine("{0} handler = this.Changed;", eventHandlerTypeName);
					w.WriteLine("if (handler != null)");
					using (Enclose.Braces(w))
						w.WriteLine("handler(this, {0}.Empty);", Parent.TypeRepository.GetTypeName(typeof(EventArgs)));
				})) {
					Doc = CreateDoc("OnSubpropertyChanged").AddSummary("Raises the %see:Changed% event."),
					Modifiers = "protected"
				});
				yield return group;
			}
		}
	}
}
