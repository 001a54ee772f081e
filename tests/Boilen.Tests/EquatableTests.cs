/*
 * Checks the IEquatable<T> members PartialType generates through ImplementIEquatable. The tests
 * cover which properties take part in Equals and GetHashCode, how the requested names are matched,
 * and what the implementation options change. They also show how a struct target or an equatable
 * base type alters the output. All expectations go through Generate.Lines, so they are
 * line-trimmed and "\n"-joined.
 */
using System;
using Boilen.Primitives;
using Boilen.Tests.Models;
using Xunit;

namespace Boilen.Tests
{
    public class EquatableTests
    {
        [Fact]
        public void ClassesCompareTheNamedProperties()
        {
            // The names "name" and "AGE" still select Name and Age, so matching ignores case. Note
            // is left out of the comparison.
            var type = new PartialType(typeof(Person))
                .AddImmutableProperty<string>("Name", "the name")
                .AddImmutableProperty<int>("Age", "the age")
                .AddMutableProperty<string>("Note", "the note")
                .ImplementIEquatable("name", "AGE");

            string code = Generate.Lines(type);

            Assert.Contains("partial class Person :\nIEquatable<Person>\n{", code);
            Assert.Contains("#region IEquatable<Person> Members", code);
            // Equals(Person) is virtual, rejects a null argument, and compares the backing fields
            // with EqualityComparer<T>.Default in the order the names were given.
            Assert.Contains("/// <param name='other'>\n/// An object to compare with this object.\n/// </param>\npublic virtual bool Equals(Person other)\n{\nreturn !object.ReferenceEquals(other, null)\n"
                + "&& EqualityComparer<string>.Default.Equals(this._Name, other._Name)\n&& EqualityComparer<int>.Default.Equals(this._Age, other._Age);\n}", code);
            // The operators go through EqualityComparer<Person>.Default, which deals with null
            // operands before calling Equals.
            Assert.Contains("public static bool operator ==(Person left, Person right)\n{\nreturn EqualityComparer<Person>.Default.Equals(left, right);", code);
            Assert.Contains("public static bool operator !=(Person left, Person right)\n{\nreturn !EqualityComparer<Person>.Default.Equals(left, right);", code);
            // The object overload uses an as-cast. An object of another type becomes null, and
            // Equals(Person) then returns false at its null check.
            Assert.Contains("public sealed override bool Equals(object obj)\n{\nreturn this.Equals(obj as Person);", code);
            // Each further field is mixed in as hash * 33 (shift by 5 plus itself) XOR its hash.
            // For example, a Name hash of 2 becomes (2 << 5) + 2 = 66, which is then XORed with
            // the Age hash.
            Assert.Contains("public override int GetHashCode()\n{\nint hash = EqualityComparer<string>.Default.GetHashCode(this._Name);\nhash = ((hash << 5) + hash) ^ EqualityComparer<int>.Default.GetHashCode(this._Age);\nreturn hash;", code);
            Assert.DoesNotContain("_Note, other", code);
        }

        [Fact]
        public void WithoutNamesEveryPropertyIsCompared()
        {
            // A null name array selects every property, including the mutable Note.
            string code = Generate.Lines(new PartialType(typeof(Person))
                .AddImmutableProperty<string>("Name", "the name")
                .AddMutableProperty<string>("Note", "the note")
                .ImplementIEquatable((string[])null));

            Assert.Contains("&& EqualityComparer<string>.Default.Equals(this._Note, other._Note);", code);
        }

        [Fact]
        public void RefusesUnknownNamesAndMissingProperties()
        {
            // All unmatched names are reported together, in the order given.
            var error = Assert.Throws<InvalidOperationException>(() => new PartialType(typeof(Person))
                .AddImmutableProperty<string>("Name", "the name")
                .ImplementIEquatable("Name", "Height", "Width"));
            Assert.Equal("Could not find equatable properties for all names: Height, Width", error.Message);

            // A type with no properties is accepted when configured but fails at generation. The
            // same holds for Dial with a mutable property.
            Assert.Throws<InvalidOperationException>(() => Generate.Code(new PartialType(typeof(Person)).ImplementIEquatable()));
            Assert.Throws<InvalidOperationException>(() => Generate.Code(new PartialType(typeof(Controls.Dial)).AddMutableProperty<int>("Count", "the count").ImplementIEquatable((string[])null)));
        }

        [Fact]
        public void CustomPartsCallTheUsersCoreMethods()
        {
            // AutoAndCustom appends a call to EqualsCore, Custom hashing uses only
            // GetHashCodeCore, and exact-type checking adds a GetType comparison. Operators are
            // switched off.
            var type = new PartialType(typeof(Person))
                .AddImmutableProperty<string>("Name", "the name")
                .ImplementIEquatable(new[] { "Name" }, e => e
                    .SetEqualsImplementation(Implementation.AutoAndCustom)
                    .SetGetHashCodeImplementation(Implementation.Custom)
                    .SetImplementOperators(false)
                    .SetVerifyExactType(true));

            string code = Generate.Lines(type);

            Assert.Contains("public bool Equals(Person other)\n{\nreturn !object.ReferenceEquals(other, null)\n&& this.GetType() == other.GetType()\n"
                + "&& EqualityComparer<string>.Default.Equals(this._Name, other._Name)\n&& this.EqualsCore(other);", code);
            Assert.Contains("public sealed override int GetHashCode()\n{\nint hash = this.GetHashCodeCore();\nreturn hash;", code);
            Assert.DoesNotContain("operator", code);

            // With no names and Custom equality, the hash starts at 0 and nothing is mixed in.
            string noTerms = Generate.Lines(new PartialType(typeof(Person))
                .ImplementIEquatable(new string[0], e => e.SetEqualsImplementation(Implementation.Custom)));
            Assert.Contains("public override int GetHashCode()\n{\nint hash = 0;\nreturn hash;", noTerms);
        }

        [Fact]
        public void StructsNeedNoNullOrTypeChecks()
        {
            // For a struct, SetVerifyExactType(true) adds neither a null check nor a type check.
            // Equals(object) tests with "is" and unboxes instead.
            string code = Generate.Lines(new PartialType(typeof(Point3))
                .AddImmutableProperty<int>("X", "x")
                .ImplementIEquatable(new[] { "X" }, e => e.SetVerifyExactType(true)));

            Assert.Contains("public bool Equals(Point3 other)\n{\nreturn EqualityComparer<int>.Default.Equals(this._X, other._X);", code);
            Assert.Contains("public override bool Equals(object obj)\n{\nreturn obj is Point3\n&& this.Equals((Point3)obj);", code);
        }

        [Fact]
        public void AnEquatableBaseTypeIsChainedTo()
        {
            // Employee derives from an equatable base, so Equals chains to base.Equals and the
            // hash is seeded from base.GetHashCode(). The base overload is overridden to redirect
            // through an as-cast and is hidden from the editor. No operators are generated.
            string code = Generate.Lines(new PartialType(typeof(Employee))
                .AddImmutableProperty<int>("Number", "the number")
                .ImplementIEquatable((string[])null));

            Assert.Contains("return base.Equals(other)\n&& EqualityComparer<int>.Default.Equals(this._Number, other._Number);", code);
            Assert.Contains("[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]\npublic override bool Equals(EquatableBase other)\n{\nreturn this.Equals(other as Employee);", code);
            Assert.Contains("int hash = base.GetHashCode();\nhash = ((hash << 5) + hash) ^ EqualityComparer<int>.Default.GetHashCode(this._Number);", code);
            Assert.DoesNotContain("operator", code);
        }
    }
}
