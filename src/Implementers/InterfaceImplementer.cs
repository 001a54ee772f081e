using System.Collections.Generic;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Base class that may be used by implementers that provide implementations of interfaces.</summary>
	/// <typeparam name="T">The interface the implementer provides an implementation for.</typeparam>
	public abstract class InterfaceImplementer<T> : Implementer<T> {
		/// <summary>Initializes a new instance of the <see cref="InterfaceImplementer&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent.</param>
		/// <param name="name">The name.</param>
		protected InterfaceImplementer(PartialType parent, string name)
			: base(parent, name, XmlDocumentation.GetSummary(typeof(T))) {
		}

		/// <summary>Initializes a new instance of the <see cref="InterfaceImplementer&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent.</param>
		protected InterfaceImplementer(PartialType parent)
			: this(parent, parent.TypeRepository.GetTypeName(typeof(T))) {
		}

		/// <summary>Gets the members implemented by the interface.</summary>
		protected abstract IEnumerable<Member> InterfaceMembers { get; }

		protected virtual bool CreateGroup { get { return true; } }

		/// <remarks>The default implementation returns the member's own interface to implement.</remarks>
		protected virtual IEnumerable<InheritanceMember> ImplementedInterfaces {
			get {
				// By default this inherits the interface by this implementer's member name.
				yield return new InheritanceMember(MemberName);
			}
		}

		protected override bool EnsureDescription { get { return false; } }

		protected sealed override IEnumerable<Member> GetMembers() {
			// Inheritance members come before the interface members. WriteMembers reorders them by
			// kind anyway.
			foreach (var type in ImplementedInterfaces) {
				yield return type;
			}

			// The group is created even when CreateGroup is false, but it is yielded only if
			// CreateGroup is true.
			var group = new MemberGroup(MemberName + " Members");
			foreach (var member in InterfaceMembers) {
				if (CreateGroup)
					group.Members.Add(member);
				else
					yield return member;
			}

			if (CreateGroup)
				yield return group;
		}
	}
}
