namespace Boilen.Primitives.Members {
    /// <summary>Represents a constant of a type.</summary>
    public sealed class ConstantMember : ModifiedTypedMember {
        private readonly string value_;

        /// <summary>Gets the extensions required by the code within this member and its children.</summary>
        /// <value><see cref="Extensions.None"/>, always.</value>
        public override Extensions UsedExtensions { get { return Extensions.None; } }

        /// <summary>Gets the value of the constant.</summary>
        /// <value>The (non-empty) value of the constant.</value>
        public string Value { get { return value_; } }

        /// <summary>Initializes a new instance of the <see cref="ConstantMember"/> class.</summary>
        /// <param name="name">The name of the constant.</param>
        /// <param name="type">The type of the constant.</param>
        /// <param name="value">The non-empty value of the constant.</param>
        public ConstantMember(string name, string type, string value) : base(name, type, "public const") {
            // An empty value would write "= ;", which is not valid C#.
            Ensure.NotNullOrEmpty(value);

            value_     = value;
            SpaceOutput = true;
        }
    
        /// <summary>Writes the member's source code to the given ICodeWriter.</summary>
        /// <param name="writer">Where to write source code.</param>
        protected override void WriteCore(ICodeWriter writer) {
            writer.WriteLine("{0} {1} {2} = {3};", Modifiers, Type, Name, Value);
        }
    }
}
