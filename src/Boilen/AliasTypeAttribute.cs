using System;

using Boilen.Primitives;

namespace Boilen
{
    /// <summary>
    /// Describes a type that should appear as if it were another type when written to
    /// generated code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum
        | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public sealed class AliasTypeAttribute : Attribute
    {
        /// <summary>
        /// Gets the alias of the type.
        /// </summary>
        public Type Alias { get; private set; }

        /// <summary>
        /// Initializes a new <see cref="AliasTypeAttribute"/> with the given arguments.
        /// </summary>
        /// <param name="alias">The type to use when writing the unadorned name.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when any of the arguments are <see langword="null"/>.
        /// </exception>
        public AliasTypeAttribute(Type alias)
        {
            // initializers
            Ensure.NotNull(alias);
            // The alias replaces the attributed type's name wherever generated code names it;
            // Inherited = true means derived types are written under the same alias unless they
            // declare their own.
            Alias = alias;
        }
    }
}
