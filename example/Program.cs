// Does what a T4 template does: builds a PartialType for each of the types in Types.cs and writes
// the generated half of each to <folder>/<TypeName>.g.cs.
namespace Example
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using Boilen.Primitives;
    using Boilen.Primitives.Members;
    using Example.Controls;
    using Example.Data;

    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly one argument, the output folder, is accepted; with any other count a usage
            // line goes to standard error and the process exits with code 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example FOLDER");
                return 2;
            }
            // CreateDirectory does nothing when the folder already exists, so a rerun reuses it
            // and overwrites the earlier generated files.
            Directory.CreateDirectory(args[0]);

            // Each Add call returns the PartialType, so the features chain; a lambda, where given,
            // configures just that one member.
            var gauge = new PartialType(typeof(Gauge))
                .AddDependencyProperty<double>("Value", "the value shown", p =>
                {
                    p.SetDefaultValue(0.0);
                    p.SetCoerce(Coerce.NonNegative);
                    p.SetChanged(Changed.Instance);
                    p.SetOptions(FrameworkPropertyMetadataOptions.AffectsRender);
                })
                .AddDependencyProperty<double>("Maximum", "the largest value", p => p.SetReadOnly(true))
                .AddDependencyProperty<string>("Caption", "the caption of an element on a gauge", p => p.SetAttached(true))
                .AddTemplatePart<FrameworkElement>("Needle")
                .AddEvent<EventHandler>("ValueCommitted", "the user commits a value");
            // Gauge's file is written before Person is built, so a failure while building Person
            // still leaves Gauge.g.cs in place.
            Write(args[0], "Gauge", gauge);

            var person = new PartialType(typeof(Person))
                .AddImmutableProperty<string>("Name", "the name of the person", p =>
                    p.AddGuard(Guard.NotNull(new Doc("Name", "name", "string"), "name", false), null))
                .AddImmutableProperty<int>("Age", "the age of the person in years", p => p.SetDefaultValue(0))
                .AddMutableProperty<string>("Nickname", "the name the person goes by")
                .AddLazyProperty<List<string>>("Tags", "the tags of the person", "new List<string>()")
                .AddConstantProperty("Kind", "the kind of record", "person")
                .ImplementINotifyPropertyChanged()
                .ImplementIEquatable("Name", "Age");
            Write(args[0], "Person", person);
            return 0;
        }

        private static void Write(string folder, string typeName, PartialType type)
        {
            // Run hands the generated text to the callback, which replaces any existing file; for
            // example, folder "out" and type "Person" give out/Person.g.cs.
            type.Run(text => File.WriteAllText(Path.Combine(folder, typeName + ".g.cs"), text));
        }
    }
}
