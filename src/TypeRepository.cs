using Boilen.Primitives;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Text;
using System.Linq;


namespace Boilen.Primitives {
    /// <summary>Provides information about types for use in generated code.</summary>
    public sealed class TypeRepository {
        /// <summary>Gets the namespaces used by the types that have been passed to this object.</summary>
        /// <value>The namespaces used by the types that have been passed to this object.</value>
        public IEnumerable<string> UsedNamespaces {
            // Empty namespaces, which come from template types without a namespace, are kept in
            // the list but never emitted as usings.
            get { return namespaces_.Where(n => n.Length > 0); }
        }

        /// <summary>Specifies that every use of the given type in generated code should be in terms of the given alias name.</summary>
        /// <param name="type">The type to alias.</param>
        /// <param name="alias">The alias name to use for instances of this type in generated code.</param>
        /// <returns>An object that removes the alias when disposed.</returns>
        public static IDisposable AddGlobalAlias(Type type, string alias) {
            Ensure.NotNull(type);
            Ensure.NotNullOrEmpty(alias);

            // Static and shared by every repository; a later call for the same type overwrites the
            // earlier alias.
            AliasedTypes[type] = alias;

            // Disposing removes the alias for the type outright, even if another call has since
            // replaced it, so nested aliases of one type do not restore the outer one.
            return new RemoveGlobalAlias(type);
        }

        /// <summary>Specifies that code must include a using for the given namespace.</summary>
        /// <param name="nmspace">The namespace to add.</param>
        public void AddNamespace(string nmspace) {
            Ensure.NotNull(nmspace);

            // Keeps first-insertion order and drops duplicates; a linear search is used.
            if(!namespaces_.Contains(nmspace))
                namespaces_.Add(nmspace);
        }

        /// <summary>Specifies that code must include a using for the given type.</summary>
        /// <param name="type">The type whose namespace to add.</param>
        public void AddNamespace(Type type) {
            Ensure.NotNull(type);

            string nmspace = GetTypeNamespaceCore(type);

            AddNamespace(nmspace);
        }

        /// <summary>Gets the namespace for a type.</summary>
        /// <param name="type">The type whose namespace to return.</param>
        /// <returns>The namespace of <paramref name="type"/>.</returns>
        public string GetTypeNamespace(Type type) {
            Ensure.NotNull(type);

            return GetTypeNamespaceCore(type);
        }

        /// <summary>Gets the name to use in generated code for a type.</summary>
        /// <param name="type">The type whose name to format.</param>
        /// <returns>The name to use in generated code for <paramref name="type"/>.</returns>
        public string GetTypeName(Type type) {
            Ensure.NotNull(type);

            // Memoized per instance, so the namespace is recorded only on the first request for a
            // type; an alias added or removed later does not change a cached name.
            if(!typeNames_.ContainsKey(type))
                typeNames_[type] = GetTypeNameCore(type);

            return typeNames_[type];
        }

        /// <summary>Gets the simple name to use for a type, that is, the generic version, if it exists, else, the full name.</summary>
        /// <param name="type">The type whose simple name to return.</param>
        /// <returns>The simple name of <paramref name="type"/>.</returns>
        public string GetSimpleTypeName(Type type) {
            Ensure.NotNull(type);

            // Needed for when another ImmutableType is used as a FieldTypeName.
            // {B07A1704-7461-40ad-A5AF-E9C6B5CBF548}
            if(type.IsArray)
                return GetSimpleTypeName(type.GetElementType());

            // Strips the generic arity suffix, e.g. "List`1" becomes "List"; an index of 0 is left
            // alone.
            string name = CommonTypes.ContainsKey(type) ? CommonTypes[type] : type.Name;
            int aritySuffixIndex = name.IndexOf('`');

            if(aritySuffixIndex > 0)
                name = name.Substring(0, aritySuffixIndex);

            return name;
        }
    
        /// <summary>Gets the name to display for built-in types.</summary>
        /// <value>Dictionary of type name to common BCL type names.</value>
        private static readonly Dictionary<Type, string> CommonTypes = new Dictionary<Type, string> {
            { typeof(void), "void"   },
            { typeof(object), "object" },
            { typeof(bool),   "bool"   },
            { typeof(char),   "char"   },
            { typeof(int),    "int"    },
            { typeof(uint),   "uint"   },
            { typeof(long),   "long"   },
            { typeof(double), "double" },
            { typeof(string), "string" },
        };

        /// <summary>Gets the name to display for aliased types.</summary>
        /// <value>Dictionary of type name to aliased type names.</value>
        private static readonly Dictionary<Type, string> AliasedTypes = new Dictionary<Type, string>();
    
