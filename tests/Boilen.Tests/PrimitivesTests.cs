/*
 * These tests fix the exact behavior of the Boilen.Primitives helpers. They cover how
 * CompilationSymbol values sort, combine and append into preprocessor conditions, how Util joins
 * and iterates while flagging the final separator, and how XmlDocumentation finds framework doc
 * entries and normalizes their elements. Each test builds its inputs from fixed symbols, literal
 * strings or reflection members and compares exact outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Boilen.Primitives;
using Xunit;

namespace Boilen.Tests
{
    public class PrimitivesTests
    {
        /// <summary>
        /// Debug and NotDebug share one symbol name and differ only in the flag, which the Append
        /// test shows rendering as a leading "!". Trace supplies a second, unrelated name.
        /// </summary>
        private static readonly CompilationSymbol Debug = new CompilationSymbol("DEBUG", false);
        private static readonly CompilationSymbol NotDebug = new CompilationSymbol("DEBUG", true);
        private static readonly CompilationSymbol Trace = new CompilationSymbol("TRACE", false);

        [Fact]
        public void SymbolsOrderAnIfBeforeItsElse()
        {
            // The input is shuffled, so the sort alone must produce the expected order: None
            // first, then each symbol directly ahead of its own negation, so an #if branch sorts
            // before its matching #else.
            var ordered = new[] { NotDebug, Trace, CompilationSymbol.None, Debug }.OrderBy(s => s).ToArray();

            Assert.Equal(new[] { CompilationSymbol.None, Debug, NotDebug, Trace }, ordered);
            // Both the default value and an empty name with the negation flag set must equal None,
            // so the flag carries no meaning without a name.
            Assert.Equal(CompilationSymbol.None, default(CompilationSymbol));
            Assert.Equal(CompilationSymbol.None, new CompilationSymbol("", true));
        }

        [Fact]
        public void SymbolsCombineAndAppend()
        {
            // None covers every symbol, but a symbol neither covers a different name nor is
            // compatible with its own negation.
            Assert.True(CompilationSymbol.None.Covers(Debug));
            Assert.False(Debug.Covers(Trace));
            Assert.False(Debug.Compatible(NotDebug));
            Assert.True(Debug.Compatible(Trace));

            Assert.Equal(Debug, CompilationSymbol.Combine(Debug, Debug));
            // A symbol combined with its negation collapses to None because DEBUG || !DEBUG always
            // holds, while different names are joined with ||.
            Assert.Equal(CompilationSymbol.None, CompilationSymbol.Combine(Debug, NotDebug));
            Assert.Equal("DEBUG || TRACE", CompilationSymbol.Combine(Debug, Trace).Symbol);

            Assert.Equal(Debug, Debug.Append(CompilationSymbol.None));
            Assert.Equal("!DEBUG && TRACE", NotDebug.Append(Trace).Symbol);
            // Append joins with && and wraps an || operand in parentheses so the grouping of the
            // combined condition survives.
            Assert.Equal("(DEBUG || TRACE) && !DEBUG", CompilationSymbol.Combine(Debug, Trace).Append(NotDebug).Symbol);
        }

        [Fact]
        public void JoinsAndIteratesTellingTheLastItem()
        {
            // The separator callback gets the index and a flag that is true only before the final
            // item, which is what produces the ", and " form.
            Assert.Equal("a, b, and c", Util.Join(new[] { "a", "b", "c" }, (i, last) => last ? ", and " : ", ", (i, s) => s));
            Assert.Equal("0=a|1=b", new[] { "a", "b" }.Join("|", (i, s) => i + "=" + s));

            var calls = new List<string>();
            // Iterate calls the item callback for each element and the separator callback between
            // elements with the preceding index: three items give a, 0, b, 1!, c, with the last
            // flag set only on the second separator.
            new[] { "a", "b", "c" }.Iterate((i, last) => calls.Add(i + (last ? "!" : "")), (i, s) => calls.Add(s));
            Assert.Equal(new[] { "a", "0", "b", "1!", "c" }, calls);

            Assert.Equal("IsEnabled", Util.Capitalize("isEnabled"));
            Assert.Equal("public", Util.Lowercase(Accessibility.Public.ToString()));
        }

        [Fact]
        public void FindsTheDocumentationOfEachKindOfMember()
        {
            // Each lookup targets a different member kind: nested type, constructor, by-ref
            // parameter, closed generic type, generic method, property, event and field. Together
            // they exercise every doc-ID form; the test class has no XML docs, so its lookup
            // returns null.
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(Environment.SpecialFolder)));
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(string).GetConstructor(new[] { typeof(char[]) })));
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(int).GetMethod("TryParse", new[] { typeof(string), typeof(int).MakeByRefType() })));
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(Dictionary<int, string>).GetMethod("TryGetValue")));
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(Array).GetMethods().Single(m => m.Name == "IndexOf" && m.IsGenericMethod && m.GetParameters().Length == 2)));
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(string).GetProperty("Length")));
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(AppDomain).GetEvent("AssemblyLoad")));
            Assert.NotNull(XmlDocumentation.GetDocMember(typeof(string).GetField("Empty")));
            Assert.Null(XmlDocumentation.GetDocMember(typeof(PrimitivesTests)));
            Assert.Equal("Represents text as a sequence of UTF-16 code units.", XmlDocumentation.GetSummary(typeof(string)));
        }

        [Fact]
        public void ReadsElementsAsDocWritesThem()
        {
            var element = XElement.Parse("<member><summary>Gets  the\n <see cref=\"P:A.B\" />. </summary><filterpriority>1</filterpriority><exception cref=\"T:System.ArgumentException\">x</exception></member>");

            // Runs of whitespace collapse to single spaces, the trailing space is trimmed, and the
            // "P:" kind prefix is removed from the cref. The exception name in the next assert
            // keeps its "T:" prefix.
            Assert.Equal("Gets the <see cref=\"A.B\" />.", element.Element("summary").GetElementValue());
            Assert.Equal("exception cref='T:System.ArgumentException'", XmlDocumentation.GetElementName(element.Element("exception")));
            Assert.Equal(new[] { "summary" }, XmlDocumentation.FilterElements(element, "filterpriority", "exception").Select(e => e.Name.LocalName));
            // A null parent yields an empty sequence rather than an exception.
            Assert.Empty(XmlDocumentation.FilterElements((XElement)null, "param"));
        }
    }
}
