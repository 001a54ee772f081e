/*
 * Model types for the generator tests. They include empty partial classes and structs to receive
 * generated members, and base types whose constructor, Equals or property-change notification the
 * generated code builds on. Also here are attributed alias and template types, an event delegate
 * with its args, and WPF element subclasses under Controls. The assembly attribute turns off
 * xUnit's parallel test runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Boilen.Tests.Models
{
    public partial class Person { }

    public partial struct Point3 { }

    public sealed partial class Token { }

    public class Entity
    {
        /// <summary>
        /// This is the only constructor, and it takes id and label, so a generated Order
        /// constructor must forward both.
        /// </summary>
        protected Entity(int id, string label) { }
    }

    public partial class Order : Entity
    {
        /// <summary>
        /// Order's own constructor passes fixed values to the base and takes no parameters.
        /// </summary>
        protected Order() : base(0, null) { }
    }

    public class EquatableBase : IEquatable<EquatableBase>
    {
        public virtual bool Equals(EquatableBase other) { return other != null; }
    }

    public partial class Employee : EquatableBase { }

    public class NotifyingBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public partial class Customer : NotifyingBase { }

    [AliasType(typeof(Size))]
    public struct Extent { }

    [TemplateType("Generated.Models")]
    public partial class Template { }

    public delegate void ValueEventHandler(object sender, ValueEventArgs e);

    /// <summary>Event data without XML docs, so none can be copied.</summary>
    public class ValueEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments are accepted but not stored.
        /// </summary>
        public ValueEventArgs(double oldValue, double newValue) { }
    }
}

namespace Boilen.Tests.Controls
{
    public partial class Dial : Control { }

    public abstract partial class DialBase : Control { }

    public partial class Strip : Panel { }

    public partial class Run2 : FrameworkContentElement { }

    public partial class Pen2 : Freezable
    {
        /// <summary>
        /// Freezable subclasses must supply CreateInstanceCore, which WPF uses to create new
        /// instances, for example when cloning.
        /// </summary>
        protected override Freezable CreateInstanceCore() { return new Pen2(); }
    }

    public abstract partial class PenBase : Freezable { }

    public partial class Pen3 : Pen2 { }

    public partial class Marker : UIElement { }
}
