using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Boilen.Primitives.Members;

namespace Boilen.Primitives
{
   /// <summary>
   /// Describes metadata for <see cref="DependencyProperty"/> classes.
   /// </summary>
   public sealed class DependencyPropertyMetadata
   {
      private readonly List<string> metadataArguments_ = new List<string>();
      private readonly string[] MetadataTypeNames;
      private readonly bool silverlight_;
      private DependencyPropertyMetadataKind metadataKind_;

      /// <summary>
      /// Gets a value indicating whether or not Silverlight is used.
      /// </summary>
      public bool Silverlight
      {
         get { return silverlight_; }
      }

      /// <summary>
      /// Gets the kind of metadata being used.
      /// </summary>
      public DependencyPropertyMetadataKind MetadataKind
      {
         get { return metadataKind_; }
      }

      /// <summary>
      /// Gets or sets the extensions used with these properties.
      /// </summary>
      public Extensions UsedExtensions { get; set; }

      /// <summary>
      /// Gets or sets a value indicating whether or not to use
      /// inlined representation for a single argument metadata.
      /// </summary>
      public bool InlineSingleArgument { get; set; }

      /// <summary>
      /// Gets or sets the name of the coerce handler to use.
      /// </summary>
      public string CoerceHandler { get; set; }

      /// <summary>
      /// Gets or sets the name of the property changed handler to use.
      /// </summary>
      public string ChangedHandler { get; set; }

      /// <summary>
      /// Gets or sets the name of the validation handler to use.
      /// </summary>
      public string ValidationHandler { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="DependencyPropertyMetadata"/> class.
      /// </summary>
      /// <param name="typeRepository">
      /// The type repository.
      /// </param>
      /// <param name="silverlight">
      /// Indicates whether or not Silverlight is in effect.
      /// </param>
      public DependencyPropertyMetadata(TypeRepository typeRepository, bool silverlight)
      {
         silverlight_ = silverlight;
         metadataKind_ = DependencyPropertyMetadataKind.Base;
         // Indexed by the metadata kind's integer value, so the enum order must match this array:
         // base, UI, then framework.
         MetadataTypeNames = new[]
         {
            typeRepository.GetTypeName(typeof(PropertyMetadata)),
            typeRepository.GetTypeName(typeof(UIPropertyMetadata)),
            typeRepository.GetTypeName(typeof(FrameworkPropertyMetadata)),
         };
      }

      /// <summary>
      /// Adds a metadata argument to the constructor.
      /// </summary>
      /// <param name="argument">
      /// The argument to add.
      /// </param>
      /// <param name="minimumMetadataKind">
      /// Indicates the minimum metadata kind required to support this argument.
      /// </param>
      public void AddMetadataArgument(string argument, DependencyPropertyMetadataKind minimumMetadataKind)
      {
         if (string.IsNullOrEmpty(argument))
            return;

         metadataArguments_.Add(argument);

         // The kind only ever grows, so the richest constructor any argument needs is used.
         if (minimumMetadataKind > MetadataKind)
            metadataKind_ = minimumMetadataKind;
      }

      /// <summary>
      /// Writes this metadata using a writer.
      /// </summary>
      /// <param name="writer">
      /// The code writer.
      /// </param>
      public void Write(ICodeWriter writer)
      {
         var constructorType = MetadataTypeNames[(int)MetadataKind];
         writer.Write("new {0}", constructorType);

         using (Enclose.Parenthesis(writer))
         {
            // Inline form applies only to exactly one argument; zero arguments still write the
            // empty block.
            if (InlineSingleArgument && metadataArguments_.Count == 1)
               writer.Write(metadataArguments_.Single());
            else
            {
               using (Enclose.NewLine(writer))
               using (Enclose.Indent(writer))
                  Util.Iterate(metadataArguments_, (i, last) => writer.WriteLine(","), (i, a) => writer.Write(a));
            }
         }

         // The validation handler follows the metadata as another argument, but is never written
         // for Silverlight.
         var validationHandler = Silverlight ? null : ValidationHandler;
         if (validationHandler != null)
         {
            writer.WriteLine(",");
            writer.Write(validationHandler);
         }
      }
   }
}
