// Stand-in for the WPF assembly PresentationFramework, which does not run under Mono. It holds only
// the types and members that the library touches, with the real members' kinds, signatures and enum
// values, so that the library, compiled against the real reference assemblies, binds to them by name.
namespace System.Windows
{
    /// <summary>Stand-in for the metadata options of framework properties.</summary>
    [Flags]
    public enum FrameworkPropertyMetadataOptions
    {
        None = 0,
        AffectsMeasure = 1,
        AffectsArrange = 2,
        AffectsParentMeasure = 4,
        AffectsParentArrange = 8,
        AffectsRender = 16,
        Inherits = 32,
        OverridesInheritanceBehavior = 64,
        NotDataBindable = 128,
        BindsTwoWayByDefault = 256,
        Journal = 1024,
        SubPropertiesDoNotAffectRender = 2048,
    }

    /// <summary>Stand-in for the metadata of framework properties.</summary>
    public class FrameworkPropertyMetadata : UIPropertyMetadata
    {
        public FrameworkPropertyMetadata(object defaultValue)
            : base(defaultValue)
        {
        }
    }

    /// <summary>Stand-in for the base class of framework elements.</summary>
    public class FrameworkElement : UIElement
    {
        protected internal static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register(
            "DefaultStyleKey", typeof(object), typeof(FrameworkElement), new FrameworkPropertyMetadata(null));
    }

    /// <summary>Stand-in for the base class of framework content elements.</summary>
    public class FrameworkContentElement : DependencyObject
    {
        protected internal static readonly DependencyProperty DefaultStyleKeyProperty = DependencyProperty.Register(
            "DefaultStyleKey", typeof(object), typeof(FrameworkContentElement), new FrameworkPropertyMetadata(null));
    }

    /// <summary>Stand-in for the thickness of a frame.</summary>
    public struct Thickness
    {
        public Thickness(double uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
            : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    /// <summary>Stand-in for the attribute that names a part of a control template.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TemplatePartAttribute : Attribute
    {
        public string Name { get; set; }
        public Type Type { get; set; }
    }
}

namespace System.Windows.Controls
{
    /// <summary>Stand-in for the base class of templated controls.</summary>
    public class Control : FrameworkElement
    {
    }

    /// <summary>Stand-in for the base class of panels.</summary>
    public abstract class Panel : FrameworkElement
    {
    }

    /// <summary>Stand-in for the side to which a child of a dock panel is docked.</summary>
    public enum Dock
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
    }

    /// <summary>Stand-in for the panel that docks its children.</summary>
    public class DockPanel : Panel
    {
        public static readonly DependencyProperty DockProperty = DependencyProperty.RegisterAttached(
            "Dock", typeof(Dock), typeof(DockPanel), new FrameworkPropertyMetadata(Dock.Left));

        public static Dock GetDock(UIElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            return (Dock)element.GetValue(DockProperty);
        }

        public static void SetDock(UIElement element, Dock dock)
        {
            if (element == null)
                throw new ArgumentNullException("element");
            element.SetValue(DockProperty, dock);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>Stand-in for the base class of controls with a value in a range.</summary>
    public abstract class RangeBase : Control
    {
        protected virtual void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
        }
    }
}
