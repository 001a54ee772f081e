using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Boilen.Primitives.Members
{
    /// <summary>
    /// Describes a group of members. This type maintains a collection of child members and
    /// generally behaves as if it were a <see langword="partial class"/>.
    /// </summary>
    /// <remarks>
    /// Member groups cannot contain initializers. To initialize a value, use an
    /// <see cref="AccessorMember"/>.
    /// </remarks>
    public sealed class MemberGroup : Member
    {
        private readonly List<Member> members_ = new List<Member>();

        /// <summary>
        /// Gets the assignment extensions used by this member.
        /// </summary>
        public override Extensions UsedExtensions
        {
            // Extensions are gathered from the children, since a group writes no code of its own.
            get { return Util.GetUsedExtensions(Members); }
        }

        /// <summary>
        /// Gets the list of child members. See <see cref="Member"/> for more information.
        /// </summary>
        public IList<Member> Members
        {
            get { return members_; }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="MemberGroup"/> with the given
        /// <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the group.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="name"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Thrown when <paramref name="name"/> is not a valid method identifier.
        /// </exception>
        public MemberGroup(string name)
            : base(name)
        {
        }

        // writes the member
        protected override void WriteCore(ICodeWriter writer)
        {
            // A group is written as a region inside the type, so an initializer here would land in
            // no constructor or field; any such member fails at write time.
            Ensure.Satisfies(!Members.OfType<InitializationMember>().Any(),
               "Cannot write initializers in nested group.");
            // The group name becomes the region label, surrounding all child members.
            using (Enclose.Region(writer, Name))
            {
                WriteMembers(writer, Members);
            }
        }
    }
}