        /// <summary>Gets the Colors defined by the framework.</summary>
        /// <value>The Colors defined by the framework.</value>
        private static readonly Dictionary<Color, string> Colors =
            typeof(Colors).GetProperties(BindingFlags.Static | BindingFlags.Public).Distinct(new PropertyComparer()).ToDictionary(
                p => (Color) p.GetValue(null, null),
                p => p.Name);

        /// <summary>The namespaces used by the types that have been passed to this object.</summary>
        private readonly List<string> namespaces_ = new List<string>();

        /// <summary>The names already computed for types.</summary>
        private readonly Dictionary<Type, string> typeNames_ = new Dictionary<Type, string>();
    
        /// <summary>Formats a constant value.</summary>
        /// <typeparam name="T">The type of value to format.</typeparam>
        /// <param name="value">The value to format.</param>
        /// <param name="silverlight">Indicates whether to create markup for Silverlight.</param>
        /// <returns>The formatted representation of <paramref name="value"/>.</returns>
        public string GetValueString<T>(T value, bool silverlight = false) {
            // Must come first, since ToString below would throw on null.
            if(value == null)
                return "null";

            var str = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

            if(value is string)
                return EscapeString(str);

            // Flags enums format as "A, B", so each part is qualified and joined, e.g.
            // "FontStyles.A | FontStyles.B".
            if(typeof(T).IsEnum) {
                var values = str.Split(',');
                var valueTypeName = GetTypeName(typeof(T));

                return values.Join(" | ", (i, flag) => valueTypeName + "." + flag.Trim());
            }

            var b = value as bool?;

            if(b.HasValue)
                return b.Value ? "true" : "false";

            var d = value as double?;

            // Only non-finite doubles get special spelling; finite values fall through to ToString
            // at the end.
            if(d.HasValue) {
                if(Double.IsNaN(d.Value))
                    return "double.NaN";

                if(Double.IsPositiveInfinity(d.Value))
                    return "double.PositiveInfinity";

                if(Double.IsNegativeInfinity(d.Value))
                    return "double.NegativeInfinity";
            }

            var size = value as Size?;

            if(size.HasValue) {
                // Checked before reading Width and Height, because the empty size is not a pair of
                // ordinary finite numbers.
                if(size.Value.IsEmpty)
                    return "Size.Empty";

                string w = GetValueString(size.Value.Width,  silverlight),
                       h = GetValueString(size.Value.Height, silverlight);
            
                return string.Format("new {0}({1}, {2})", typeof(Size).Name, w, h);
            }

            var p = value as Point?;

            if(p.HasValue) {
                string x = GetValueString(p.Value.X, silverlight),
                       y = GetValueString(p.Value.Y, silverlight);

                return string.Format("new {0}({1}, {2})", typeof(Point).Name, x, y);
            }

            var t = value as Thickness?;

            if(t.HasValue) {
                string top = GetValueString(t.Value.Top,    silverlight),
                       left = GetValueString(t.Value.Left,   silverlight),
                       right = GetValueString(t.Value.Right,  silverlight),
                       bottom = GetValueString(t.Value.Bottom, silverlight);
            
                // Compares the formatted strings, so four equal sides collapse to the
                // single-argument form, e.g. "new Thickness(5)".
                bool allSame = new HashSet<string> { top, left, right, bottom }.Count == 1;

                string format = "new {0}({1}" + (allSame ? "" : ", {2}, {3}, {4}") + ")";

                // Argument order is left, top, right, bottom to match the constructor; slots 2 to
                // 4 are ignored when all sides are equal.
                return string.Format(format, typeof(Thickness).Name, left, top, right, bottom);
            }
        
            var brush = value as SolidColorBrush;

            if(brush != null) {
                Color c = brush.Color;
                string colorName = GetColorName(c), newFormat;

                // Unnamed colors get an explicit ARGB call in hex; named ones use Colors under
                // Silverlight, which has no Brushes class, and Brushes otherwise.
                if(colorName == null) {
                    newFormat = "new SolidColorBrush(Color.FromArgb(0x{1:x}, 0x{2:x}, 0x{3:x}, 0x{4:x}))";
                } else if(silverlight) {
                    newFormat = "new SolidColorBrush(Colors.{0})";
                } else {
                    newFormat = "Brushes.{0}";
                }

                // Passes every value; each format uses only the slots it names, so colorName may
                // be null here.
                return string.Format(newFormat, colorName, c.A, c.R, c.G, c.B);
            }

            var typeValue = value as Type;

            if(typeValue != null)
                return string.Format("typeof({0})", GetTypeName(typeValue));

            // Other types fall back to their invariant-culture text.
            return str;
        }
    
        /// <summary>Formats a string.</summary>
        /// <param name="value">The string to format.</param>
        /// <returns>The formatted representation of <paramref name="value"/>.</returns>
        public static string EscapeString(string value) {
            return value.Length == 0 ? "string.Empty" : '"' + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + '"';
        }
    
