// Stand-in for the WPF assembly PresentationCore, which does not run under Mono. It holds only the
// types and members that the library touches, with the real members' kinds and signatures, so that
// the library, compiled against the real reference assemblies, binds to them by name.
namespace System.Windows
{
    /// <summary>Stand-in for the base class of elements.</summary>
    public class UIElement : DependencyObject
    {
    }

    /// <summary>Stand-in for the metadata of UI element properties.</summary>
    public class UIPropertyMetadata : PropertyMetadata
    {
        public UIPropertyMetadata(object defaultValue)
            : base(defaultValue)
        {
        }
    }
}

namespace System.Windows.Media
{
    /// <summary>Stand-in for the visual tree queries; no tree is kept here.</summary>
    public static class VisualTreeHelper
    {
    }

    /// <summary>Stand-in for an ARGB color.</summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public bool Equals(Color color)
        {
            return A == color.A && R == color.R && G == color.G && B == color.B;
        }

        public override bool Equals(object o)
        {
            return o is Color && Equals((Color)o);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }

    /// <summary>Stand-in for the named colors; a few of them.</summary>
    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(0xff, 0x00, 0x00, 0x00); } }
        public static Color Blue { get { return Color.FromArgb(0xff, 0x00, 0x00, 0xff); } }
        public static Color Red { get { return Color.FromArgb(0xff, 0xff, 0x00, 0x00); } }
        public static Color Transparent { get { return Color.FromArgb(0x00, 0xff, 0xff, 0xff); } }
        public static Color White { get { return Color.FromArgb(0xff, 0xff, 0xff, 0xff); } }
    }

    /// <summary>Stand-in for the base class of brushes.</summary>
    public abstract class Brush : Freezable
    {
    }

    /// <summary>Stand-in for a brush of one color.</summary>
    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }

        protected override Freezable CreateInstanceCore()
        {
            return new SolidColorBrush(Color);
        }
    }
}
