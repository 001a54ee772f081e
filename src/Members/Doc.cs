using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Boilen.Primitives.Members
{
   /// <summary>
   /// Represents a C# documentation string.
   /// </summary>
   /// <priority>1</priority>
   public sealed class Doc : IWritable
   {
      /// <summary>
      /// The character used to delimit expander tokens for replacement.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public const char ExpanderDelimiter = '%';

      /// <summary>
      /// The character used to delimit an expander from its arguments.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public const char ExpanderArgumentsDelimiter = ':';

      /// <summary>
      /// The expander key for the name of the member being documented.
      /// </summary>
      public const string Name = "name";

      /// <summary>
      /// The expander key for the type of the member being documented.
      /// </summary>
      public const string Type = "type";

      /// <summary>
      /// The expander key for the type of the parent of the member being documented.
      /// </summary>
      public const string ParentType = "parent_type";

      private readonly Dictionary<string, string> replacements_;
      private readonly Dictionary<string, string> expanders_;
      private readonly string fullyQualifiedName_;
      private readonly string includeType_;
      private readonly List<DocElement> docElements_ = new List<DocElement>();
      private Options options_;

      /// <summary>
      /// Gets or sets the element or value to inherit from, if any.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public string InheritFrom { get; set; }

      /// <summary>
      /// Gets the fully qualified name for this documentation.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public string FullyQualifiedName
      {
         get { return fullyQualifiedName_; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Doc"/> class.
      /// </summary>
      /// <param name="fullyQualifiedName">
      /// The fully qualified name.
      /// </param>
      /// <param name="name">
      /// The name of the member being documented.
      /// </param>
      /// <param name="type">
      /// The type of the member being documented.
      /// </param>
      /// <param name="parentType">
      /// The type of the parent of the member being documented, if any.
      /// </param>
      public Doc(string fullyQualifiedName, string name, string type, string parentType = null)
         : this(fullyQualifiedName, parentType ?? name, StandardReplacements, StandardExpanders)
      {
         // The delegated constructor has already run when these checks execute, so includeType_ is
         // computed from parentType or name before name is known to be non-empty.
         Ensure.NotNullOrEmpty(name);
         Ensure.NotNullOrEmpty(type);

         // Written after the base dictionaries are copied, so these per-member values override any
         // same-named standard expander for this instance only.
         expanders_[Name] = name;
         expanders_[Type] = GetDocTypeName(type);
         // An absent parent type yields an empty expansion rather than a null, so %parent_type%
         // still formats without failing.
         expanders_[ParentType] = GetDocTypeName(parentType ?? "");
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Doc"/> class.
      /// </summary>
      /// <param name="doc">
      /// The document being copied.
      /// </param>
      public Doc(Doc doc)
         : this(doc.fullyQualifiedName_, doc.includeType_, doc.replacements_, doc.expanders_)
      {
      }

      /// <summary>
      /// Both dictionaries are copied, so a Doc built from another never shares or mutates the
      /// source's replacements or expanders.
      /// </summary>
      private Doc(string fullyQualifiedName, string includeType, IDictionary<string, string> initialReplacements, IDictionary<string, string> initialExpanders)
      {
         Ensure.NotNullOrEmpty(fullyQualifiedName);

         fullyQualifiedName_ = fullyQualifiedName;
         replacements_ = new Dictionary<string, string>(initialReplacements);
         expanders_ = new Dictionary<string, string>(initialExpanders);
         // Turns a C# generic name into the include file form, for example "Map<K, V>" becomes
         // "Map`K,V".
         includeType_ = includeType.Replace('<', '`').Replace(", ", ",").Replace(">", "");
      }

      /// <summary>
      /// Uses a <c>&lt;include&gt;</c> tag to specify XML documentation.
      /// </summary>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public Doc UseIncludeTag()
      {
         options_ |= Options.UseIncludeTag;
         return this;
      }

      /// <summary>
      /// Uses the XML documentation that is attached to the member being wrapped.
      /// </summary>
      /// <param name="onlyDocMembers">
      /// Indicates whether or not to discard any other documentation specified.
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public Doc UseDocMembers(bool onlyDocMembers = false)
      {
         // Passing true discards any include tag flag already set, so only the wrapped member's
         // own documentation is written.
         if (onlyDocMembers)
            options_ = Options.UseDocMembers;
         else
            options_ |= Options.UseDocMembers;

         return this;
      }

      /// <summary>
      /// Updates the settings of this documentation, based on the documentation of
      /// documentation that it encloses.
      /// </summary>
      /// <param name="children">
      /// Any documentation enclosed by this documentation.
      /// </param>
      public void UpdateSettings(IEnumerable<Doc> children)
      {
         if (children == null)
            return;

         foreach (var child in children)
         {
            if (child == null)
               continue;
            
            // Any option a child requests is raised to the parent, so one child using an include
            // tag makes the parent use it too.
            options_ |= child.options_;
         }

         // Only when the combined result is exactly the include tag do children lose their own
         // elements; any other combination leaves them untouched.
         if (options_ == Options.UseIncludeTag)
         {
            foreach (var child in children)
            {
               if (child == null)
                  continue;

               child.options_ = Options.NoDocMembers;
            }
         }
      }

      /// <summary>
      /// Gets the type name. If the type has generic arguments, they are
      /// adorned in a specific manner.
      /// </summary>
      /// <param name="typeName">
      /// The type name.
      /// </param>
      /// <param name="showNumberedGenericArguments">
      /// Indicates whether or not to show generic arguments.
      /// </param>
      /// <returns>
      /// The adorned type name.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static string GetDocTypeName(string typeName, bool? showNumberedGenericArguments = true)
      {
         Ensure.NotNull(typeName);

         // Index 0 is treated as non-generic, so a name that starts with '<' is returned
         // unchanged.
         var index = typeName.IndexOf('<');
         if (index > 0 && showNumberedGenericArguments.HasValue)
         {
            var nonGenericTypeName = typeName.Substring(0, index);
            // Assumes the name ends with a single '>', so "List<int>" gives length 3 and arguments
            // "int".
            var length = typeName.Length - index - 2;
            var arguments = typeName.Substring(index + 1, length);

            // Counts top-level commas only, so "Dictionary<string, List<int>>" gives two
            // arguments, not three.
            var numberOfArguments = 1;
            var bracketsDepth = 0;
            foreach (var c in arguments)
            {
               switch (c)
               {
                  case '=':
                     break;

                  case ',':
                     if (bracketsDepth == 0)
                        numberOfArguments++;
                     break;

                  case '<':
                     bracketsDepth++;
                     break;

                  case '>':
                     bracketsDepth--;
                     break;
               }
            }

            // True gives the numbered form "Dictionary{T0,T1}", or "List{T}" for one argument;
            // false gives the arity form "Dictionary`2".
            if (showNumberedGenericArguments.Value)
            {
               var arg = numberOfArguments == 1 ? "T" : String.Join(",", Enumerable.Range(0, numberOfArguments).Select(i => "T" + i));
               typeName = nonGenericTypeName + "{" + arg + "}";
            }
            else
            {
               typeName = nonGenericTypeName + '`' + numberOfArguments;
            }
         }
         else if (index > 0)
         {
            // A null flag keeps the real arguments in cref brace form, for example "List<int>"
            // becomes "List{int}".
            typeName = typeName.Replace('<', '{').Replace('>', '}').Replace(" ", "");
         }

         return typeName;
      }

      /// <summary>
      /// Both leading and trailing space forms exist so a keyword is matched at either end of a
      /// sentence; a bare word with no space beside it is left as plain text.
      /// </summary>
      private static readonly Dictionary<string, string> StandardReplacements = new Dictionary<string, string>
      {
         { " null", " <see langword='null'/>" },
         { " true", " <see langword='true'/>" },
         { " false", " <see langword='false'/>" },
         { "null ", "<see langword='null'/> " },
         { "true ", "<see langword='true'/> " },
         { "false ", "<see langword='false'/> " },
      };

      /// <summary>
      /// Adds a replacement.
      /// </summary>
      /// <param name="key">
      /// The value to locate for replacement.
      /// </param>
      /// <param name="format">
      /// The value to replace with.
      /// </param>
      /// <param name="args">
      /// The format arguments.
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public Doc AddReplacement(string key, string format, params object[] args)
      {
         Ensure.NotNullOrEmpty(key);
         Ensure.NotNull(format);

         // The value is formatted once here, so braces in it are literal by the time replacements
         // are applied.
         var value = String.Format(format, args);
         replacements_[key] = value;
         return this;
      }

      /// <summary>
      /// Adds a set of replacements.
      /// </summary>
      /// <param name="replacements">
      /// The set of replacements.
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public Doc AddReplacements(ReplacementsDictionary replacements)
      {
         Ensure.NotNull(replacements);

         // Values are already formatted, so each is passed as the only argument.
         foreach (var pair in replacements)
            AddReplacement(pair.Key, "{0}", pair.Value);

         return this;
      }

      /// <summary>
      /// Adds an expander.
      /// </summary>
      /// <param name="key">
      /// The name of the expander.
      /// </param>
      /// <param name="format">
      /// The value the expander expands to.
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      public Doc AddExpander(string key, string format)
      {
         Ensure.NotNullOrEmpty(key);
         Ensure.NotNull(format);

         expanders_[key] = format;
         return this;
      }

      /// <summary>
      /// Applies the replacements to a particular string.
      /// </summary>
      /// <param name="value">
      /// The string to apply replacements on.
      /// </param>
      /// <returns>
      /// A copy of <paramref name="value"/> with replacements applied.
      /// </returns>
      public string ApplyReplacements(string value)
      {
         Ensure.NotNull(value);

         var output = new StringBuilder();

         // Replacements whose values contain '%' run first so that the tokens they introduce are
         // expanded by the loop below; the rest run after expansion.
         foreach (var replacement in replacements_)
         {
            if (replacement.Value.Contains(ExpanderDelimiter))
               value = value.Replace(replacement.Key, replacement.Value);
         }

         var charIndex = 0;
         for (; ; )
         {
            var startIndex = value.IndexOf(ExpanderDelimiter, charIndex);
            if (startIndex < 0)
               break;

            output.Append(value.Substring(charIndex, startIndex - charIndex));

            var endIndex = value.IndexOf(ExpanderDelimiter, startIndex + 1);
            // An unmatched '%' throws rather than being copied through as text.
            Ensure.Satisfies(endIndex > 0, "Could not find end delimiter for start delimiter at {0} in string '{1}'.", startIndex, value);

            var expander = value.Substring(startIndex + 1, endIndex - startIndex - 1);
            // Empty parts are removed, so "%%" yields no parts and is written as a single literal
            // '%'.
            var expanderParts = expander.Split(new[] { ExpanderArgumentsDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            if (expanderParts.Length == 0)
            {
               output.Append(ExpanderDelimiter);
            }
            else
            {
               var expanderName = expanderParts[0];
               // An unknown expander name throws KeyNotFoundException instead of being left in the
               // text.
               var format = expanders_[expanderName];
               var args = expanderParts.Skip(1).ToArray();

               for (var i = 0; i < args.Length; i++)
               {
                  // Only the part before the first dot is looked up, so with type set to "Foo",
                  // "%see:type.Bar%" expands to "<see cref='Foo.Bar'/>".
                  var nameParts = args[i].Split(new[] { '.' }, 2);
                  var expandedName = nameParts[0];
                  if (expanders_.ContainsKey(expandedName))
                     nameParts[0] = expanders_[expandedName];

                  args[i] = String.Join(".", nameParts);
               }

               // Without arguments the value is plain text, such as a generic type name in brace form.
               output.Append(args.Length == 0 ? format : String.Format(format, args));
            }

            charIndex = endIndex + 1;
         }

         output.Append(value.Substring(charIndex));

         // Applied to the expanded output, so keys such as " null" also match text produced by
         // expanders.
         foreach (var replacement in replacements_)
            output.Replace(replacement.Key, replacement.Value);

         return output.ToString();
      }

      /// <summary>
      /// Adds an element of XML documentation.
      /// </summary>
      /// <param name="name">
      /// The name of the element.
      /// </param>
      /// <param name="format">
      /// The format of the element.
      /// </param>
      /// <param name="args">
      /// Any format arguments for the element
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      public Doc AddDocElement(string name, string format, params object[] args)
      {
         // A null format means no text was supplied, so the member falls back to the include tag
         // instead of adding an element.
         if (format == null)
         {
            options_ |= Options.UseIncludeTag;
            return this;
         }

         Ensure.NotNullOrEmpty(name);
         Ensure.NotNullOrEmpty(format);

         // Skips formatting without arguments so literal braces in documentation read from
         // existing XML are kept.
         var value = args.Length > 0 ? String.Format(format, args) : format;
         docElements_.Add(new DocElement(this, name, value));

         return this;
      }

      /// <summary>
      /// Adds a set of documentation elements.
      /// </summary>
      /// <param name="elements">
      /// The set of elements.
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      public Doc AddDocElements(IEnumerable<XElement> elements)
      {
         Ensure.NotNull(elements);

         // Elements named filterpriority are filtered out before the rest are copied.
         var filteredElements = XmlDocumentation.FilterElements(elements, "filterpriority");
         foreach (var element in filteredElements)
         {
            var name = XmlDocumentation.GetElementName(element);
            var value = XmlDocumentation.GetElementValue(element);
            AddDocElement(name, value);
         }

         return this;
      }

      /// <summary>
      /// Adds a summary element of XML documentation.
      /// </summary>
      /// <param name="format">
      /// The format of the element.
      /// </param>
      /// <param name="args">
      /// Any format arguments for the element
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      public Doc AddSummary(string format, params object[] args)
      {
         // A single null argument means the summary comes from external documentation.
         if (args.Length == 1 && args[0] == null)
         {
            options_ |= Options.UseIncludeTag;
            return this;
         }

         var arg = args.FirstOrDefault() as string ?? "";

         if (arg.StartsWith("%lookup:"))
         {
            // The text after "%lookup:" is the full type name and member, split at the last dot;
            // with no dot Substring throws.
            var lookup = arg.Split(new[] { ':' }, 2)[1];

            var indexOfDot = lookup.LastIndexOf('.');
            var lookupTypeName = lookup.Substring(0, indexOfDot);
            var lookupMemberName = lookup.Substring(indexOfDot + 1);

            // Matching is case-insensitive across every loaded assembly, taking the first that
            // resolves the name.
            var lookupType = AppDomain.CurrentDomain.GetAssemblies()
               .Select(a => a.GetType(lookupTypeName, false, true))
               .Where(t => t != null)
               .FirstOrDefault();
            if (lookupType == null)
               throw new InvalidOperationException("Could not find type for member " + lookup);

            // Overloads share a name, so the first match's documentation is used.
            var member = lookupType.GetMember(lookupMemberName).First();
            var element = XmlDocumentation.GetDocMember(member);

            AddDocElements(element.Elements());
         }
         else if (arg == "%inherit%")
         {
            // An empty string, unlike null, still writes an inheritdoc tag, just without a cref.
            InheritFrom = "";
         }
         else
         {
            AddDocElement("summary", format, args);
         }
         return this;
      }

      /// <summary>
      /// Adds a returns element of XML documentation.
      /// </summary>
      /// <param name="format">
      /// The format of the element.
      /// </param>
      /// <param name="args">
      /// Any format arguments for the element
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public Doc AddReturns(string format, params object[] args)
      {
         return AddDocElement("returns", format, args);
      }

      /// <summary>
      /// Adds a param element of XML documentation.
      /// </summary>
      /// <param name="paramName">
      /// The name of the variable to document.
      /// </param>
      /// <param name="format">
      /// The format of the element.
      /// </param>
      /// <param name="args">
      /// Any format arguments for the element
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public Doc AddParam(string paramName, string format, params object[] args)
      {
         Ensure.NotNullOrEmpty(paramName);

         var name = string.Format("param name='{0}'", paramName);
         return AddDocElement(name, format, args);
      }

      /// <summary>
      /// Adds an exception element of XML documentation.
      /// </summary>
      /// <param name="exceptionTypeName">
      /// The type of the exception to document for.
      /// </param>
      /// <param name="format">
      /// The format of the element.
      /// </param>
      /// <param name="args">
      /// Any format arguments for the element
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public Doc AddException(string exceptionTypeName, string format, params object[] args)
      {
         Ensure.NotNullOrEmpty(exceptionTypeName);

         var name = string.Format("exception cref='{0}'", exceptionTypeName);
         return AddDocElement(name, format, args);
      }

      /// <summary>
      /// Adds a set of exception documentation based on the guards.
      /// </summary>
      /// <param name="guards">
      /// The set of guards to document for.
      /// </param>
      /// <returns>
      /// This object, for chaining purposes.
      /// </returns>
      public Doc AddExceptions(IEnumerable<Guard> guards)
      {
         Ensure.NotNull(guards);

         foreach (var guard in guards)
         {
            // The empty guard carries no exception type, so it must be skipped before
            // ExceptionType is read.
            if (!guard.IsEmpty)
               AddException(guard.ExceptionType.FullName, guard.Description);
         }
         return this;
      }

      /// <summary>
      /// Writes this object using a writer.
      /// </summary>
      /// <param name="writer">
      /// The object to write to.
      /// </param>
      /// <filterpriority>2</filterpriority>
      public void Write(ICodeWriter writer)
      {
         using (writer.PushIndent("/// "))
         {
            // A None option set writes inline elements as well; an include tag alone suppresses
            // them, and NoDocMembers alone writes nothing.
            if (options_ == Options.None || options_.HasFlag(Options.UseDocMembers))
            {
               if (InheritFrom != null)
               {
                  var applied = ApplyReplacements(InheritFrom);
                  var cref = applied.Length > 0 ? " cref='" + applied + "'" : "";
                  writer.WriteLine("<inheritdoc{0}/>", cref);
               }

               // Grouping by full element name joins repeated param or exception entries into one
               // tag, with later values wrapped in para elements.
               var elementGroups = docElements_.GroupBy(e => e.Name, e => e.Value);
               foreach (var group in elementGroups)
               {
                  var groupName = group.Key;
                  // The closing tag uses only the first word, so "param name='x'" closes as
                  // "</param>".
                  var topLevelElement = groupName.Split(' ').First();
                  var writeBetween = new Action<int, bool>((i, last) => { });

                  if (topLevelElement == "exception")
                  {
                     // Separate the exception cases with an "or" paragraph.
                     writeBetween = (i, last) => writer.WriteLine("<para>-or-</para>");
                  }

                  var writeParagraph = new Action<int, string>((i, value) =>
                  {
                     // Put every element after the first in its own paragraph.
                     if (i == 0)
                        writer.WriteLine(value);
                     else
                     {
                        using (Enclose.Format(writer, "<para>", "</para>"))
                        using (writer.PushIndent("  "))
                           writer.WriteLine(value);
                     }
                  });

                  using (Enclose.Format(writer, "<{0}>", "</{1}>", groupName, topLevelElement))
                     Util.Iterate(group, writeBetween, writeParagraph);
               }
            }

            if (options_.HasFlag(Options.UseIncludeTag))
            {
               // Written after inline elements, so both appear when UseDocMembers and
               // UseIncludeTag are combined.
               writer.WriteLine(
                  "<include file='{0}{1}.xml' path='/doc/member[@name=\"{2}\"]/*' />",
                  GlobalSettings.ExternalDocumentationPrefix,
                  includeType_,
                  fullyQualifiedName_
                  );
            }
         }
      }

      /// <summary>
      /// A special dictionary used for constructing documentation replacements.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public sealed class ReplacementsDictionary : IEnumerable<KeyValuePair<string, string>>
      {
         private readonly Dictionary<string, string> replacements_ = new Dictionary<string, string>();

         /// <summary>
         /// Adds a new node.
         /// </summary>
         /// <param name="key">
         /// The key and value for the node.
         /// </param>
         /// <param name="format">
         /// The format string for the value.
         /// </param>
         /// <param name="args">
         /// The format arguments.
         /// </param>
         /// <returns>
         /// This object, for chaining purposes.
         /// </returns>
         public ReplacementsDictionary Add(string key, string format, params object[] args)
         {
            var value = String.Format(format, args);
            // Unlike Doc.AddReplacement, a duplicate key throws here instead of overwriting.
            replacements_.Add(key, value);
            return this;
         }

         /// <summary>
         /// Returns an enumerator that iterates through the replacements.
         /// </summary>
         /// <returns>
         /// An enumerator over the replacements.
         /// </returns>
         public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
         {
            return replacements_.GetEnumerator();
         }

         System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
         {
            return GetEnumerator();
         }
      }

      /// <summary>
      /// Flags are combined with OR, so values must stay distinct powers of two.
      /// </summary>
      [Flags]
      private enum Options
      {
         None = 0,
         UseDocMembers = 1,
         UseIncludeTag = 2,
         NoDocMembers = 4,
      }

      private static readonly Dictionary<string, string> StandardExpanders = new Dictionary<string, string>
      {
         { "see", "<see cref='{0}'/>" },
         { "seealso", "<seealso cref='{0}'/>" },
         { "langword", "<see langword='{0}'/>" },
         { "paramref", "<paramref name='{0}'/>" },
         { "typeparamref", "<typeparamref name='{0}'/>" },
         { "inherit", "<inheritdoc/>" },
         { "inheritfrom", "<inheritdoc cref='{0}'/>" },
      };

      private sealed class DocElement
      {
         private readonly Doc parent_;
         private readonly string name_;
         private readonly string rawValue_;

         public string Name
         {
            get { return name_; }
         }

         public string Value
         {
            // Replacements run on every read, so expanders added after the element still affect
            // its text.
            get { return parent_.ApplyReplacements(rawValue_); }
         }

         public DocElement(Doc parent, string name, string rawValue)
         {
            Ensure.NotNull(parent);
            Ensure.NotNullOrEmpty(name);
            // Empty element text throws, so an element cannot be written with an empty body.
            Ensure.NotNullOrEmpty(rawValue);

            parent_ = parent;
            name_ = name;
            rawValue_ = rawValue;
         }
      }
   }
}
