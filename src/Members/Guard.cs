using System;
using System.Collections.Generic;
using System.Linq;

namespace Boilen.Primitives.Members
{
   /// <summary>
   /// Represents a guard clause to validate method parameters.
   /// </summary>
   /// <priority>3</priority>
   public sealed class Guard : IWritable
   {
      private readonly List<string> arguments_ = new List<string>();
      private readonly bool isEmpty_;
      private readonly Doc doc_;
      private readonly string guardName_;
      private readonly string valueName_;
      private readonly Type exceptionType_;
      private readonly string description_;

      /// <summary>
      /// An empty guard.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public static Guard Empty = new Guard();

      /// <summary>
      /// Gets a value indicating whether this guard is empty.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public bool IsEmpty
      {
         get { return isEmpty_; }
      }

      /// <summary>
      /// Gets or sets a value indicating whether this guard is a value guard.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public bool IsValueGuard { get; set; }

      /// <summary>
      /// Gets or sets the priority of this guard with other guards.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public int Priority { get; set; }

      /// <summary>
      /// Gets the name of the guard.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public string GuardName
      {
         get { return guardName_; }
      }

      /// <summary>
      /// Gets the name of the value being guarded.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public string ValueName
      {
         get { return valueName_; }
      }

      /// <summary>
      /// Gets the type of exception thrown by this guard.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public Type ExceptionType
      {
         get { return exceptionType_; }
      }

      /// <summary>
      /// Gets the description of why this guard would throw an exception.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public string Description
      {
         // Null stays null so callers can tell a missing description apart; the empty guard yields
         // an empty string without touching its null doc.
         get { return description_ != null ? (IsEmpty ? "" : doc_.ApplyReplacements(description_)) : null; }
      }

