/*
 * Checks the framework-specific members PartialType adds according to the target's base class.
 * Controls get a default style key override, content elements get that override through their own
 * base, and Freezable types get CreateInstanceCore. Silverlight builds, marked by SL3_0, get
 * aliases and emulated Freezable members. All output is compared line-trimmed and "\n"-joined
 * through Generate.Lines.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Boilen.Primitives;
using Boilen.Tests.Controls;
using Xunit;

namespace Boilen.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void ControlsOverrideTheirDefaultStyleKey()
        {
            string code = Generate.Lines(new PartialType(typeof(Dial)));

            // Outside SL3_0 the static constructor overrides DefaultStyleKeyProperty before
            // calling InitializeType. Under SL3_0 the instance constructor sets DefaultStyleKey
            // before calling InitializeInstance.
            Assert.Contains("static Dial()\n{\n#if !SL3_0\nFrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Dial), new FrameworkPropertyMetadata(typeof(Dial)));\n#endif\n\nDial.InitializeType();\n}", code);
            Assert.Contains("public Dial()\n{\n#if SL3_0\nthis.DefaultStyleKey = typeof(Dial);\n#endif\n\nthis.InitializeInstance();\n}", code);
        }

        [Fact]
        public void ContentElementsOverrideThroughTheirOwnBase()
        {
            string code = Generate.Lines(new PartialType(typeof(Run2)));

            // Under SL3_0 FrameworkContentElement is aliased to FrameworkElement, so the same
            // override line compiles in both builds.
            Assert.Contains("#if SL3_0\nusing FrameworkContentElement = FrameworkElement;\n#endif", code);
            Assert.Contains("FrameworkContentElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Run2), new FrameworkPropertyMetadata(typeof(Run2)));", code);
            // No instance-level DefaultStyleKey assignment is generated for Run2.
            Assert.DoesNotContain("this.DefaultStyleKey", code);
        }

        [Fact]
        public void PanelsAbstractTypesAndOptedOutTypesKeepTheirStyleKey()
        {
            // Strip, DialBase, and a Dial with SetOverrideDefaultStyleKey(false) all produce no
            // style key text, even though each has a dependency property.
            Assert.DoesNotContain("DefaultStyleKey", Generate.Code(new PartialType(typeof(Strip)).AddDependencyProperty<int>("Count", "the count")));
            Assert.DoesNotContain("DefaultStyleKey", Generate.Code(new PartialType(typeof(DialBase)).AddDependencyProperty<int>("Count", "the count")));
            Assert.DoesNotContain("DefaultStyleKey", Generate.Code(new PartialType(typeof(Dial)).SetOverrideDefaultStyleKey(false).AddDependencyProperty<int>("Count", "the count")));
        }

        [Fact]
        public void MetadataIsOverriddenWithTheClassOfTheDefaultMetadata()
        {
            // A value can be given directly or through a configuration callback. Either way the
            // override uses FrameworkPropertyMetadata and is compiled only outside SL3_0.
            string given = Generate.Lines(new PartialType(typeof(Strip)).AddMetadataOverride(DockPanel.DockProperty, Dock.Right));
            string configured = Generate.Lines(new PartialType(typeof(Strip)).AddMetadataOverride<Dock>(DockPanel.DockProperty, o => o.SetDefaultValue(Dock.Top)));

            Assert.Contains("static Strip()\n{\n#if !SL3_0\nDockPanel.DockProperty.OverrideMetadata(typeof(Strip), new FrameworkPropertyMetadata(Dock.Right));\n#endif", given);
            Assert.Contains("DockPanel.DockProperty.OverrideMetadata(typeof(Strip), new FrameworkPropertyMetadata(Dock.Top));", configured);
            // A metadata override declares no instance wrapper for the property.
            Assert.DoesNotContain("this.Dock", configured);
        }

        [Fact]
        public void FreezablesCreateInstancesOfTheirOwnType()
        {
            string code = Generate.Lines(new PartialType(typeof(Pen3)).AddDependencyProperty<double>("Width", "the width"));

            // The override returns a new instance of the generated type itself and is compiled
            // only outside SL3_0.
            Assert.Contains("/// <inheritdoc/>\nprotected override Freezable CreateInstanceCore()\n{\nreturn new Pen3();\n}", code);
            Assert.Contains("#if !SL3_0\n/// <inheritdoc/>\nprotected override Freezable CreateInstanceCore()", code);
            Assert.Contains("using Boilen.Restricted;", code);
            // Once the shim's own "self.IsFrozen" uses are removed, no other IsFrozen text
            // remains, so Pen3 gets no emulated Freezable members.
            Assert.DoesNotContain("IsFrozen", code.Replace("self.IsFrozen", ""));
            // PenBase gets no CreateInstanceCore.
            Assert.DoesNotContain("CreateInstanceCore", Generate.Code(new PartialType(typeof(PenBase)).AddDependencyProperty<double>("Width", "the width")));
        }

        [Fact]
        public void SilverlightFreezablesDeclareWhatTheShimsCall()
        {
            // Pen2 is expected to receive emulated Freezable members under SL3_0, with Freezable
            // aliased to DependencyObject.
            string code = Generate.Lines(new PartialType(typeof(Pen2))
                .AddDependencyProperty<Brush>("Fill", "the fill")
                .AddDependencyProperty<double>("Width", "the width"));

            Assert.Contains("#if SL3_0\nusing Freezable = DependencyObject;\n#endif", code);
            Assert.Contains("#if SL3_0\n#region Freezable Members\nprivate bool _IsFrozen_SL;\n", code);
            Assert.Contains("public event EventHandler Changed;\n\n/// <summary>\n/// Gets a value that indicates whether the object is modifiable.\n/// </summary>\npublic bool IsFrozen\n{\nget { return this._IsFrozen_SL; }\n}\n", code);
            // Freeze freezes the Fill brush through SafeFreeze before setting the flag.
            Assert.Contains("public void Freeze()\n{\nthis.Fill.SafeFreeze();\nthis._IsFrozen_SL = true;\n}", code);
            Assert.Contains("protected void OnSubpropertyChanged()\n{\nEventHandler handler = this.Changed;\nif (handler != null)\n{\nhandler(this, EventArgs.Empty);\n}\n}\n#endregion\n#endif", code);
            // If the object is frozen, the shim writes the old value back while the reverting flag
            // is set. The nested shim call caused by that write returns at once. The shim then
            // reports the read-only message through a GuardValue check that is given false. On an
            // allowed change it raises OnSubpropertyChanged.
            Assert.Contains("private static void WidthChangedShim(DependencyObject d, DependencyPropertyChangedEventArgs e)\n{\nPen2 self = (Pen2)d;\nif (self._Width_RevertingDependencyPropertyChange_SL)\nreturn;\n\n"
                + "if (self.IsFrozen)\n{\nself._Width_RevertingDependencyPropertyChange_SL = true;\nself.SetValue(Pen2.WidthProperty, e.OldValue);\nself._Width_RevertingDependencyPropertyChange_SL = false;\n"
                + "self.GuardValue(\"this\").Satisfies(false, \"Cannot set a property on object '{0}' because it is in a read-only state.\", self);\n}\n\nself.OnSubpropertyChanged();\n}", code);
            Assert.Contains("e.OldValue.SafeSubpropertyChanged(self.FillSubpropertyChanged_SL, false);", code);
        }
    }
}
