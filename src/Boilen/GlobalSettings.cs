namespace Boilen
{
   /// <summary>
   /// Represents global settings for the code generator.
   /// </summary>
   public static class GlobalSettings
   {
      static GlobalSettings()
      {
         // All three sub-namespaces share one default; CodeAnalysisRuleNamespace,
         // WeakEventCodeAnalysisRule and ExternalDocumentationPrefix start as null.
         SilverlightSymbol = "SL3_0";
         const string restricted = "Restricted";
         ValidationSubNamespace = restricted;
         DependencyPropertySubNamespace = restricted;
         FreezableSubNamespace = restricted;
      }

      /// <summary>
      /// Gets or sets the symbol to use for Silverlight projects.
      /// </summary>
      public static string SilverlightSymbol { get; set; }

      /// <summary>
      /// Gets or sets the namespace to which validation classes belong.
      /// </summary>
      public static string ValidationSubNamespace { get; set; }

      /// <summary>
      /// Gets or sets the namespace to which dependency property classes belong.
      /// </summary>
      public static string DependencyPropertySubNamespace { get; set; }

      /// <summary>
      /// Gets or sets the namespace to which freezable classes belong.
      /// </summary>
      public static string FreezableSubNamespace { get; set; }

      /// <summary>
      /// Gets or sets the namespace of code analysis rules.
      /// </summary>
      public static string CodeAnalysisRuleNamespace { get; set; }

      /// <summary>
      /// Gets or sets the code analysis rule used for weak events.
      /// </summary>
      public static string WeakEventCodeAnalysisRule { get; set; }

      /// <summary>
      /// Gets or sets the prefix to use for external XML documentation.
      /// </summary>
      public static string ExternalDocumentationPrefix { get; set; }
   }
}
