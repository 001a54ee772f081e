using System;


namespace Boilen {
    /// <summary>Marks a type as a template type and gives the namespace to use for it in generated code.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
    public sealed class TemplateTypeAttribute : Attribute {
        /// <summary>Gets or sets the namespace of the type.</summary>
        public string Namespace { get; set; }

        /// <summary>Initializes a new instance of the <see cref="TemplateTypeAttribute"/> class with an empty namespace.</summary>
        public TemplateTypeAttribute() : this("") {
        }

        /// <summary>Initializes a new instance of the <see cref="TemplateTypeAttribute"/> class.</summary>
        /// <param name="nmspace">The namespace of the type.</param>
        public TemplateTypeAttribute(string nmspace) {
            // Null is normalized to empty, so Namespace is never null when the attribute is built
            // through this constructor.
            Namespace = nmspace ?? "";
        }
    }
}
