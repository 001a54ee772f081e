using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Boilen.Primitives.Members {
	/// <summary>
	/// Abstract base class for member writers.
	/// </summary>
	/// <remarks><para>Members are collected in <see cref="PartialType"/> and later written to the generated source file or to the output stream for the partial type
	/// (depending on whether prototype-only mode is enabled). Members can be preceded by documentation (usually created below the <c>Boilen.Primitives.Members</c> namespace)
	/// and can be surrounded by a preprocessor directive through the <see cref="SetCondition()"/> method.</para>
	/// <para>Every member may require zero or more <see cref="Extensions"/> to be available when using the partial type. These dependencies are specified through the <see
	/// cref="UsedExtensions"/> property.</para></remarks>
	public abstract class Member : IWritable {
		/// <summary>A member that generates no output. Usually used as a placeholder for error situations where generating proper code is not feasible.</summary>
		/// <remarks>This member generates no output, not even empty lines, so it is safe to include it when output would not be perfect. This member usually effectively gets
		/// discarded upon discovery.</remarks>
		public static readonly Member Empty = new EmptyMember();

		// Member that writes no output
		private sealed class EmptyMember : Member {
			/// <summary>
			/// The name only has to pass the base constructor's non-empty check; the member is
			/// dropped by WriteMembers before it could be written.
			/// </summary>
			public EmptyMember()
				: base("<empty>") {
			}

			public override Extensions UsedExtensions { get { return Extensions.None; } }

			protected override void WriteCore(ICodeWriter writer) {
			}
		}

		// Name of the member; this information is used to order and group members in the generated code
		private readonly string name_;

		// Documentation information
		private Doc doc_;

		/// <summary>Gets the <see cref="Extensions"/> used by this member.</summary>
		public abstract Extensions UsedExtensions { get; }

		/// <summary>Gets the name of the member used to order and group output.</summary>
		public string Name { get { return name_; } }

		/// <summary>Gets or sets the <see cref="Doc"/> that will be written before this member when using <see cref="Write()"/>.</summary>
		public Doc Doc {
			get { return doc_; }
			set {
				// Equals is the static object.Equals, so a null old or new value is handled and
				// setting an equal value does not raise OnDocChanged.
				if (!Equals(doc_, value)) {
					doc_ = value;
					OnDocChanged();
				}
			}
		}

		/// <summary>Gets or sets an optional condition that will be wrapped around this member in generated code.</summary>
		public CompilationSymbol Condition { get; set; }

		/// <summary>Gets or sets a value indicating whether a space should follow the member.</summary>
		/// <value><see langword="true" /> if a space should follow the member, otherwise <see langword="false" />.</value>
		public bool SpaceOutput { get; set; }

		/// <summary>Gets a value indicating whether documentation should be generated inline with the member instead of externally.</summary>
		/// <value><see langword="true" /> if documentation will be generated inline with the member, <see langword="false" /> if it will be generated separately.</value>
		public virtual bool InlineDoc { get { return true; } }

		/// <summary>Creates a new member instance.</summary>
		/// <param name="name">Name of the member used to order and group output.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name" /> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentException"><paramref name="name" /> is an empty string.</exception>
		protected Member(string name) {
			Ensure.NotNullOrEmpty(name);

			name_ = name;
		}

		/// <summary>Enforces that this member is only written when the specified condition is seen.</summary>
		/// <param name="condition">The condition that will be enforced on the member.</param>
		/// <returns>The same member using condition enforcements.</returns>
		public Member SetCondition(CompilationSymbol condition) {
			Condition = condition;
			return this;
		}

		/// <summary>Writes the member and related information, such as the documentation and C# preprocessor directives, to the specified writer.</summary>
		/// <param name="writer">The writer where output will be written to.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer" /> is <see langword="null" />.</exception>
		public void Write(ICodeWriter writer) {
			Ensure.NotNull(writer);

			// Order matters: documentation first, then the PreWrite/PostWrite hooks around the
			// body, so overrides can wrap the code without splitting it from its doc comment.
			WriteDoc(writer);
			PreWrite(writer);
			WriteCore(writer);
			PostWrite(writer);
		}

		/// <summary>Writes the documentation of the member, if <see cref="InlineDoc"/> is <see langword="true" /> and there is any documentation attached.</summary>
		/// <param name="writer">The writer where output will be written to.</param>
		/// <remarks>Override this method to completely customize writing the documentation, such as preventing it from being written or writing the same documentation written by a
		/// different member instance.</remarks>
		protected virtual void WriteDoc(ICodeWriter writer) {
			// When InlineDoc is false the documentation is expected to be written elsewhere, for
			// example by WriteMemberDocumentation.
			if (InlineDoc && Doc != null)
				Doc.Write(writer);
		}

		/// <summary>Steps before writing out the code of the member and its content.</summary>
		/// <param name="writer">The writer where output will be written to.</param>
		protected virtual void PreWrite(ICodeWriter writer) {}

		/// <summary>Steps after writing out the code of the member and its content.</summary>
		/// <param name="writer">The writer where output will be written to.</param>
		protected virtual void PostWrite(ICodeWriter writer) {}

		/// <summary>Writes out the code of the member and its content.</summary>
		/// <param name="writer">The writer where output will be written to.</param>
		protected abstract void WriteCore(ICodeWriter writer);

		/// <summary>Called when the <see cref="Doc"/> property is changed and any additional work should be performed.</summary>
		protected virtual void OnDocChanged() {}

		/// <summary>Writes a collection of members to the specified writer, handling output spacing.</summary>
		/// <typeparam name="T">The specific type of member to write.</typeparam>
		/// <param name="writer">The writer where output will be written to.</param>
		/// <param name="members">The collection to write.</param>
		/// <param name="separate">Optional delegate to handle writing of spacing between items in the generated output. However, the proper spacing output should be determined by
		/// this method and the full member structure regardless. The delegate may be used to customize further output, such as writing empty lines or extra spacing between member
		/// groups.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer" /> and/or <paramref name="members" /> parameters are <see langword="null" />.</exception>
		public static void WriteMembers<T>(ICodeWriter writer, IEnumerable<T> members, Action<int, bool> separate) where T : Member {
			Ensure.NotNull(writer, members);

			// Members are bucketed by kind: constants 0, fields 1, accessors 2, methods 3, groups
			// 4, anything else 5. EmptyMember gets -1 and is filtered out, so placeholders never
			// reach the output.
			IGrouping<int, T>[] prioritized = members.GroupBy(m => m is EmptyMember ? -1 : m is ConstantMember ? 0 : m is FieldMember ? 1 : m is AccessorMember ? 2 : m is MethodMember ? 3 : m is MemberGroup ? 4 : 5).Where(g => g.Key >= 0).OrderBy(g => g.Key).ToArray();	// Also gets rid of empty members
			IEnumerable<T> ordered = prioritized.SelectMany(g => g);
			// The lambdas are evaluated lazily, so this enumerates the grouped members once more
			// in group order.
			CompilationSymbol[] conditionals = ordered.Select(m => m.Condition).ToArray();
			// With no members this is the default struct value, and the Equals check below then
			// decides whether the shared-condition path runs.
			CompilationSymbol firstCondition = conditionals.FirstOrDefault();
			// When every member shares one real condition, a single #if block wraps all kinds
			// together instead of one #if per kind group. For example, three members all under
			// DEBUG give one #if DEBUG … #endif.
			if (!firstCondition.Equals(CompilationSymbol.None) && conditionals.All(c => c.Equals(firstCondition))) {
				WriteConditionalMembers(writer, ordered, separate, null);
				return;
			}
			// Otherwise each kind group is written on its own, with a blank line between groups.
			// The separator lambda runs between items, not after the last one.
			Util.Iterate(prioritized, (groupIndex, lastGroup) => writer.WriteLine(), (groupIndex, group) => WriteConditionalMembers(writer, group, separate, null));
		}

		/// <summary>Writes a collection of members to the specified writer.</summary>
		/// <typeparam name="T">The specific type of member to write.</typeparam>
		/// <param name="writer">The writer where output will be written to.</param>
		/// <param name="members">The collection to write.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer" /> and/or <paramref name="members" /> parameters are <see langword="null" />.</exception>
		public static void WriteMembers<T>(ICodeWriter writer, IEnumerable<T> members) where T : Member {
			WriteMembers(writer, members, null);
		}

		/// <summary>Writes the documentation of a collection of members to the specified writer.</summary>
		/// <typeparam name="T">The specific type of member to write the documentation for.</typeparam>
		/// <param name="writer">The writer where output will be written to.</param>
		/// <param name="members">The collection to write the documentation for.</param>
		/// <exception cref="ArgumentNullException"><paramref name="writer" /> and/or <paramref name="members" /> parameters are <see langword="null" />.</exception>
		/// <remarks>This method will only write out documentation for members that have documentation attached. Documentation of members will be written even if
		/// <see cref="Member.InlineDoc"/> is <see langword="true" />.</remarks>
		public static void WriteMemberDocumentation<T>(ICodeWriter writer, IEnumerable<T> members) where T : Member {
			Ensure.NotNull(writer, members);

			IEnumerable<Doc> docs = members.Select(p => p.Doc).Where(d => d != null);
			foreach (var doc in docs)
				doc.Write(writer);
		}

		/// <summary>Writes a collection of members that are contained in a conditional group to the specified writer, handling conditional compiler directives and output
		/// spacing.</summary>
		/// <typeparam name="T">The specific type of member to write.</typeparam>
		/// <param name="writer">The writer where output will be written to.</param>
		/// <param name="members">The collection to write.</param>
		/// <param name="separate">Optional delegate to handle writing of spacing between items in the generated output. However, the proper spacing output should be determined by
		/// this method and the full member structure regardless. The delegate may be used to customize further output, such as writing empty lines or extra spacing between member
		/// groups.</param>
		/// <param name="customizeGroup">Optional delegate to allow custom writing when encountering nested conditions.</param>
		public static void WriteConditionalMembers<T>(ICodeWriter writer, IEnumerable<T> members, Action<int, bool> separate, Action<IGrouping<CompilationSymbol, T>[], int> customizeGroup) where T : Member {
			// Sorting by Condition before grouping puts groups with the same symbol next to each
			// other. The #else detection below relies on that adjacency.
			IGrouping<CompilationSymbol, T>[] symbolGroups = members.OrderBy(member => member.Condition).GroupBy(member => member.Condition).ToArray();
			// An empty input writes nothing at all, not even directives.
			if (symbolGroups.Length == 0)
				return;

			if (customizeGroup != null)
				customizeGroup(symbolGroups, -1);
			bool hasCompilationSpecificGroup = symbolGroups.Any(g => !g.Key.IsUnconditional);
			for (int i = 0; i < symbolGroups.Length; i++) {
				IGrouping<CompilationSymbol, T> conditionalGroup = symbolGroups[i];
				CompilationSymbol symbol = conditionalGroup.Key;
				CompilationSymbol prevSymbol = i == 0 ? CompilationSymbol.None : symbolGroups[i - 1].Key;
				CompilationSymbol nextSymbol = i + 1 == symbolGroups.Length ? CompilationSymbol.None : symbolGroups[i + 1].Key;

				string conditionStart;
				if (symbol.IsUnconditional)
					conditionStart = "";
				else if (prevSymbol.Symbol == symbol.Symbol)
					conditionStart = "#else";
				else
					conditionStart = "#if {0}{1}";

				bool shouldEnclose = !String.IsNullOrEmpty(conditionStart);
				if (shouldEnclose)
					writer.WriteLineUnindented(conditionStart, symbol.IsElseCondition ? "!" : "", symbol.Symbol);

				if (customizeGroup != null)
					customizeGroup(symbolGroups, i);

				// Between members, the separate delegate runs first, then a blank line if the
				// preceding member asks for SpaceOutput.
				Util.Iterate(conditionalGroup, (memberIndex, lastMember) => { if (separate != null) separate(memberIndex, lastMember); if (conditionalGroup.ElementAt(memberIndex).SpaceOutput) writer.WriteLine(); }, (memberIndex, member) => member.Write(writer));
				
				bool lastConditionalGroup = i + 1 == symbolGroups.Length;
				if (hasCompilationSpecificGroup && !lastConditionalGroup && separate != null) {
					// Separate this group from other compilation specific groups
					separate(-1, true);
				}

				// #endif is written only after the last group of a symbol. For an #if/#else pair,
				// only the #else group closes it.
				bool endsCondition = shouldEnclose && (lastConditionalGroup || nextSymbol.Symbol != symbol.Symbol);
				if (endsCondition) {
					writer.WriteUnindented("#endif");
					// When customizeGroup is set, it handles what follows #endif, so no line break
					// is forced here.
					if (customizeGroup == null)
						writer.WriteLine();
				}
			}
		}
	}
}
