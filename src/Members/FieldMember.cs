using System;

namespace Boilen.Primitives.Members
{
   /// <summary>
   /// Represents a block of field code.
   /// </summary>
   /// <priority>3</priority>
   public sealed class FieldMember : ModifiedTypedMember
   {
      /// <summary>
      /// Gets the extensions used by this member.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public override Extensions UsedExtensions
      {
         get { return Extensions.None; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="FieldMember"/> class.
      /// </summary>
      /// <param name="name">
      /// The name of the field member.
      /// </param>
      /// <param name="type">
      /// The type of the field member.
      /// </param>
      public FieldMember(string name, string type)
         : base(name, type, "private")
      {
      }

      /// <summary>
      /// Writes the contents of the member.
      /// </summary>
      /// <param name="writer">
      /// The object used to write the member.
      /// </param>
      protected override void WriteCore(ICodeWriter writer)
      {
         // Fields are always written with the private modifier.
         writer.WriteLine("{0} {1} {2};", Modifiers, Type, Name);
      }
   }
}
