namespace Boilen.Primitives.Members
{
   /// <summary>
   /// Represents a block of inheritance code.
   /// </summary>
   /// <priority>3</priority>
   public sealed class InheritanceMember : Member
   {
      private readonly Extensions extensions_;

      /// <summary>
      /// Gets the extensions used by this member.
      /// </summary>
      public override Extensions UsedExtensions
      {
         get { return extensions_; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="InheritanceMember"/> class.
      /// </summary>
      /// <param name="name">
      /// The name of the inheritance member.
      /// </param>
      /// <param name="extensions">
      /// Extensions associated with this inheritance member.
      /// </param>
      public InheritanceMember(string name, Extensions extensions)
         : base(name)
      {
         extensions_ = extensions;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="InheritanceMember"/> class.
      /// </summary>
      /// <param name="name">
      /// The name of the inheritance member.
      /// </param>
      public InheritanceMember(string name)
         : this(name, Extensions.None)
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
         // The leading spaces indent the name beneath the type declaration line in the generated
         // inheritance list.
         writer.Write("    " + Name);
      }
   }
}
