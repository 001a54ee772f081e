using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Base class that may be used by implementers to provide common functionality.</summary>
	/// <typeparam name="T">The type that the implementer provides functionality for.</typeparam>
	public abstract class Implementer<T> : IImplementer {
		private readonly PartialType parent_;
		private readonly string name_;
		private readonly string typeName_;
		private readonly string description_;
		private readonly Doc.ReplacementsDictionary replacements_ = new Doc.ReplacementsDictionary();

		private Member[] members_;

		/// <summary>Gets the parent (since 3.5).</summary>
		public PartialType Parent { get { return parent_; } }

		/// <summary>Gets the name (since 3.5).</summary>
		public string Name { get { return name_; } }

		/// <summary>Gets the member name (since 3.5).</summary>
		public string MemberName { get { return Util.Capitalize(Name); } }

		/// <summary>Gets the type of (since 3.5).</summary>
		public Type Type { get { return typeof(T); } }

		public string TypeName { get { return typeName_; } }

		public string Description { get { return description_; } }

		public IEnumerable<Member> Members {
			get {
				// Members incompatible with the implementer's condition are dropped; unconditional members take on the implementer's condition.
				if (members_ == null)
					members_ = (from m in GetMembers() where Condition.Compatible(m.Condition) select m.Condition.IsUnconditional ? m.SetCondition(Condition) : m).ToArray();
				return members_.AsEnumerable();
			}
		}

		public Doc.ReplacementsDictionary Replacements { get { return replacements_; } }

		public CompilationSymbol Condition { get; set; }

		/// <summary>
		/// Internal types skip the description check in Prepare.
		/// </summary>
		protected virtual bool EnsureDescription { get { return !Parent.IsInternal; } }

		/// <summary>Initializes a new instance of the <see cref="Implementer&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent.</param>
		/// <param name="name">The name.</param>
		/// <param name="description">The description.</param>
		protected Implementer(PartialType parent, string name, string description) {
			Ensure.NotNull(parent);
			Ensure.NotNullOrEmpty(name);

			parent_ = parent;
			// For example, the name "Value" is stored as "value", and MemberName capitalizes it
			// back for generated identifiers.
			name_ = Util.Lowercase(name);	// Names are lowercase to prevent strange capitalizations
			// A trailing period is removed, so "The Value." becomes "the value".
			description_ = description == null ? null : Util.Lowercase(description).TrimEnd('.');
			typeName_ = Parent.TypeRepository.GetTypeName(typeof(T));
		}

		public virtual void Prepare() {
			if (EnsureDescription) {
				// For public types, exactly one documentation source is allowed: an inline
				// description or an external documentation prefix, never both and never neither.
				if (GlobalSettings.ExternalDocumentationPrefix != null && !String.IsNullOrEmpty(description_))
					throw new InvalidOperationException("Description on " + MemberName + " member on public type cannot be used when specifying external documentation.");
				if (GlobalSettings.ExternalDocumentationPrefix == null && String.IsNullOrEmpty(description_))
					throw new InvalidOperationException("Description on " + MemberName + " member must be specified when not using external documentation.");
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public Implementer<T> SetCondition(CompilationSymbol condition) {
			Condition = condition;
			return this;
		}

		public Implementer<T> SetCondition(string condition) {
			Condition = new CompilationSymbol(condition, false);
			return this;
		}

		/// <param name="fullyQualifiedName">Name of the fully qualified.</param>
		/// <returns>A Doc instance.</returns>
		protected Doc CreateDoc(string fullyQualifiedName = null) {
			return new Doc(fullyQualifiedName ?? MemberName, Name, TypeName, Parent.TypeName).AddReplacements(Replacements);
		}

		/// <param name="name">The name.</param>
		/// <param name="type">The type.</param>
		/// <param name="description">The description.</param>
		/// <returns>A ParameterMember instance.</returns>
		protected ParameterMember CreateParameter(string name, Type type, string description) {
			// A generic parameter type is written as the parent's type name.
			string typeName = type.IsGenericParameter ? Parent.TypeName : Parent.TypeRepository.GetTypeName(type);
			return CreateParameter(name, typeName, description);
		}

		/// <param name="name">The name.</param>
		/// <param name="typeName">Name of the type.</param>
		/// <param name="description">The description.</param>
		/// <returns>A ParameterMember instance.</returns>
		protected ParameterMember CreateParameter(string name, string typeName, string description) {
			return new ParameterMember(name, typeName) {Doc = CreateDoc().AddParam(name, description)};
		}

		/// <param name="target">The target.</param>
		/// <param name="creator">The creator.</param>
		/// <returns>The method result.</returns>
		protected TImplementer RequireImplementer<TImplementer>(CompilationSymbol target, Action<Action<TImplementer>> creator) where TImplementer : class, IImplementer {
			Ensure.NotNull(creator);

			TImplementer[] candidates = Parent.Implementers.OfType<TImplementer>().ToArray();
			// Prefers an existing implementer whose condition already covers the target.
			TImplementer found = candidates.FirstOrDefault(i => i.Condition.Covers(target));
			if (found != null)
				return found;

			var implementer = candidates.FirstOrDefault();
			if (implementer != null) {
				// If no implementer covers the target, the first candidate's condition is widened
				// to include it instead of creating a second implementer.
				implementer.Condition = CompilationSymbol.Combine(implementer.Condition, target);
			} else {
				// The creator is expected to call the callback. If it never does, null is
				// returned.
				creator(i => {
					implementer = i;
					implementer.Condition = target;
				});
			}
			return implementer;
		}

		/// <param name="prepare">The prepare.</param>
		protected void PrepareTargets<TTarget>(Action<TTarget> prepare) {
			Ensure.NotNull(prepare);

			var targets = Parent.Implementers.OfType<TTarget>();
			foreach (var target in targets) {
				prepare(target);
			}
		}

		/// <param name="filter">The filter.</param>
		/// <param name="getData">The get data.</param>
		/// <returns>An IEnumerable&lt;TData&gt; value.</returns>
		protected IEnumerable<TData> GetTargetData<TTarget, TData>(Func<TTarget, bool> filter, Func<TTarget, TData> getData) {
			Ensure.NotNull(filter, getData);

			var targets = Parent.Implementers.OfType<TTarget>();
			return targets.Where(filter).Select(getData);
		}

		// Creates the member contents
		/// <summary>Retrieves the contents of the implementer.</summary>
		/// <returns>An IEnumerable containing member structures.</returns>
		protected abstract IEnumerable<Member> GetMembers();
	}
}
