/*
 * Checks the C# text that PartialType writes for dependency properties added to the Dial type.
 * Each test configures properties through the callback passed to AddDependencyProperty and then
 * looks for fragments of the output: the static field, the registration in the static constructor,
 * the metadata class and callbacks, the property wrapper, any shims, and attached accessors.
 * Generate.Lines trims every line and joins the lines with "\n", so the expected strings contain
 * no indentation. Some configurations are refused as soon as they are added, and others only when
 * Generate.Code runs the type. One test changes the shared GlobalSettings.SilverlightSymbol and
 * puts back the value that the other expectations are written against.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Boilen.Primitives;
using Boilen.Tests.Controls;
using Xunit;

namespace Boilen.Tests
{
    public class DependencyPropertyTests
    {
        [Fact]
        public void NewPropertiesAreRegisteredInTheTypeInitializer()
        {
            // Only a default and a changed callback are set, so the expected output uses plain
            // PropertyMetadata. The default is written as a cast, "(int)3", and the callback name
            // string is copied verbatim into a PropertyChangedCallback.
            string code = Generate.Lines(new PartialType(typeof(Dial))
                .AddDependencyProperty<int>("Total", "the total", p => { p.SetDefaultValue(3); p.SetChanged("Helpers.OnTotalChanged"); }));

            Assert.Contains("/// Identifies the <see cref='P:Boilen.Tests.Controls.Dial.Total'/> dependency property.\n", code);
            // The field is declared without an initializer, because its value is assigned in the
            // static constructor checked on the next assertion.
            Assert.Contains("public static readonly DependencyProperty TotalProperty;", code);
            Assert.Contains("static Dial()\n{\nDial.TotalProperty = DependencyProperty.Register(\n\"Total\",\ntypeof(int),\ntypeof(Dial),\nnew PropertyMetadata(\n(int)3,\n"
                + "new PropertyChangedCallback(Helpers.OnTotalChanged)));\n", code);
            Assert.Contains("/// Gets or sets the total.\n/// </summary>\npublic int Total\n{\nget { return (int)this.GetValue(Dial.TotalProperty); }\nset { this.SetValue(Dial.TotalProperty, value); }\n}", code);
        }

        [Fact]
        public void MetadataCarriesOptionsAndCallbacks()
        {
            // The four properties cover different combinations. Value sets an options flag and
            // gets FrameworkPropertyMetadata. Side sets a coerce callback with no options and gets
            // UIPropertyMetadata. Label and Count exercise the virtual and parameterless change
            // hooks.
            string code = Generate.Lines(new PartialType(typeof(Dial))
                .AddDependencyProperty<double>("Value", "the value", p => { p.SetDefaultValue(1.0); p.SetOptions(FrameworkPropertyMetadataOptions.AffectsMeasure); p.SetCoerce(Coerce.NonNegative); p.SetValidate(Validate.Custom); p.SetChanged(Changed.Static); })
                .AddDependencyProperty<Dock>("Side", "the side", p => { p.SetValidate(Validate.Enum); p.SetChanged(Changed.Instance); p.SetCoerce(Coerce.Custom); })
                .AddDependencyProperty<string>("Label", "the label", p => { p.SetValidate(Validate.NotNull); p.SetChanged(Changed.Virtual); })
                .AddDependencyProperty<int>("Count", "the count", p => p.SetChanged(Changed.Parameterless)));

            // The default 1.0 is written as "(double)1". Coerce.NonNegative maps to the generic
            // DependencyPropertyCallbacks.CoerceNonNegative<double>, Validate.Custom to
            // Dial.IsValidValue, and Changed.Static to Dial.ValueChanged.
            Assert.Contains("Dial.ValueProperty = DependencyProperty.Register(\n\"Value\",\ntypeof(double),\ntypeof(Dial),\nnew FrameworkPropertyMetadata(\n(double)1,\nFrameworkPropertyMetadataOptions.AffectsMeasure,\n"
                + "new PropertyChangedCallback(Dial.ValueChanged),\nnew CoerceValueCallback(DependencyPropertyCallbacks.CoerceNonNegative<double>)),\nnew ValidateValueCallback(Dial.IsValidValue));", code);
            // Side sets no default, so default(Dock) is written. Changed.Instance routes through a
            // generated SideChangedShim rather than naming an instance method directly.
            Assert.Contains("new UIPropertyMetadata(\ndefault(Dock),\nnew PropertyChangedCallback(Dial.SideChangedShim),\nnew CoerceValueCallback(Dial.CoerceSide)),\nnew ValidateValueCallback(DependencyPropertyCallbacks.IsValidEnum<Dock>));", code);
            // The shim sits in the #else branch. It casts the sender to Dial and both values to
            // Dock, then calls the instance OnSideChanged with the old and new values.
            Assert.Contains("#else\nprivate static void SideChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)\n{\nDial self = (Dial)d;\nself.OnSideChanged((Dock)e.OldValue, (Dock)e.NewValue);\n}\n#endif", code);
            Assert.Contains("new ValidateValueCallback(DependencyPropertyCallbacks.IsNotNull<string>));", code);
            // Changed.Virtual produces a protected virtual method taking the old and new values,
            // which forwards to a parameterless partial method.
            Assert.Contains("protected virtual void OnLabelChanged(string oldValue, string newValue)\n{\nthis.OnLabelChanged();\n}\n\npartial void OnLabelChanged();", code);
            Assert.Contains("/// <param name='oldValue'>\n/// Old value of the <see cref=\"Dial.Label\" /> property.\n/// </param>", code);
            // With Changed.Parameterless the shim still casts the sender but passes no values.
            Assert.Contains("private static void CountChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)\n{\nDial self = (Dial)d;\nself.OnCountChanged();\n}", code);
            Assert.Contains("using Boilen.Restricted;", code);
        }

        [Fact]
        public void ReadOnlyPropertiesAreSetThroughTheirKey()
        {
            string code = Generate.Lines(new PartialType(typeof(Dial))
                .AddDependencyProperty<Thickness>("Padding2", "the padding", p => { p.SetReadOnly(true); p.SetDefaultValue(new Thickness(2)); })
                .AddDependencyProperty<double>("Level", "the level", p => p.SetSetterAccessibility(Accessibility.Protected)));

            // A read-only property keeps its DependencyPropertyKey in a private static field, here
            // expected in the #else branch.
            Assert.Contains("#else\nprivate static readonly DependencyPropertyKey Padding2PropertyKey;\n\n", code);
            // Even though Thickness(2) was given as the default, the registration metadata holds
            // default(Thickness). The public DependencyProperty field is then taken from the key.
            Assert.Contains("Dial.Padding2PropertyKey = DependencyProperty.RegisterReadOnly(\n\"Padding2\",\ntypeof(Thickness),\ntypeof(Dial),\nnew PropertyMetadata(\ndefault(Thickness)));\n"
                + "Dial.Padding2Property = Dial.Padding2PropertyKey.DependencyProperty;", code);
            // The configured default is instead applied in each instance constructor through the
            // key.
            Assert.Contains("public Dial()\n{\nthis.SetValue(Dial.Padding2PropertyKey, new Thickness(2));\n", code);
            // The summary reads "Gets" rather than "Gets or sets", and the setter is private and
            // writes through the key.
            Assert.Contains("/// Gets the padding.\n/// </summary>\npublic Thickness Padding2\n{\nget { return (Thickness)this.GetValue(Dial.Padding2Property); }\nprivate set { this.SetValue(Dial.Padding2PropertyKey, value); }", code);
            // Level is not read-only, yet narrowing only its setter to protected makes the setter
            // write through a LevelPropertyKey.
            Assert.Contains("protected set { this.SetValue(Dial.LevelPropertyKey, value); }", code);
        }

        [Fact]
        public void AttachedPropertiesGetStaticAccessors()
        {
            // SetAttached(true) gives accessors that take UIElement, while
            // SetAttached(typeof(Marker)) makes the accessors take a Marker. Weight is also
            // read-only.
            string code = Generate.Lines(new PartialType(typeof(Dial))
                .AddDependencyProperty<bool>("IsPinned", "whether an element is pinned", p => p.SetAttached(true))
                .AddDependencyProperty<double>("Weight", "the weight of an element", p => { p.SetAttached(typeof(Marker)); p.SetReadOnly(true); }));

            Assert.Contains("Dial.IsPinnedProperty = DependencyProperty.RegisterAttached(\n\"IsPinned\",", code);
            Assert.Contains("Dial.WeightPropertyKey = DependencyProperty.RegisterAttachedReadOnly(\n\"Weight\",", code);
            Assert.Contains("/// Gets the value of the <see cref=\"P:Boilen.Tests.Controls.Dial.IsPinned\" /> attached property for a specified <see cref=\"System.Windows.UIElement\" />.\n", code);
            // The getter checks element with GuardParam("element").NotNull() before reading, and
            // the documentation names ArgumentNullException for that case.
            Assert.Contains("/// <remarks>\n/// Gets whether an element is pinned.\n/// </remarks>\n/// <exception cref='System.ArgumentNullException'>\n/// <paramref name='element'/> is <see langword='null'/>.\n/// </exception>\n"
                + "/// <param name='element'>\n/// The element from which the property value is read.\n/// </param>\npublic static bool GetIsPinned(UIElement element)\n{\nelement.GuardParam(\"element\")\n.NotNull();\n\nreturn (bool)element.GetValue(Dial.IsPinnedProperty);\n}", code);
            Assert.Contains("public static void SetIsPinned(UIElement element, bool value)\n{\nelement.GuardParam(\"element\")\n.NotNull();\n\nelement.SetValue(Dial.IsPinnedProperty, value);\n}", code);
            Assert.Contains("public static double GetWeight(Marker element)", code);
            // Because Weight is read-only, its attached setter is private.
            Assert.Contains("private static void SetWeight(Marker element, double value)", code);
            // Attached properties get static accessors only, with no instance property.
            Assert.DoesNotContain("public bool IsPinned", code);
        }

        [Fact]
        public void SilverlightGetsARegistrationOfItsOwn()
        {
            // SilverlightSymbol is a shared static setting, so the try/finally below restores it
            // even when an assertion fails.
            GlobalSettings.SilverlightSymbol = "SILVERLIGHT";
            try
            {
                string code = Generate.Lines(new PartialType(typeof(Dial))
                    .AddDependencyProperty<double>("Value", "the value", p => { p.SetCoerce(Coerce.NonNegative); p.SetChanged(Changed.Instance); }));

                // The Silverlight branch registers plain PropertyMetadata with no coerce callback.
                Assert.Contains("#if SILVERLIGHT\nDial.ValueProperty = DependencyProperty.Register(\n\"Value\",\ntypeof(double),\ntypeof(Dial),\nnew PropertyMetadata(\ndefault(double),\nnew PropertyChangedCallback(Dial.ValueChangedShim)));\n#else\n", code);
                // The other branch keeps the coerce callback in UIPropertyMetadata.
                Assert.Contains("new UIPropertyMetadata(\ndefault(double),\nnew PropertyChangedCallback(Dial.ValueChangedShim),\nnew CoerceValueCallback(DependencyPropertyCallbacks.CoerceNonNegative<double>)));\n#endif", code);
                // The Silverlight shim emulates coercion itself. It coerces e.NewValue, and if
                // object.Equals finds the result differs, it sets the coerced value and returns
                // without calling OnValueChanged. The change hook is then left to the change that
                // SetValue causes.
                Assert.Contains("#if SILVERLIGHT\nprivate static void ValueChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)\n{\nDial self = (Dial)d;\nobject value = e.NewValue;\n"
                    + "object coercedValue = DependencyPropertyCallbacks.CoerceNonNegative<double>(d, value);\nif (!object.Equals(coercedValue, value))\n{\nself.SetValue(Dial.ValueProperty, coercedValue);\nreturn;\n}\n\n"
                    + "self.OnValueChanged((double)e.OldValue, (double)e.NewValue);\n}\n#else\n", code);
            }
            finally
            {
                // Restores "SL3_0", the symbol that the other tests' expected text contains.
                GlobalSettings.SilverlightSymbol = "SL3_0";
            }
        }

        [Fact]
        public void ExistingPropertiesAddAnOwner()
        {
            string plain = Generate.Lines(new PartialType(typeof(Dial)).AddDependencyProperty(DockPanel.DockProperty));
            // Passing an existing property takes the name and type from it. The typed overload
            // also allows a changed hook.
            string configured = Generate.Lines(new PartialType(typeof(Dial)).AddDependencyProperty<Dock>(DockPanel.DockProperty, p => p.SetChanged(Changed.Instance)));

            // Under SL3_0 the existing property is not reused; a new "Dock" property is registered
            // on Dial.
            Assert.Contains("#if SL3_0\nDial.DockProperty = DependencyProperty.Register(\n\"Dock\",\ntypeof(Dock),\ntypeof(Dial),\nnew PropertyMetadata(\ndefault(Dock)));\n#else\n", plain);
            // Elsewhere Dial joins DockPanel.DockProperty through AddOwner with its own metadata.
            Assert.Contains("Dial.DockProperty = DockPanel.DockProperty.AddOwner(\ntypeof(Dial),\nnew PropertyMetadata(\ndefault(Dock)));\n#endif", plain);
            Assert.Contains("public Dock Dock\n{\nget { return (Dock)this.GetValue(Dial.DockProperty); }", plain);
            Assert.Contains("Dial.DockProperty = DockPanel.DockProperty.AddOwner(\ntypeof(Dial),\nnew PropertyMetadata(\ndefault(Dock),\nnew PropertyChangedCallback(Dial.DockChangedShim)));", configured);
            // Validation belongs to the existing registration, so asking for it here throws at add
            // time. This holds for both a built-in validator and a named method.
            Assert.Throws<InvalidOperationException>(() => new PartialType(typeof(Dial)).AddDependencyProperty<Dock>(DockPanel.DockProperty, p => p.SetValidate(Validate.Enum)));
            Assert.Throws<InvalidOperationException>(() => new PartialType(typeof(Dial)).AddDependencyProperty<Dock>(DockPanel.DockProperty, p => p.SetValidate("IsValidDock")));
        }

        [Fact]
        public void RefusesWhatTheRegistrationCannotDo()
        {
            // Attached together with Changed.Instance is accepted when added and only refused when
            // the code is generated.
            Assert.Throws<InvalidOperationException>(() => Generate.Code(new PartialType(typeof(Dial))
                .AddDependencyProperty<int>("Count", "the count", p => { p.SetAttached(true); p.SetChanged(Changed.Instance); })));
            // Attaching to string is rejected immediately with ArgumentException.
            Assert.Throws<ArgumentException>(() => new PartialType(typeof(Dial))
                .AddDependencyProperty<int>("Count", "the count", p => p.SetAttached(typeof(string))));
            // The BindsTwoWayByDefault option fails at generation with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => Generate.Code(new PartialType(typeof(Dial))
                .AddDependencyProperty<int>("Count", "the count", p => p.SetOptions(FrameworkPropertyMetadataOptions.BindsTwoWayByDefault))));
        }
    }
}
