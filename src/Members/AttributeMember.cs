using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Boilen.Primitives.Members {
	/// <summary>Member which represents an attribute that may be written.</summary>
	/// <remarks>Attribute members are typically written above the member they affect in a group that begins and ends with a square bracket character.</remarks>
	public sealed class AttributeMember : Member {
		private const string AttributeSuffix = "Attribute";

		private static readonly string SuppressMessageTypeName;

		/// <summary>An attribute that is not written at all. (Typically used as an empty placeholder.)</summary>
		public static readonly AttributeMember EmptyAttribute;

		/// <summary>Hides the member, used on <c>Base</c> members that are only meant to be used by through extension members.</summary>
		public static readonly AttributeMember EditorBrowsableNever;

		/// <summary>Suppresses the named code analysis warning related to unused method definition parameters.</summary>
		public static readonly AttributeMember SuppressUnusedPartialParameters;

		/// <summary>Suppresses the named code analysis warning related to static members in generic types.</summary>
		public static readonly AttributeMember SuppressStaticMembersInGenericTypes;

		static AttributeMember() {
			EmptyAttribute = new AttributeMember();
			SuppressMessageTypeName = typeof(SuppressMessageAttribute).FullName;
			// Builds the EditorBrowsable attribute from the framework types' full names, with the
			// fully qualified enum value as its single argument.
			EditorBrowsableNever = new AttributeMember(typeof(EditorBrowsableAttribute).FullName, typeof(EditorBrowsableState).FullName + "." + EditorBrowsableState.Never);
			// EmptyAttribute is built first, before the other fields are assigned.
			SuppressUnusedPartialParameters = SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", "Partial method definitions are not required to use method parameters.");
			SuppressStaticMembersInGenericTypes = SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", "Part of standard property implementation.");
		}

		private readonly Dictionary<string, string> namedArguments_ = new Dictionary<string, string>();
		private readonly bool isEmpty_;
		private readonly string[] positionalArguments_;

		private AttributeMember(string name, params string[] positionalArguments)
			: base(name) {
			Ensure.NotNull(positionalArguments);

			positionalArguments_ = positionalArguments;
			isEmpty_ = false;
		}

		private AttributeMember()
			: base(Empty.Name) {
			positionalArguments_ = new string[0];
			isEmpty_ = true;
		}

		public override Extensions UsedExtensions { get { return Extensions.None; } }

		/// <summary>Gets the attribute's positional arguments.</summary>
		/// <value>The zero or more positional arguments the attribute is written with.</value>
		public IEnumerable<string> PositionalArguments { get { return positionalArguments_.AsEnumerable(); } }

		/// <summary>Gets the attribute's named arguments.</summary>
		/// <value>A dictionary containing zero or more named arguments and their value the attribute is written with.</value>
		public IDictionary<string, string> NamedArguments { get { return namedArguments_; } }

		/// <summary>Creates a new member that represents an custom attribute.</summary>
		/// <param name="typeName">The fully-qualified name of the attribute type (minus the 'Attribute' suffix).</param>
		/// <param name="positionalArguments">Zero or more positional arguments for the attribute.</param>
		/// <returns>The newly created attribute member.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="positionalArguments"/> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentException"><paramref name="typeName"/> is an empty string.</exception>
		/// <remarks>This method can also be used to customize or suppress certain C# compiler warnings.</remarks>
		public static AttributeMember Custom(string typeName, params string[] positionalArguments) {
			// A trailing "Attribute" suffix is removed, so "Foo.BarAttribute" and "Foo.Bar" give
			// the same output. A null typeName throws NullReferenceException here, not
			// ArgumentNullException.
			if (typeName.EndsWith(AttributeSuffix))
				typeName = typeName.Substring(0, typeName.Length - AttributeSuffix.Length);
			return new AttributeMember(typeName, positionalArguments);
		}

		// Creates a member to suppress warnings from static analysis
		public static AttributeMember SuppressMessage(string category, string id, string justification) {
			// Every argument is escaped, so the values can be written as string literals in the
			// generated attribute.
			id = TypeRepository.EscapeString(id);
			category = TypeRepository.EscapeString(category);
			justification = TypeRepository.EscapeString(justification);
			// Category and id are positional arguments; Justification is a named argument.
			AttributeMember member = new AttributeMember(SuppressMessageTypeName, category, id);
			member.NamedArguments.Add("Justification", justification);
			return member;
		}

		// Creates a member to suppress warnings from static analysis using a message ID
		public static AttributeMember SuppressMessage(string category, string id, string messageId, string justification) {
			messageId = TypeRepository.EscapeString(messageId);
			// MessageId is added after Justification, so named arguments come out in insertion
			// order as long as the dictionary is not modified.
			AttributeMember member = SuppressMessage(category, id, justification);
			member.NamedArguments.Add("MessageId", messageId);
			return member;
		}

		protected override void WriteCore(ICodeWriter writer) {
			// The empty attribute writes nothing, not even a line break.
			if (isEmpty_)
				return;

			using (Enclose.Brackets(writer)) {
				writer.Write(Name);

				using (Enclose.Parenthesis(writer)) {
					// The positional arguments are written comma-separated, then one more comma
					// only if named arguments follow. For example, ("a","b") plus X=1 gives (a, b,
					// X = 1).
					PositionalArguments.Iterate((i, last) => writer.Write(", "), (i, arg) => writer.Write(arg));
					if (PositionalArguments.Any() && NamedArguments.Any())
						writer.Write(", ");
					NamedArguments.Iterate((i, last) => writer.Write(", "), (i, arg) => writer.Write(arg.Key + " = " + arg.Value));
				}
			}
			writer.WriteLine();
		}
	}
}
