/*
 * Checks the overall layout PartialType writes: using directives, the namespace, the type
 * declaration with base type and inserted text, and conditional #if wrapping. It also checks type
 * naming through aliases, documentation through include tags, error output on failure, and
 * TypeRepository's formatting of values as C# literals. Two tests change shared static settings
 * (GlobalSettings.ExternalDocumentationPrefix and the thread culture) and restore them in finally
 * blocks.
 */
using System;
using System.Windows;
using Boilen.Primitives;
using Boilen.Tests.Models;
using Xunit;

namespace Boilen.Tests
{
    public class PartialTypeTests
    {
        [Fact]
        public void WritesUsingsNamespaceDeclarationAndInsertions()
        {
            // Namespaces are added out of order, and one of them is an alias. Two Body insertions
            // are added in sequence.
            var type = new PartialType(typeof(Person))
                .AddNamespace("Zeta.Tools")
                .AddNamespace("Alpha.Tools")
                .AddNamespace("Short = Alpha.Tools.Shorthand")
                .AddNamespace(typeof(Uri))
                .InsertText(InsertionPoint.Usings, "// usings\n")
                .InsertText(InsertionPoint.BeforeTypeDeclaration, "[Serializable]\n")
                .InsertText(InsertionPoint.AfterTypeDeclaration, " // after")
                .InsertText(InsertionPoint.Body, "// body\n")
                .InsertText(InsertionPoint.Body, "// more body\n")
                .AddImmutableProperty<string>("Name", "the name");

            string code = Generate.Lines(type);

            // The usings come out with System first, then the other namespaces alphabetically,
            // then the alias. The Usings insertion follows them, before the namespace of Person.
            Assert.StartsWith("using System;\nusing Alpha.Tools;\nusing Zeta.Tools;\nusing Short = Alpha.Tools.Shorthand;\n// usings\n\n\nnamespace Boilen.Tests.Models\n{", code);
            // BeforeTypeDeclaration text goes above the declaration, AfterTypeDeclaration text is
            // appended on the same line, and Body insertions keep the order they were added.
            Assert.Contains("[Serializable]\npartial class Person // after\n{\n// body\n// more body\n", code);
        }

        [Fact]
        public void WritesStructsAndBaseTypes()
        {
            Assert.Contains("partial struct Point3\n{", Generate.Lines(new PartialType(typeof(Point3)).AddImmutableProperty<int>("X", "x")));
            // A base type can be passed explicitly. With a name string, the type need not exist
            // yet.
            Assert.Contains("partial class Order : Entity\n{", Generate.Lines(new PartialType(typeof(Order), typeof(Entity)).AddImmutableProperty<int>("Count", "the count")));
            Assert.Contains("partial class Widget : Person\n{", Generate.Lines(new PartialType("Widget", typeof(Person)).AddImmutableProperty<int>("Count", "the count")));
            // A type given as its own base is rejected with ArgumentException, and an interface
            // target with InvalidOperationException.
            Assert.Throws<ArgumentException>(() => new PartialType(typeof(Person), typeof(Person)));
            Assert.Throws<InvalidOperationException>(() => new PartialType(typeof(IDisposable)));
        }

        [Fact]
        public void AliasesTheBaseTypeForSilverlight()
        {
            // The third argument is aliased to the base type's name under SL3_0.
            string code = Generate.Lines(new PartialType(typeof(Person), typeof(Entity), "SilverlightEntity").AddImmutableProperty<int>("Count", "the count"));

            Assert.Contains("#if SL3_0\nusing Entity = SilverlightEntity;\n#endif\n\npartial class Person : Entity", code);
        }

        [Fact]
        public void RunsIntoAWriterAfterAnEmptyLine()
        {
            var writer = new StringBuilderCodeWriter();
            new PartialType(typeof(Person)).AddImmutableProperty<int>("Count", "the count").Run(writer);

            // When writing to a writer, the output starts with an empty line.
            Assert.Equal("", writer.GetLines()[0]);
            Assert.Equal("using System;", writer.GetLines()[1]);
        }

        [Fact]
        public void WritesTheErrorIntoTheOutputAndRethrows()
        {
            string code = null;
            // The property has no description and no external documentation is configured, so Run
            // fails.
            var type = new PartialType(typeof(Person)).AddImmutableProperty<int>("Count");

            var error = Assert.Throws<InvalidOperationException>(() => type.Run(text => code = text));
            // The callback never receives text when generation fails.
            Assert.Null(code);

            var writer = new StringBuilderCodeWriter();
            Assert.Throws<InvalidOperationException>(() => type.Run(writer));
            // A writer instead receives "ERROR" followed by the exception as a comment, and the
            // exception is still rethrown.
            Assert.Contains("ERROR" + Environment.NewLine + "// Code generation failed:" + Environment.NewLine + "//   System.InvalidOperationException: " + error.Message, writer.ToString());
        }

        [Fact]
        public void WrapsConditionalImplementersInPreprocessorBlocks()
        {
            var type = new PartialType(typeof(Person))
                .AddMutableProperty<int>("Count", "the count", p => p.SetCondition("DEBUG"))
                .AddMutableProperty<string>("Label", "the label", p => p.SetCondition(CompilationSymbol.Silverlight))
                .AddMutableProperty<double>("Width", "the width", p => p.SetCondition(CompilationSymbol.NotSilverlight));

            string code = Generate.Lines(type);

            Assert.Contains("#if DEBUG\nprivate int _Count;\n#endif", code);
            // Adjacent Silverlight and NotSilverlight members share one #if/#else/#endif block.
            Assert.Contains("#if SL3_0\nprivate string _Label;\n#else\nprivate double _Width;\n#endif", code);

            string notifying = Generate.Lines(new PartialType(typeof(Person))
                .AddMutableProperty<int>("Count", "the count")
                .ImplementINotifyPropertyChanged(i => i.SetCondition(CompilationSymbol.NotSilverlight)));
            // The notification condition wraps only the OnPropertyChanged call, not the change
            // hook.
            Assert.Contains("this.CountChanged(oldValue);\n#if !SL3_0\nthis.OnPropertyChanged(CountPropertyName);\n#endif", notifying);
            // An unconditional implementation is combined with a DEBUG one, and the call is
            // expected without any #if around it.
            string everywhere = Generate.Lines(new PartialType(typeof(Person))
                .AddMutableProperty<int>("Count", "the count")
                .ImplementINotifyPropertyChanged()
                .ImplementINotifyPropertyChanged(i => i.SetCondition("DEBUG")));
            Assert.Contains("this.CountChanged(oldValue);\nthis.OnPropertyChanged(CountPropertyName);", everywhere);
        }

