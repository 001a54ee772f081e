using System;
using System.Collections.Generic;
using System.Linq;

using Boilen.Primitives.Members;

namespace Boilen.Primitives {
	/// <summary>Helpers shared by the generator.</summary>
	public static class Util {
		/// <summary>Makes the first character upper case, e.g. "isEnabled" gives "IsEnabled".</summary>
		public static string Capitalize(string value) {
			return String.IsNullOrEmpty(value) ? value : Char.ToUpperInvariant(value[0]) + value.Substring(1);
		}

		/// <summary>Makes the first character lower case, e.g. "IsEnabled" gives "isEnabled".</summary>
		public static string Lowercase(string value) {
			return String.IsNullOrEmpty(value) ? value : Char.ToLowerInvariant(value[0]) + value.Substring(1);
		}

		/// <summary>Joins strings with a separator.</summary>
		public static string Join(IEnumerable<string> values, string separator) {
			return String.Join(separator, values);
		}

		/// <summary>Joins the text of each item, given its index, with a separator.</summary>
		public static string Join<T>(this IEnumerable<T> source, string separator, Func<int, T, string> item) {
			return Join(source, (i, last) => separator, item);
		}

		/// <summary>Joins the text of each item; <paramref name="separator"/> gets the index of the item it
		/// comes before and whether that item is the last one.</summary>
		public static string Join<T>(IEnumerable<T> source, Func<int, bool, string> separator, Func<int, T, string> item) {
			var items = source.ToArray();
			return String.Concat(items.Select((value, i) => (i > 0 ? separator(i, i == items.Length - 1) : "") + item(i, value)));
		}

		/// <summary>Performs an action on each item; <paramref name="between"/> runs after item i whenever another
		/// item follows, and is told whether that next item is the last one.</summary>
		public static void Iterate<T>(this IEnumerable<T> source, Action<int, bool> between, Action<int, T> action) {
			var items = source.ToArray();
			for (int i = 0; i < items.Length; i++) {
				action(i, items[i]);
				if (i + 1 < items.Length)
					between(i, i + 2 == items.Length);
			}
		}

		/// <summary>Gets the extensions used by any of the members; null members are skipped.</summary>
		public static Extensions GetUsedExtensions(IEnumerable<Member> members) {
			return members.Where(m => m != null).Aggregate(Extensions.None, (e, m) => e | m.UsedExtensions);
		}

		/// <summary>Gets the extensions used by any of the members; null members are skipped.</summary>
		public static Extensions GetUsedExtensions(params Member[] members) {
			return GetUsedExtensions(members.AsEnumerable());
		}

		/// <summary>Gets the attribute of a type, inherited ones included, or null.</summary>
		public static T GetAttribute<T>(this Type type) where T : Attribute {
			return (T)Attribute.GetCustomAttribute(type, typeof(T), true);
		}
	}
}
