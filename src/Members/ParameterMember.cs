namespace Boilen.Primitives.Members {
    /// <summary>Represents a parameter to a method or indexer.</summary>
    public sealed class ParameterMember : TypedMember {
        /// <summary>Gets a value indicating whether documentation should be inlined. <c>False</c>.</summary>
        /// <value>Always <c>false</c>.</value>
        public override bool InlineDoc { get { return false; } }

        /// <summary>Gets the extensions required by the code within this member and its children.</summary>
        /// <value><see cref="Extensions.None"/>, always.</value>
        public override Extensions UsedExtensions { get { return Extensions.None; } }

        /// <summary>Initializes a new instance of the <see cref="ParameterMember"/> class.</summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="type">The type of the parameter.</param>
        public ParameterMember(string name, string type) : base(name, type, true) {
        }
    
        /// <summary>Writes the parameter's source code to the given ICodeWriter.</summary>
        /// <param name="writer">Where to write source code.</param>
        protected override void WriteCore(ICodeWriter writer) {
            // Emits only the type and name with no separator or terminator; the enclosing method
            // writes the commas between parameters and the parentheses around them.
            writer.Write("{0} {1}", Type, Name);
        }
    }
}