        [Fact]
        public void NamesTypesThroughAliasesAndTemplateNamespaces()
        {
            // AddGlobalAlias returns a disposable. The alias applies only until it is disposed, as
            // the plain Uri after the using block shows.
            using (TypeRepository.AddGlobalAlias(typeof(Uri), "Link"))
            {
                string aliased = Generate.Lines(new PartialType(typeof(Person))
                    .AddImmutableProperty<Uri>("Home", "the home page")
                    .AddImmutableProperty<Extent>("Extent", "the extent"));

                Assert.Contains("using Extent = System.Windows.Size;\nusing Link = System.Uri;\n", aliased);
                Assert.Contains("private readonly Link _Home;", aliased);
                Assert.Contains("private readonly Extent _Extent;", aliased);
            }
            Assert.Contains("private readonly Uri _Home;", Generate.Lines(new PartialType(typeof(Person)).AddImmutableProperty<Uri>("Home", "the home page")));

            // A property of type Template adds a using for Generated.Models, which is also the
            // namespace written when Template itself is generated.
            string templated = Generate.Lines(new PartialType(typeof(Person)).AddImmutableProperty<Template>("Template", "the template"));
            Assert.Contains("using Generated.Models;", templated);
            Assert.Contains("\nnamespace Generated.Models\n", Generate.Lines(new PartialType(typeof(Template)).AddImmutableProperty<int>("Count", "the count")));
        }

        [Fact]
        public void DocumentsThroughIncludeTagsWithExternalDocumentation()
        {
            // With the prefix set, a property without a description is documented by an include
            // tag pointing at Docs/Person.xml. Supplying a description then throws at generation.
            GlobalSettings.ExternalDocumentationPrefix = "Docs/";
            try
            {
                string code = Generate.Lines(new PartialType(typeof(Person)).AddImmutableProperty<int>("Count"));

                Assert.Contains("/// <include file='Docs/Person.xml' path='/doc/member[@name=\"Count\"]/*' />\npublic int Count", code);
                Assert.Throws<InvalidOperationException>(() => Generate.Code(new PartialType(typeof(Person)).AddImmutableProperty<int>("Count", "the count")));
            }
            finally
            {
                // Reset so that the other tests, which pass descriptions, are not affected.
                GlobalSettings.ExternalDocumentationPrefix = null;
            }
        }

        [Fact]
        public void FormatsValues()
        {
            var repository = new TypeRepository();

            // A null string becomes "null", while an empty string becomes "string.Empty". Quotes,
            // backslashes and CR/LF are escaped.
            Assert.Equal("null", repository.GetValueString<string>(null));
            Assert.Equal("\"text\"", repository.GetValueString("text"));
            Assert.Equal("\"a \\\"b\\\" c:\\\\d\\r\\n\"", repository.GetValueString("a \"b\" c:\\d\r\n"));
            Assert.Equal("string.Empty", repository.GetValueString(""));
            Assert.Equal("true", repository.GetValueString(true));
            Assert.Equal("double.NaN", repository.GetValueString(double.NaN));
            Assert.Equal("double.NegativeInfinity", repository.GetValueString(double.NegativeInfinity));
            Assert.Equal("1.5", repository.GetValueString(1.5));
            // Flag combinations are joined with " | ".
            Assert.Equal("AttributeTargets.Class | AttributeTargets.Struct", repository.GetValueString(AttributeTargets.Class | AttributeTargets.Struct));
            Assert.Equal("Size.Empty", repository.GetValueString(Size.Empty));
            Assert.Equal("new Size(2, 3)", repository.GetValueString(new Size(2, 3)));
            Assert.Equal("new Point(1, double.PositiveInfinity)", repository.GetValueString(new Point(1, double.PositiveInfinity)));
            Assert.Equal("new Thickness(5)", repository.GetValueString(new Thickness(5)));
            Assert.Equal("new Thickness(1, 2, 3, 4)", repository.GetValueString(new Thickness(1, 2, 3, 4)));
            // A brush of a named color becomes the Brushes member. Passing true as the second
            // argument asks for a new SolidColorBrush instead.
            Assert.Equal("Brushes.Red", repository.GetValueString(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red)));
            Assert.Equal("new SolidColorBrush(Colors.Red)", repository.GetValueString(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), true));
            // An unnamed color is written through Color.FromArgb with hexadecimal components, so 1
            // becomes "0x1".
            Assert.Equal("new SolidColorBrush(Color.FromArgb(0x80, 0x1, 0x2, 0x3))", repository.GetValueString(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x80, 1, 2, 3))));
            Assert.Equal("typeof(List<int>)", repository.GetValueString(typeof(System.Collections.Generic.List<int>)));

            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma. The assertion expects "1.5", so
            // formatting must not follow the current culture. The original culture is restored
            // afterwards.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal("new Size(1.5, 2)", repository.GetValueString(new Size(1.5, 2)));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
