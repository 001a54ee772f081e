/*
 * Checks generated events and their raise methods, INotifyPropertyChanged support, and template
 * part lookup for Dial. Each test builds a PartialType, renders it with Generate.Lines, and
 * asserts fragments of the line-trimmed, "\n"-joined output. The notification tests show how
 * property setters call OnPropertyChanged, how a condition wraps everything in #if blocks, and how
 * nothing is redeclared when the base class already notifies.
 */
using System;
using System.Windows;
using Boilen.Primitives;
using Boilen.Tests.Controls;
using Boilen.Tests.Models;
using Xunit;

namespace Boilen.Tests
{
    public class EventTests
    {
        [Fact]
        public void EventsAreRaisedWithTheArgumentsOfTheirData()
        {
            // The raise method's parameters follow the constructor of the event's argument type.
            // EventHandler takes none and uses new EventArgs(). UnhandledExceptionEventArgs takes
            // (object exception, bool isTerminating). ValueEventHandler takes an old and a new
            // double.
            var type = new PartialType(typeof(Person))
                .AddEvent<EventHandler>("Saved", "the person is saved")
                .AddEvent<EventHandler<UnhandledExceptionEventArgs>>("Failed", "saving fails")
                .AddEvent<ValueEventHandler>("ValueChanged", "the value changes");

            string code = Generate.Lines(type);

            Assert.Contains("/// <summary>\n/// Occurs when the person is saved.\n/// </summary>\npublic event EventHandler Saved;", code);
            // The handler is read into a local before the null check, and the event is raised
            // through that local copy.
            Assert.Contains("/// Raises the <see cref='Saved'/> event.\n/// </summary>\nprotected void OnSaved()\n{\nEventHandler handler = this.Saved;\nif (handler != null)\n{\nhandler(this, new EventArgs());\n}\n}", code);
            Assert.Contains("/// <param name='exception'>\n/// The exception that is not handled.\n/// </param>\n", code);
            Assert.Contains("protected void OnFailed(object exception, bool isTerminating)\n{\nEventHandler<UnhandledExceptionEventArgs> handler = this.Failed;\nif (handler != null)\n{\nhandler(this, new UnhandledExceptionEventArgs(exception, isTerminating));", code);
            Assert.Contains("protected void OnValueChanged(double oldValue, double newValue)\n{\nValueEventHandler handler = this.ValueChanged;\nif (handler != null)\n{\nhandler(this, new ValueEventArgs(oldValue, newValue));", code);
            // For Token the same event gets a private raise method instead of a protected one.
            Assert.Contains("private void OnSaved()", Generate.Lines(new PartialType(typeof(Token)).AddEvent<EventHandler>("Saved", "the token is saved")));
        }

        [Fact]
        public void PropertyChangesAreNotified()
        {
            // Both the mutable property and the lazy property are expected to notify.
            var type = new PartialType(typeof(Person))
                .AddMutableProperty<string>("Name", "the name")
                .AddLazyProperty<Uri>("Home", "the home page", "new Uri(\"about:blank\")")
                .ImplementINotifyPropertyChanged();

            string code = Generate.Lines(type);

            Assert.Contains("partial class Person :\nINotifyPropertyChanged\n{", code);
            // The setter runs the property's own change hook first and then raises
            // PropertyChanged, using a generated name constant.
            Assert.Contains("this.NameChanged(oldValue);\nthis.OnPropertyChanged(NamePropertyName);", code);
            Assert.Contains("this.HomeChanged(oldValue);\nthis.OnPropertyChanged(HomePropertyName);", code);
            Assert.Contains("#region INotifyPropertyChanged Members\n/// <summary>\n/// Occurs when a property value changes.\n/// </summary>\npublic event PropertyChangedEventHandler PropertyChanged;", code);
            Assert.Contains("/// <param name='propertyName'>\n/// The name of the property that changed.\n/// </param>\nprotected void OnPropertyChanged(string propertyName)\n{\nPropertyChangedEventHandler handler = this.PropertyChanged;\nif (handler != null)\n{\nhandler(this, new PropertyChangedEventArgs(propertyName));", code);
            Assert.Contains("public const string NamePropertyName = \"Name\";", code);
            Assert.Contains("public const string HomePropertyName = \"Home\";", code);
        }

