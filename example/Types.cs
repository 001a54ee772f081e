// The user's halves of the partial types that Program generates the other halves of.
// check-generated compiles this file together with the generated files.
namespace Example.Controls
{
    using System.Windows.Controls;

    /// <summary>A control that shows a value on a scale.</summary>
    public partial class Gauge : Control
    {
        private void OnValueChanged(double oldValue, double newValue)
        {
        }
    }
}

namespace Example.Data
{
    /// <summary>A person.</summary>
    public partial class Person
    {
    }
}