        /// <summary>Gets the name of the given color if it is in the <see cref="Colors"/> static class, else, null.</summary>
        /// <param name="color">The color whose name to get.</param>
        /// <returns>The name of <paramref name="color"/> if it is in the <see cref="Colors"/> static class, else, null.</returns>
        private static string GetColorName(Color color) {
            // Keys are color values, so two framework names for the same ARGB map to one name, the
            // one kept by Distinct.
            return Colors.ContainsKey(color) ? Colors[color] : null;
        }

        /// <summary>Gets the namespace for a type.</summary>
        /// <param name="type">The type whose namespace to return.</param>
        /// <returns>The namespace of <paramref name="type"/>.</returns>
        private static string GetTypeNamespaceCore(Type type) {
            // Needed for when another ImmutableType is used as a FieldTypeName.
            // {B07A1704-7461-40ad-A5AF-E9C6B5CBF548}
            if(type.IsArray)
                return GetTypeNamespaceCore(type.GetElementType());

            // Precedence: template attribute, then alias attribute, then a global alias, then the
            // real namespace.
            var templateAttribute = type.GetAttribute<TemplateTypeAttribute>();

            if(templateAttribute != null)
                return templateAttribute.Namespace ?? "";

            var aliasAttribute = type.GetAttribute<AliasTypeAttribute>();

            if(aliasAttribute != null)
                return GetAliasTypeNamespaceCore(type.Name, aliasAttribute.Alias);

            if(AliasedTypes.ContainsKey(type))
                return GetAliasTypeNamespaceCore(AliasedTypes[type], type);

            return type.Namespace;
        }

        private static string GetAliasTypeNamespaceCore(string alias, Type aliasedType) {
            // Produces a using-alias directive body, e.g. "Foo = System.Windows.Size", stored as
            // if it were a namespace.
            return alias + " = " + aliasedType.FullName;
        }
    
        /// <summary>Gets the name to use in generated code for a type.</summary>
        /// <param name="type">The type whose name to format.</param>
        /// <returns>The name to use in generated code for <paramref name="type"/>.</returns>
        private string GetTypeNameCore(Type type) {
            string nmspace = GetTypeNamespaceCore(type);

            // Recording the namespace is a side effect of naming; generic arguments add theirs
            // through the recursive GetTypeName calls.
            if(!string.IsNullOrEmpty(nmspace))
                AddNamespace(nmspace);

            if(type.IsGenericType) {
                // Appends each argument plus ", " and then overwrites the last comma with '>' and
                // drops the trailing space, e.g. "Dictionary<int, string>".
                return type.GetGenericArguments().Aggregate(
                    new StringBuilder(type.Name.Substring(0, type.Name.IndexOf('`')) + "<"),
                    (sb, t) => sb.Append(GetTypeName(t)).Append(", "),
                    sb => { sb[sb.Length - 2] = '>'; return sb.ToString(0, sb.Length - 1); }
                );
            }

            if(CommonTypes.ContainsKey(type))
                return CommonTypes[type];

            if(AliasedTypes.ContainsKey(type))
                return AliasedTypes[type];

            if(type.IsArray) {
                int rank = type.GetArrayRank();
                var elem = type.GetElementType();

                // Rank 1 gives "[]" and rank 2 gives "[,]"; jagged arrays recurse on the element
                // type.
                return GetTypeNameCore(elem) + "[" + new string(',', rank - 1) + "]";
            }

            return type.Name;
        }
    
        /// <summary>Compares properties by their values, not by reference.</summary>
        private sealed class PropertyComparer : IEqualityComparer<PropertyInfo> {
            /// <summary>Called when the set is enumerated.</summary>
            /// <param name="x">The first item to compare.</param>
            /// <param name="y">The second item to compare.</param>
            public bool Equals(PropertyInfo x, PropertyInfo y) {
                // Compares the property values rather than the PropertyInfo objects, so Distinct
                // drops colors that share an ARGB value.
                object xValue = x.GetValue(null, null),
                       yValue = y.GetValue(null, null);

                return Object.Equals(xValue, yValue);
            }

            /// <summary>Called when the set is enumerated.</summary>
            /// <param name="obj">The object whose hash code is returned.</param>
            public int GetHashCode(PropertyInfo obj) {
                object value = obj.GetValue(null, null);

                return value.GetHashCode();
            }
        }

        /// <summary>
        /// Removes the global alias for the type when disposed.
        /// </summary>
        private sealed class RemoveGlobalAlias : IDisposable {
            private readonly Type type_;

            public RemoveGlobalAlias(Type type) {
                type_ = type;
            }

            public void Dispose() {
                AliasedTypes.Remove(type_);
            }
        }
    }
}