        [Fact]
        public void ConditionalNotificationsAreWrappedInTheCondition()
        {
            // The condition wraps the interface list, the members region, and each
            // OnPropertyChanged call in its own #if block.
            string code = Generate.Lines(new PartialType(typeof(Person))
                .AddMutableProperty<string>("Name", "the name")
                .ImplementINotifyPropertyChanged(n => n.SetCondition("NOTIFY")));

            Assert.Contains("this.NameChanged(oldValue);\n#if NOTIFY\nthis.OnPropertyChanged(NamePropertyName);\n#endif\n", code);
            Assert.Contains("partial class Person\n#if NOTIFY\n:\nINotifyPropertyChanged\n#endif\n{", code);
            Assert.Contains("#if NOTIFY\n#region INotifyPropertyChanged Members", code);
            Assert.Contains("public const string NamePropertyName = \"Name\";\n#endregion\n#endif", code);
        }

        [Fact]
        public void NothingIsDeclaredAgainWhereTheBaseNotifies()
        {
            // Customer's base already notifies, and Person is told to inherit through
            // SetInheritImplementation(true). In both cases the setters still call
            // OnPropertyChanged, but no event or raise method is declared.
            string inherited = Generate.Lines(new PartialType(typeof(Customer)).AddMutableProperty<string>("Name", "the name").ImplementINotifyPropertyChanged());
            string told = Generate.Lines(new PartialType(typeof(Person)).AddMutableProperty<string>("Name", "the name").ImplementINotifyPropertyChanged(n => n.SetInheritImplementation(true)));

            foreach (string code in new[] { inherited, told })
            {
                Assert.Contains("this.OnPropertyChanged(NamePropertyName);", code);
                Assert.DoesNotContain("event", code);
                Assert.DoesNotContain("void OnPropertyChanged", code);
            }
        }

        [Fact]
        public void TemplatePartsAreLookedUpWhenTheTemplateIsApplied()
        {
            // Needle has no description and no accessibility set, while Face is given a
            // description and protected access.
            string code = Generate.Lines(new PartialType(typeof(Dial))
                .AddTemplatePart<FrameworkElement>("Needle")
                .AddTemplatePart<UIElement>("Face", "the face of the dial", p => p.SetAccessibility(Accessibility.Protected)));

            // Each part gets a TemplatePart attribute with the name prefixed by "PART_".
            Assert.Contains("[TemplatePart(Name = \"PART_Needle\", Type = typeof(FrameworkElement))]\n[TemplatePart(Name = \"PART_Face\", Type = typeof(UIElement))]\npartial class Dial\n", code);
            Assert.Contains("private FrameworkElement _Needle;\nprivate UIElement _Face;", code);
            // base.OnApplyTemplate runs first. Each part is then fetched with an as-cast, so a
            // missing part or one of the wrong type leaves the field null. The partial hook
            // InitializeTemplateParts runs last.
            Assert.Contains("/// <inheritdoc cref='System.Windows.FrameworkElement.OnApplyTemplate'/>\npublic override void OnApplyTemplate()\n{\nbase.OnApplyTemplate();\n\n"
                + "this._Needle = this.GetTemplateChild(\"PART_Needle\") as FrameworkElement;\n\nthis._Face = this.GetTemplateChild(\"PART_Face\") as UIElement;\n\nthis.InitializeTemplateParts();\n}", code);
            Assert.Contains("partial void InitializeTemplateParts();", code);
            // Without an accessibility setting, the part's property is private and read-only.
            Assert.Contains("private FrameworkElement Needle\n{\nget { return this._Needle; }\n}", code);
            Assert.Contains("/// Gets the face of the dial.\n/// </summary>\nprotected UIElement Face\n{", code);
        }
    }
}
