using System.Collections.Generic;
using System.ComponentModel;
using Boilen.Primitives.Members;


namespace Boilen.Primitives.Implementers {
    /// <summary>Represents an immutable property with a set of default values and an optional constructor argument.</summary>
    public sealed class ImmutableProperty<T> : Property<T> {
        /// <summary>
        /// Composite format with one slot; the description is inserted as given, so "the width"
        /// yields "Gets the width.".
        /// </summary>
        internal const string DescriptionFormat = "Gets {0}.";

        /// <summary>
        /// Defaults to true in the constructor; when false, only default-value initializers are
        /// produced for the field.
        /// </summary>
        public bool IncludeInConstructor { get; set; }

        #region Boilerplate code generation
        /// <summary>
        /// Appends to the base modifiers rather than replacing them, so the generated field is the
        /// base's modifiers plus readonly.
        /// </summary>
        public override string FieldModifiers { get { return base.FieldModifiers + " readonly"; } }

        /// <summary>Initializes the common fields used by several member types. Guaranteed to be called only once.</summary>
        /// <param name="parent">The parent type of this property.</param>
        /// <param name="name">The name of this property.</param>
        /// <param name="description">The description used for doc comments, etc.</param>
        public ImmutableProperty(PartialType parent, string name, string description) : base(parent, name, description) {
            // Include by default.
            IncludeInConstructor = true;
        }

        /// <summary>
        /// Lazy iterator: the constructor argument initializer comes first, then one initializer
        /// per default-value condition, in dictionary key order.
        /// </summary>
        protected override IEnumerable<InitializationMember> Initializers {
            get {
                if (IncludeInConstructor) {
                    var initializer = new InitializationMember(FieldName, FieldTypeName, Name);
                    // The parameter doc is the capitalized description plus a period, e.g. "the
                    // width" becomes "The width."; a null description leaves the parameter doc
                    // null.
                    initializer.Doc = CreateDoc().AddParam(Name, Description == null ? null : Util.Capitalize(Description) + ".");

                    // Guards are attached only to the constructor-argument initializer, never to
                    // the default-value ones.
                    yield return initializer.AddGuards(Guards);
                }

                foreach (var condition in DefaultValues.Keys) {
                    var defaultValue = DefaultValues[condition];

                    // Each default is bound to its condition, so the generated code assigns it
                    // only when that condition applies.
                    yield return new InitializationMember(FieldName, defaultValue) { Condition = condition };
                }
            }
        }

        /// <summary>
        /// Builds a new accessor on every read; the getter body just returns the readonly backing
        /// field.
        /// </summary>
        protected override AccessorMember Accessor {
            get { return new AccessorMember(AccessorName, TypeName) {
                Doc = CreateDoc().AddSummary(DescriptionFormat, Description),
                Modifiers = AccessorModifiers,
                ObserveMember = CreateAccessorBlock(ObserveAccessorName, "return this." + FieldName + ";")
            }; }
        }
        #endregion

        /// <summary>Sets a value indicating whether to include this property in the type's constructor.</summary>
        /// <param name="includeInConstructor">Whether to include this property in the type's constructor.</param>
        /// <returns><c>This</c></returns>
        [DefaultValue("True")]
        public ImmutableProperty<T> SetIncludeInConstructor(bool includeInConstructor) {
            IncludeInConstructor = includeInConstructor;
            // Returns this so calls can be chained.
            return this;
        }
    }
}
