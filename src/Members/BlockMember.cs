using System;
using System.Collections.Generic;
using System.Linq;

namespace Boilen.Primitives.Members {
	/// <summary>Member which represents a code block</summary>
	/// <remarks>Members of this type typically represent a set of constraints or validations expressed as a block of code, such as validations of member input data or a property
	/// getter.</remarks>
	public sealed class BlockMember : Member {
		private readonly List<Guard> guards_ = new List<Guard>();
		private readonly string contentValue_;
		private readonly Action<ICodeWriter> content_;

		/// <summary>Gets or sets a value indicating whether the member's <see cref="Member.Name">name</see> should be written to the generated code.</summary>
		/// <value>Whether the member's name should be written to the generated code.</value>
		public bool WriteName { get; set; }

		/// <summary>Gets or sets a delegate that writes code at the beginning of the block's <see cref="Content"/>.</summary>
		/// <value>A delegate that writes code at the beginning of the block's <see cref="Content"/>.</value>
		public Action<ICodeWriter> PreContent { get; set; }

		/// <summary>Gets the value the member's content block is created with.</summary>
		/// <value>Code written to the content block when it was created via a string. If the block is created using a delegate, this property value is an empty string.</value>
		public string ContentValue { get { return contentValue_; } }

		/// <summary>Gets the delegate the member's content block is created with.</summary>
		/// <value>Code written to the content block when it was created via a delegate. If the block is created using a string, this property value is <see langword="null" />.</value>
		public Action<ICodeWriter> Content { get { return content_; } }

		/// <summary>Gets a sequence of validation guards to be written out at the beginning of the block (after <see cref="PreContent"/>).</summary>
		/// <value>Zero or more guards to be written to the output as part of the block.</value>
		public IEnumerable<Guard> Guards { get { return guards_.AsEnumerable(); } }

		public override Extensions UsedExtensions {
			get {
				// Everything we need (like extension method usage) is in the content; guards require runtime validation support
				return Guards.Any() ? Extensions.Validation : Extensions.None;
			}
		}

		/// <summary>Creates a new member and inline code block with the specified name and content.</summary>
		/// <param name="name">Name of the member.</param>
		/// <param name="content">Code contained within the block.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name" /> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentException"><paramref name="name" /> is an empty string.</exception>
		public BlockMember(string name, string content)
			: base(name) {
			// Null content is treated as empty, which gives "{ }".
			contentValue_ = content ?? "";
		}

		/// <summary>Creates a new member and code block with the specified name and content generator.</summary>
		/// <param name="name">Name of the member.</param>
		/// <param name="content">Delegate to populate the contents of the block when output.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name" /> and/or <paramref name="content" /> is <see langword="null" />.</exception>
		/// <exception cref="ArgumentException"><paramref name="name" /> is an empty string.</exception>
		public BlockMember(string name, Action<ICodeWriter> content)
			: base(name) {
			Ensure.NotNull(content);

			contentValue_ = "";
			content_ = content;
		}

		/// <summary>Adds validation guards to the member.</summary>
		/// <param name="newGuards">Sequence of guards to be added to the block.</param>
		/// <returns>The same member (convenience method for method invocation chains).</returns>
		public BlockMember AddGuards(IEnumerable<Guard> newGuards) {
			// A null sequence throws ArgumentNullException from List.AddRange.
			guards_.AddRange(newGuards);
			return this;
		}

		protected override void WriteCore(ICodeWriter writer) {
			// Without a delegate or guards, the block fits on one line, for example "get { return
			// x; }".
			if (PreContent == null && Content == null && !Guards.Any()) {
				// The simple way will do.
				if (WriteName)
					writer.Write(Name + " ");
				writer.Write("{ ");
				if (ContentValue.Length > 0)
					writer.Write(ContentValue + " ");
				writer.WriteLine("}");
				return;
			}

			// The not so simple way
			if (WriteName)
				writer.WriteLine(Name);

			using (Enclose.Braces(writer)) {
				// The order is fixed: PreContent, then guards, then string content, then delegate
				// content. Guards come before any code that uses the validated values.
				if (PreContent != null) {
					PreContent(writer);
					writer.WriteLine();
				}
				Guard.WriteGuards(writer, Guards);
				if (ContentValue.Length > 0)
					writer.WriteLine(ContentValue);
				if (Content != null)
					Content(writer);
			}
		}
	}
}