      /// <summary>
      /// Gets the guard arguments.
      /// </summary>
      /// <filterpriority>2</filterpriority>
      public IList<string> Arguments
      {
         get { return arguments_; }
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="Guard"/> class.
      /// </summary>
      /// <param name="doc">
      /// The documentation.
      /// </param>
      /// <param name="guardName">
      /// The name of the guard.
      /// </param>
      /// <param name="valueName">
      /// The value being guarded.
      /// </param>
      /// <param name="exceptionType">
      /// The type of exception to throw.
      /// </param>
      /// <param name="description">
      /// The description of why the exception would be thrown.
      /// </param>
      /// <param name="ensureDescription">
      /// Indicates whether or not the description is checked against the documentation settings.
      /// </param>
      public Guard(Doc doc, string guardName, string valueName, Type exceptionType, string description, bool ensureDescription = true)
      {
         Ensure.NotNull(doc);
         Ensure.NotNullOrEmpty(guardName);
         Ensure.NotNullOrEmpty(valueName);
         Ensure.NotNull(exceptionType);

         if (ensureDescription)
         {
            // Descriptions and external documentation exclude each other: exactly one of them must
            // supply the exception text.
            if (GlobalSettings.ExternalDocumentationPrefix != null && !string.IsNullOrEmpty(description))
               throw new InvalidOperationException(guardName + " guard description '" + description + "' cannot be used when specifying external documentation.");
            if (GlobalSettings.ExternalDocumentationPrefix == null && string.IsNullOrEmpty(description))
               throw new InvalidOperationException(guardName + " guard description must be specified when not using external documentation.");
         }

         isEmpty_ = false;
         // The copy gets its own name expander, so %paramref:name% names this guarded value
         // without changing the caller's Doc.
         doc_ = new Doc(doc).AddExpander("name", valueName);
         guardName_ = guardName;
         valueName_ = valueName;
         exceptionType_ = exceptionType;
         description_ = description;
      }

      private Guard()
      {
         isEmpty_ = true;
         doc_ = null;
         exceptionType_ = null;
         // Empty strings rather than nulls let WriteGuards and Description handle the shared empty
         // guard without null checks.
         guardName_ = valueName_ = description_ = "";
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
         var arguments = Util.Join(Arguments, ", ");
         writer.Write(".{0}({1})", GuardName, arguments);
      }

      /// <summary>
      /// Sets the priority of this guard with other guards.
      /// </summary>
      /// <param name="priority">
      /// The priority of this guard.
      /// </param>
      /// <returns>
      /// This guard object, for chaining purposes.
      /// </returns>
      public Guard SetPriority(int priority)
      {
         Priority = priority;
         return this;
      }

      /// <summary>
      /// Initializes a new <see cref="NotNull"/> guard.
      /// </summary>
      /// <param name="doc">
      /// The documentation generator.
      /// </param>
      /// <param name="valueName">
      /// The value being guarded.
      /// </param>
      /// <param name="forceDescription">
      /// Indicates whether or not a documentation description should be given.
      /// </param>
      /// <returns>
      /// An new <see cref="NotNull"/> guard.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static Guard NotNull(Doc doc, string valueName, bool forceDescription)
      {
         // Forcing a description also turns off the external documentation check, since forced
         // text would otherwise be rejected.
         return new Guard(
            doc, "NotNull", valueName, typeof(ArgumentNullException),
            forceDescription || GlobalSettings.ExternalDocumentationPrefix == null
               ? "%paramref:name% is null."
               : null,
            !forceDescription
         );
      }

      /// <summary>
      /// Initializes a new <see cref="EnumIsDefined"/> guard.
      /// </summary>
      /// <param name="doc">
      /// The documentation generator.
      /// </param>
      /// <param name="valueName">
      /// The value being guarded.
      /// </param>
      /// <param name="forceDescription">
      /// Indicates whether or not a documentation description should be given.
      /// </param>
      /// <returns>
      /// An new <see cref="EnumIsDefined"/> guard.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static Guard EnumIsDefined(Doc doc, string valueName, bool forceDescription)
      {
         return new Guard(
            doc, "EnumIsDefined", valueName, typeof(ArgumentException),
            forceDescription || GlobalSettings.ExternalDocumentationPrefix == null
               ? "%paramref:name% is not a valid %see:type% value."
               : null,
            !forceDescription
         );
      }

      /// <summary>
      /// Initializes a new <see cref="NotSpecialValue"/> guard.
      /// </summary>
      /// <param name="doc">
      /// The documentation generator.
      /// </param>
      /// <param name="valueName">
      /// The value being guarded.
      /// </param>
      /// <param name="forceDescription">
      /// Indicates whether or not a documentation description should be given.
      /// </param>
      /// <returns>
      /// An new <see cref="NotSpecialValue"/> guard.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static Guard NotSpecialValue(Doc doc, string valueName, bool forceDescription)
      {
         return new Guard(
            doc, "NotSpecialValue", valueName, typeof(ArgumentOutOfRangeException),
            forceDescription || GlobalSettings.ExternalDocumentationPrefix == null
               ? "%paramref:name% is %see:double.NaN%, %see:double.NegativeInfinity%, or %see:double.PositiveInfinity%."
               : null,
            !forceDescription
         );
      }

      /// <summary>
      /// Initializes a new <see cref="IsInRange"/> guard.
      /// </summary>
      /// <param name="doc">
      /// The documentation generator.
      /// </param>
      /// <param name="valueName">
      /// The value being guarded.
      /// </param>
      /// <param name="description">
      /// The description of the exception case.
      /// </param>
      /// <param name="condition">
      /// The condition code.
      /// </param>
      /// <param name="format">
      /// The format of the exception message.
      /// </param>
      /// <param name="args">
      /// The format arguments of the exception message.
      /// </param>
      /// <returns>
      /// An new <see cref="IsInRange"/> guard.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static Guard IsInRange(Doc doc, string valueName, string description, string condition, string format, params string[] args)
      {
         var guard = new Guard(doc, "IsInRange", valueName, typeof(ArgumentOutOfRangeException), description);
         return AddArguments(guard, condition, format, args);
      }

      /// <summary>
      /// Initializes a new <see cref="Satisfies"/> guard.
      /// </summary>
      /// <param name="doc">
      /// The documentation generator.
      /// </param>
      /// <param name="valueName">
      /// The value being guarded.
      /// </param>
      /// <param name="description">
      /// The description of the exception case.
      /// </param>
      /// <param name="condition">
      /// The condition code.
      /// </param>
      /// <param name="format">
      /// The format of the exception message.
      /// </param>
      /// <param name="args">
      /// The format arguments of the exception message.
      /// </param>
      /// <returns>
      /// An new <see cref="Satisfies"/> guard.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static Guard Satisfies(Doc doc, string valueName, string description, string condition, string format, params string[] args)
      {
         var guard = new Guard(doc, "Satisfies", valueName, typeof(ArgumentException), description);
         return AddArguments(guard, condition, format, args);
      }

      /// <summary>
      /// Initializes a new <see cref="Satisfies"/> guard for an accessor.
      /// </summary>
      /// <param name="doc">
      /// The documentation generator.
      /// </param>
      /// <param name="valueName">
      /// The value being guarded.
      /// </param>
      /// <param name="description">
      /// The description of the exception case.
      /// </param>
      /// <param name="condition">
      /// The condition code.
      /// </param>
      /// <param name="format">
      /// The format of the exception message.
      /// </param>
      /// <param name="args">
      /// The format arguments of the exception message.
      /// </param>
      /// <returns>
      /// An new <see cref="Satisfies"/> guard.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static Guard AccessorSatisfies(Doc doc, string valueName, string description, string condition, string format, params string[] args)
      {
         // Priority 1 sorts accessor guards ahead of default-priority guards, and they are emitted
         // in the "Value" group.
         var guard = new Guard(doc, "Satisfies", valueName, typeof(InvalidOperationException), description)
         {
            IsValueGuard = true,
            Priority = 1
         };
         return AddArguments(guard, condition, format, args);
      }

      private static Guard AddArguments(Guard guard, string condition, string format, IEnumerable<string> remainingArgs)
      {
         Ensure.NotNull(guard, remainingArgs);
         Ensure.NotNullOrEmpty(condition);
         Ensure.NotNullOrEmpty(format);

         guard.Arguments.Add(condition);
         // The message is emitted as a C# string literal.
         guard.Arguments.Add(TypeRepository.EscapeString(format));

         foreach (var arg in remainingArgs)
            guard.Arguments.Add(arg);

         return guard;
      }

      /// <summary>
      /// Writes a collection of guards.
      /// </summary>
      /// <param name="writer">
      /// The code writer.
      /// </param>
      /// <param name="guards">
      /// The guards to write.
      /// </param>
      /// <filterpriority>2</filterpriority>
      public static void WriteGuards(ICodeWriter writer, IEnumerable<Guard> guards)
      {
         Ensure.NotNull(writer, guards);

         // Ordering happens before grouping, so each group keeps guards in descending priority
         // order.
         var groups = guards
            .Where(g => !g.IsEmpty)
            .OrderByDescending(g => g.Priority)
            .GroupBy(g => g.IsValueGuard ? "Value" : "Param").ToArray();

         foreach (var guardTypeGroup in groups)
         {
            var guardType = guardTypeGroup.Key;
            var valueGroups = guardTypeGroup.GroupBy(g => g.ValueName);

            foreach (var valueGroup in valueGroups)
            {
               var valueName = valueGroup.Key;
               // The value name is written both as the receiver and as the quoted name, for
               // example x.GuardParam("x").
               writer.WriteLine("{0}.Guard{1}(\"{0}\")", valueName, guardType);
               using (Enclose.Indent(writer))
               {
                  Util.Iterate(valueGroup, (i, last) => writer.WriteLine(), (i, guard) => guard.Write(writer));
                  writer.WriteLine(";");
               }
            }
         }

         // A blank line separates the guard block from following code only when any guard was
         // written.
         if (groups.Any())
            writer.WriteLine();
      }

      /// <summary>
      /// Changes the value name of a set of guards.
      /// </summary>
      /// <param name="guards">
      /// The set of guards.
      /// </param>
      /// <param name="valueName">
      /// The new value name for the guards.
      /// </param>
      /// <returns>
      /// The modified set of guards.
      /// </returns>
      /// <filterpriority>2</filterpriority>
      public static Guard[] ChangeValueName(IEnumerable<Guard> guards, string valueName)
      {
         Ensure.NotNull(guards);
         Ensure.NotNullOrEmpty(valueName);

         // Description checks are skipped because these descriptions were already validated when
         // the original guards were built.
         return guards.Select(guard => guard.IsEmpty ? guard : new Guard(guard.doc_, guard.guardName_, valueName, guard.exceptionType_, guard.description_, false)
         {
            Priority = guard.Priority,
            IsValueGuard = guard.IsValueGuard
         }.SetArguments(guard.Arguments)).ToArray();
      }

      private Guard SetArguments(IEnumerable<string> arguments)
      {
         arguments_.AddRange(arguments);
         return this;
      }
   }
}
