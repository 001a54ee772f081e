#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#endregion

namespace Boilen.Primitives.Members {
	/// <summary>
	/// A class member that initializes a reference to another class member.
	/// </summary>
	public sealed partial class InitializationMember : TypedMember {
		/// <summary>
		/// A scope identifier used to reference the class instance.
		/// </summary>
		public const string InstanceMemberScope = "this";

		/// <summary>
		/// A scope identifier used to reference the <see cref="FrameworkElement.OnApplyTemplate" /> override method.
		/// </summary>
		public const string OnApplyTemplateMemberScope = "OnApplyTemplate";

		private readonly List<Guard> guards_ = new List<Guard>();
		private readonly string value_;
		private readonly Action<ICodeWriter> valueWriter_;

		/// <summary>
		/// Initializes a new instance of the InitializationMember class with a literal value.
		/// </summary>
		/// <param name="name">The name of the member to initialize.</param>
		/// <param name="value">The value to assign to the member.</param>
		public InitializationMember(string name, string value)
			: this(name, "", false, value) {
		}

		/// <summary>
		/// Initializes a new instance of the InitializationMember class that is assigned from a constructor parameter.
		/// </summary>
		/// <param name="name">The name of the member to initialize.</param>
		/// <param name="parameterType">The type of the constructor parameter.</param>
		/// <param name="parameterName">The name of the constructor parameter.</param>
		public InitializationMember(string name, string parameterType, string parameterName)
			: this(name, parameterType, true, parameterName) {
		}

		/// <summary>
		/// Initializes a new instance of the InitializationMember class whose value is written by a delegate.
		/// </summary>
		/// <param name="name">The name of the member to initialize.</param>
		/// <param name="valueWriter">The <see cref="Action" /> to perform to write the value.</param>
		public InitializationMember(string name, Action<ICodeWriter> valueWriter)
			: this(name, "", false, null, valueWriter) {
		}

		private InitializationMember(string name, string type, bool isTypeRequired, string value, Action<ICodeWriter> valueWriter)
			: base(name, type, isTypeRequired) {
			// The delegate is always required, so the literal and parameter constructors must
			// reach this overload through a chained constructor that supplies one.
			Ensure.NotNull(valueWriter);
			value_ = value;
			valueWriter_ = valueWriter;
			// Assignment is written by default, so the output takes the form "scope.Name = value;"
			// unless a caller turns it off to emit only the value.
			WriteVariableAssignment = true;
			MemberScope = InstanceMemberScope;
		}

		/// <summary>
		/// Gets or sets a value indicating whether written code should assign the member using the given <see cref="Value" /> string.
		/// </summary>
		public bool WriteVariableAssignment {get; set;}

		/// <summary>
		/// Gets or sets the scope from which the initialized member should be referenced.
		/// </summary>
		public string MemberScope {get; set;}

		/// <summary>
		/// Gets or sets another initialization member that should execute only when this one is performed.
		/// </summary>
		public InitializationMember DependentInitializer {get; set;}

		/// <summary>
		/// Gets or sets the <see cref="Extensions" /> used by the value being specified.
		/// </summary>
		public Extensions ReferencedExtensions {get; set;}

		/// <summary>
		/// Gets a value indicating whether documentation for this member should be inlined inline with the code.
		/// </summary>
		public override bool InlineDoc {
			get { return false; }
		}

		/// <summary>
		/// Gets the <see cref="Extensions" /> that are used by the member's contents.
		/// </summary>
		public override Extensions UsedExtensions {
			get {
				// Empty stands in for a missing dependent initializer, so the null case adds no
				// extensions and needs no separate branch.
				Extensions extensions = ReferencedExtensions | (DependentInitializer ?? Empty).UsedExtensions;
				if (Guards.Any()) {
					// Any guard at all pulls in the validation extensions, because the guarded
					// value is checked by generated validation code.
					extensions |= Extensions.Validation;
				}
				return extensions;
			}
		}

		/// <summary>
		/// Gets the value to assign to the member.
		/// </summary>
		public string Value {
			get { return value_; }
		}

		/// <summary>
		/// Gets a value indicating whether the initializer refers to a constructor parameter.
		/// </summary>
		public bool IsParameterValue {
			// Only the parameter constructor is given a nonempty type, so the empty type string is
			// what marks literal and delegate initializers.
			get { return Type.Length > 0; }
		}

		/// <summary>
		/// Gets a value indicating whether the initializer refers to an instance-level initializer.
		/// </summary>
		public bool IsInstance {
			get { return MemberScope == InstanceMemberScope; }
		}

		/// <summary>
		/// Gets a value indicating whether the initializer refers to the <see cref="FrameworkElement.OnApplyTemplate" />.
		/// </summary>
		public bool IsOnApplyTemplate {
			get { return MemberScope == OnApplyTemplateMemberScope; }
		}

		/// <summary>
		/// Gets the <see cref="Guard" />s used to validate the assigned value.
		/// </summary>
		public IEnumerable<Guard> Guards {
			get {return guards_.AsEnumerable();}
		}

		/// <summary>
		/// Adds the specified <see cref="Guard" />s to validate the assigned value.
		/// </summary>
		/// <param name="newGuards">The <see cref="Guard" />s to add.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public InitializationMember AddGuards(IEnumerable<Guard> newGuards) {
			guards_.AddRange(newGuards);
			return this;
		}

		/// <summary>
		/// Write the value of the member to the specified code writer.
		/// </summary>
		/// <param name="writer">The <see cref="ICodeWriter" /> to receive the value.</param>
		protected override void WriteCore(ICodeWriter writer) {
			// OnApplyTemplate is a scope for deciding where the initializer runs, but the member
			// itself is still reached through "this".
			string scope = IsOnApplyTemplate ? InstanceMemberScope : MemberScope;

			if (WriteVariableAssignment) {
				writer.Write("{0}.{1} = ", scope, Name);
			}

			// The value comes from the delegate even when WriteVariableAssignment is false, so the
			// statement is then the bare value followed by a semicolon.
			valueWriter_(writer);
			writer.WriteLine(";");

			// The dependent initializer is written straight after this statement, so it is emitted
			// only where this one is.
			if (DependentInitializer != null) {
				DependentInitializer.Write(writer);
			}
		}
	}
}
