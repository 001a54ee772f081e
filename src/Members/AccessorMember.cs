using System;

namespace Boilen.Primitives.Members
{
   /// <summary>
   /// Represents a block of accessor code.
   /// </summary>
   /// <priority>3</priority>
   public sealed class AccessorMember : HelpedMember
   {
      private BlockMember observeMember_;
      private BlockMember updateMember_;

      /// <summary>
      /// Gets the extensions used by this member.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public override Extensions UsedExtensions
      {
         get { return base.UsedExtensions | Util.GetUsedExtensions(ObserveMember, UpdateMember); }
      }

      /// <summary>
      /// Gets or sets the observe member.
      /// </summary>
      public BlockMember ObserveMember
      {
         get { return observeMember_; }
         set
         {
            observeMember_ = value;
            // Each assignment appends the block's guard exceptions to the documentation;
            // reassigning does not remove those added earlier.
            UpdateDoc(value);
         }
      }

      /// <summary>
      /// Gets or sets the update member.
      /// </summary>
      public BlockMember UpdateMember
      {
         get { return updateMember_; }
         set
         {
            updateMember_ = value;
            UpdateDoc(value);
         }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="AccessorMember"/> class.
      /// </summary>
      /// <param name="name">
      /// The name of the accessor member.
      /// </param>
      /// <param name="type">
      /// The type of the accessor member.
      /// </param>
      public AccessorMember(string name, string type)
         : base(name, type, "public")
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
         writer.WriteLine("{0} {1} {2}", Modifiers, Type, Name);
         // Empty placeholders let the braces always be written even when no observe or update
         // block is set.
         var observeMember = ObserveMember ?? Member.Empty;
         var updateMember = UpdateMember ?? Member.Empty;
         using (Enclose.Braces(writer))
         {
            observeMember.Write(writer);
            updateMember.Write(writer);
         }
      }

      private void UpdateDoc(BlockMember block)
      {
         if (block != null && Doc != null)
            Doc.AddExceptions(block.Guards);
      }
   }
}
