using System;
using System.Collections.Generic;

using Boilen.Primitives.Members;

namespace Boilen.Primitives.Implementers {
	/// <summary>Overrides the metadata of an existing dependency property for the parent type.</summary>
	/// <typeparam name="T">The type of the property.</typeparam>
	public sealed class MetadataOverride<T> : Implementer<T> {
		private readonly System.Windows.DependencyProperty property_;
		private readonly Type ownerType_;
		private string defaultValue_;

		/// <summary>Initializes a new instance of the <see cref="MetadataOverride&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="property">The property whose metadata is overridden.</param>
		public MetadataOverride(PartialType parent, System.Windows.DependencyProperty property)
			: this(parent, property, property.OwnerType) {
		}

		/// <summary>Initializes a new instance of the <see cref="MetadataOverride&lt;T&gt;"/> class.</summary>
		/// <param name="parent">The parent type.</param>
		/// <param name="property">The property whose metadata is overridden.</param>
		/// <param name="ownerType">The type through which the property's identifier is reached.</param>
		public MetadataOverride(PartialType parent, System.Windows.DependencyProperty property, Type ownerType)
			: base(parent, property.Name, null) {
			Ensure.NotNull(ownerType);
			property_ = property;
			ownerType_ = ownerType;
		}

		/// <summary>Gets or sets a value indicating whether Silverlight, which cannot override metadata, sets
		/// the default value in the instance constructor instead.</summary>
		public bool OverrideInSilverlight { get; set; }

		protected override bool EnsureDescription { get { return false; } }

		/// <summary>Sets the default value of the overriding metadata.</summary>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public MetadataOverride<T> SetDefaultValue(T defaultValue) {
			defaultValue_ = Parent.TypeRepository.GetValueString(defaultValue);
			return this;
		}

		/// <summary>Sets whether Silverlight sets the default value in the instance constructor.</summary>
		/// <param name="overrideInSilverlight">Whether to set the value in Silverlight.</param>
		/// <returns>A reference to this instance after the operation has completed.</returns>
		public MetadataOverride<T> SetOverrideInSilverlight(bool overrideInSilverlight) {
			OverrideInSilverlight = overrideInSilverlight;
			return this;
		}

		protected override IEnumerable<Member> GetMembers() {
			string metadataTypeName = Parent.TypeRepository.GetTypeName(property_.DefaultMetadata.GetType());
			// As for a registration, a default of another type than the property's is cast.
			string defaultValue = defaultValue_ == null || typeof(T) == typeof(object) || defaultValue_.StartsWith("new ") || defaultValue_.StartsWith(TypeName)
				? defaultValue_
				: "(" + TypeName + ")" + defaultValue_;
			string call = string.Format("{0}.{1}{2}.OverrideMetadata(typeof({3}), new {4}({5}))",
				Parent.TypeRepository.GetTypeName(ownerType_), MemberName, "Property", Parent.TypeName, metadataTypeName, defaultValue);
			yield return new InitializationMember(MemberName + "Property", w => w.Write(call)) {
				MemberScope = Parent.TypeNamePrefix,
				WriteVariableAssignment = false,
				Condition = CompilationSymbol.NotSilverlight.Append(Condition)
			};

			if (OverrideInSilverlight && defaultValue_ != null) {
				yield return new InitializationMember(MemberName, defaultValue_) {
					Condition = CompilationSymbol.Silverlight.Append(Condition)
				};
			}
		}
	}
}
