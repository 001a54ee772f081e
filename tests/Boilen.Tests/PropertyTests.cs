/*
 * These tests drive PartialType's property builders through Generate.Lines and check the emitted
 * C# as exact substrings. Each test configures properties on a model type through fluent
 * callbacks, generates the code once, and asserts on pieces of it. Output lines are joined with \n
 * and carry no indentation, so the expected strings are written the same way. The tests cover
 * constructors built from immutable properties, setter hooks on mutable properties, name
 * constants, constant and lazy properties, guards and attributes on accessors, and doc text
 * expansion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Boilen.Primitives;
using Boilen.Primitives.Members;
using Boilen.Tests.Models;
using Xunit;

namespace Boilen.Tests
{
    public class PropertyTests
    {
        [Fact]
        public void ImmutablePropertiesAreSetThroughConstructors()
        {
            var type = new PartialType(typeof(Person))
                .AddImmutableProperty<string>("Name", "the name")
                .AddImmutableProperty<int>("Age", "the age", p => p.SetDefaultValue(18))
                .AddImmutableProperty<double>("Weight", "the weight", p => { p.SetIncludeInConstructor(false); p.SetDefaultValue(70.5); });

            string code = Generate.Lines(type);

            Assert.Contains("private readonly string _Name;\nprivate readonly int _Age;\nprivate readonly double _Weight;", code);
            // Weight is kept out of the parameters, so its default 70.5 is assigned after the
            // parameter assignments. The body ends by calling InitializeInstance.
            Assert.Contains("public Person(string name, int age)\n{\nthis._Name = name;\nthis._Age = age;\n\nthis._Weight = 70.5;\n\nthis.InitializeInstance();\n}", code);
            Assert.Contains("/// <param name='age'>\n/// The age.\n/// </param>", code);
            // Age has a default, so a shorter overload drops it and chains to the full constructor
            // with 18. Name has no default and always stays a parameter.
            Assert.Contains("public Person(string name)\n: this(name, 18) { }", code);
            Assert.Contains("/// Gets the name.\n/// </summary>\npublic string Name\n{\nget { return this._Name; }\n}", code);
        }

        [Fact]
        public void ImmutablePropertiesForwardBaseConstructorParameters()
        {
            // Order derives from Entity, whose constructor takes id and label. Those come first,
            // are passed to base, and are followed by the new count parameter.
            string code = Generate.Lines(new PartialType(typeof(Order), typeof(Entity)).AddImmutableProperty<int>("Count", "the count"));

            Assert.Contains("/// <inheritdoc/>\n", code);
            Assert.Contains("public Order(int id, string label, int count)\n: base(id, label)\n{\nthis._Count = count;", code);
        }

        [Fact]
        public void StructsGetNoParameterlessChainingConstructor()
        {
            string code = Generate.Lines(new PartialType(typeof(Point3)).AddImmutableProperty<int>("X", "x", p => p.SetDefaultValue(0)));

            Assert.Contains("public Point3(int x)", code);
            // Even though X has a default, the struct must not get a parameterless chaining
            // overload.
            Assert.DoesNotContain("public Point3()", code);
        }

        [Fact]
        public void MutablePropertiesCallHooksAroundTheAssignment()
        {
            // Name's default makes a parameterless constructor assign "none". Age passes a null
            // equality format and gets a private setter. Weight's format places the field name at
            // {1}, giving this._Weight.Equals(value).
            var type = new PartialType(typeof(Person))
                .AddMutableProperty<string>("Name", "the name", p => p.SetDefaultValue("none"))
                .AddMutableProperty<int>("Age", "the age", p => { p.SetEqualityFormat(null); p.SetSetterAccessibility(Accessibility.Private); })
                .AddMutableProperty<double>("Weight", "the weight", p => p.SetEqualityFormat("this.{1}.Equals(value)"));

            string code = Generate.Lines(type);

            // The default comparison uses EqualityComparer<T>, so its namespace must be imported.
            Assert.Contains("using System.Collections.Generic;", code);
            Assert.Contains("public Person()\n{\nthis._Name = \"none\";", code);
            // Setter order: coerce the value by ref, compare it with the field, and only on a
            // change call Changing with the new value, save the old value, assign, then call
            // Changed with the old value.
            Assert.Contains("/// Gets or sets the name.\n/// </summary>\npublic string Name\n{\nget { return this._Name; }\nset\n{\nthis.CoerceName(ref value);\n\n"
                + "if (!EqualityComparer<string>.Default.Equals(this._Name, value))\n{\nthis.NameChanging(value);\nstring oldValue = this._Name;\nthis._Name = value;\nthis.NameChanged(oldValue);\n}\n}\n}", code);
            Assert.Contains("partial void CoerceName(ref string value);", code);
            Assert.Contains("partial void NameChanging(string newValue);", code);
            Assert.Contains("partial void NameChanged(string oldValue);", code);
            // With a private setter the summary reads "Gets" only, and with a null equality format
            // the hooks run without any change check.
            Assert.Contains("/// Gets the age.\n/// </summary>\npublic int Age\n{\nget { return this._Age; }\nprivate set\n{\nthis.CoerceAge(ref value);\n\nthis.AgeChanging(value);", code);
            Assert.Contains("if (!this._Weight.Equals(value))", code);
        }

        [Fact]
        public void PropertyNameConstantsNameEachMutableProperty()
        {
            var type = new PartialType(typeof(Person))
                .AddMutableProperty<string>("Name", "the name")
                .AddMutableProperty<int>("Age", "the age", p => p.SetAccessibility(Accessibility.Internal))
                .AddImmutableProperty<int>("Id", "the id")
                .ImplementPropertyNameConstants();

            string code = Generate.Lines(type);

            // The constants sit inside a region and take each property's accessibility, so Age's
            // constant is internal. Only mutable properties get one, which is why Id has none.
            Assert.Contains("#region Property Name Constants\n/// <summary>\n/// The name of the <see cref='Name'/> property.\n/// </summary>\npublic const string NamePropertyName = \"Name\";\n\n", code);
            Assert.Contains("internal const string AgePropertyName = \"Age\";\n#endregion", code);
            Assert.DoesNotContain("IdPropertyName", code);
        }

        [Fact]
        public void ConstantPropertiesReturnTheValue()
        {
            var type = new PartialType(typeof(Person))
                .AddConstantProperty("Kind", "the kind", "person")
                .AddConstantProperty("Targets", "the targets", AttributeTargets.Class | AttributeTargets.Field)
                .AddConstantProperty("Self", "the type", typeof(Person));

            string code = Generate.Lines(type);

            // Values render as C# literals: a quoted string, flag enum members joined with |, and
            // typeof for a Type. No backing field is created, so "private" never appears.
            Assert.Contains("/// Gets the kind.\n/// </summary>\npublic string Kind\n{\nget { return \"person\"; }\n}", code);
            Assert.Contains("get { return AttributeTargets.Class | AttributeTargets.Field; }", code);
            Assert.Contains("public Type Self\n{\nget { return typeof(Person); }", code);
            Assert.DoesNotContain("private", code);
        }

        [Fact]
        public void LazyPropertiesCreateTheirValueOnFirstRead()
        {
            string code = Generate.Lines(new PartialType(typeof(Person)).AddLazyProperty<List<string>>("Tags", "the tags", "new List<string>()"));

            Assert.Contains("private List<string> _Tags;", code);
            // The getter builds the value from the given expression only when the field is null,
            // and the setter still gets a coerce hook.
            Assert.Contains("/// Gets or sets the tags.\n/// </summary>\npublic List<string> Tags\n{\nget\n{\nif (this._Tags == null)\n{\nthis._Tags = new List<string>();\n}\n\nreturn this._Tags;\n}\nset\n{\nthis.CoerceTags(ref value);", code);
            // An empty initializer expression is rejected.
            Assert.Throws<ArgumentException>(() => new PartialType(typeof(Person)).AddLazyProperty<string>("Text", "the text", ""));
        }

        [Fact]
        public void AccessorsCarryGuardsAttributesAndModifiers()
        {
            var type = new PartialType(typeof(Person))
                .AddMutableProperty<string>("Name", "the name", p => p
                    .AccessorSatisfies("the person is frozen", "!this.IsFrozen", "Cannot change a frozen person.")
                    .AddGuard(Guard.NotNull(new Doc("Name", "name", "string"), "name", false), null)
                    .AddGuard(Guard.Empty, null)
                    .AddAttribute(typeof(BrowsableAttribute), false)
                    .AddAttribute(typeof(DefaultValueAttribute), CompilationSymbol.Silverlight, new[] { "\"none\"" })
                    .SetCategory("Identity")
                    .AddSuppressionAttribute("Microsoft.Naming", "CA1704", "Spelled right.")
                    .SetAccessibility(Accessibility.Protected)
                    .SetInheritance(Inheritance.Virtual))
                .AddImmutableProperty<int>("Age", "the age", p => p.SetInheritance(Inheritance.New));

            string code = Generate.Lines(type);

            // AccessorSatisfies documents an InvalidOperationException with the given condition
            // text, and NotNull documents an ArgumentNullException for value.
            Assert.Contains("/// <exception cref='System.InvalidOperationException'>\n/// the person is frozen\n", code);
            Assert.Contains("/// <exception cref='System.ArgumentNullException'>\n/// <paramref name='value'/> is <see langword='null'/>.\n/// </exception>", code);
            // Attributes are emitted in this order: Category, the unconditional attributes, the
            // suppression, and last the DefaultValue wrapped in #if SL3_0 from the Silverlight
            // symbol. The declaration then carries protected virtual.
            Assert.Contains("[Category(\"Identity\")]\n[Browsable(false)]\n[System.Diagnostics.CodeAnalysis.SuppressMessageAttribute(\"Microsoft.Naming\", \"CA1704\", Justification = \"Spelled right.\")]\n"
                + "#if SL3_0\n[DefaultValue(\"none\")]\n#endif\nprotected virtual string Name", code);
            Assert.Contains("get\n{\nthis.GuardValue(\"this\")\n.Satisfies(!this.IsFrozen, \"Cannot change a frozen person.\");\n\nreturn this._Name;\n}", code);
            // In the setter, the coerce hook runs before any guard, and the accessor condition is
            // checked before the value's null guard.
            Assert.Contains("this.CoerceName(ref value);\n\nthis.GuardValue(\"this\")\n.Satisfies(!this.IsFrozen, \"Cannot change a frozen person.\");\nvalue.GuardParam(\"value\")\n.NotNull();", code);
            // The guard calls need the Boilen.Restricted namespace, so the output imports it.
            Assert.Contains("using Boilen.Restricted;", code);
            Assert.Contains("public new int Age", code);
            // Passing a type that is not an attribute fails at build time.
            Assert.Throws<InvalidOperationException>(() => new PartialType(typeof(Person)).AddMutableProperty<int>("Age", "the age", p => p.AddAttribute(typeof(string), true)));

            // ChangeValueName turns the accessor guard into a value guard. Its message argument
            // becomes a C# string literal with the inner quotes escaped.
            var renamed = Guard.ChangeValueName(new[] { Guard.AccessorSatisfies(new Doc("Name", "name", "string"), "this", "frozen", "!this.IsFrozen", "Frozen \"now\".") }, "value");
            Assert.True(renamed[0].IsValueGuard);
            Assert.Equal("\"Frozen \\\"now\\\".\"", renamed[0].Arguments[1]);
        }

        [Fact]
        public void DocsTakeGenericNamesFromExpandersAndReplacements()
        {
            string code = Generate.Lines(new PartialType(typeof(Person))
                .AddMutableProperty<List<int>>("Items", "the %type% of the page", p => p.Replacements.Add("page", "{0}", "<see cref='List{T}'/>")));

            // %type% expands to the property type in doc form, List{T}, and the replacement swaps
            // the word "page" for the given cref markup.
            Assert.Contains("/// Gets or sets the List{T} of the <see cref='List{T}'/>.", code);
            Assert.NotNull(new MethodMember("Refresh", "void") { Doc = new Doc("Refresh", "Refresh", "void") }.Doc);
        }
    }
}
