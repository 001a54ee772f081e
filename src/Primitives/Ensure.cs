using System;
using System.Linq;

namespace Boilen.Primitives {
	/// <summary>Checks arguments and state, throwing the matching exception when a check fails.</summary>
	public static class Ensure {
		/// <summary>Throws <see cref="ArgumentNullException"/> when the values or any of them are null.</summary>
		public static void NotNull(params object[] values) {
			if (values == null || values.Any(v => v == null))
				throw new ArgumentNullException("values");
		}

		/// <summary>Throws <see cref="ArgumentNullException"/> for a null and <see cref="ArgumentException"/> for an empty string.</summary>
		public static void NotNullOrEmpty(string value) {
			if (value == null)
				throw new ArgumentNullException("value");
			if (value.Length == 0)
				throw new ArgumentException("The string is empty.", "value");
		}

		/// <summary>Throws <see cref="InvalidOperationException"/> with the formatted message when the condition is false.</summary>
		public static void Satisfies(bool condition, string format, params object[] args) {
			if (!condition)
				throw new InvalidOperationException(String.Format(format, args));
		}

		/// <summary>Throws <see cref="ArgumentException"/> for the parameter with the formatted message when the condition is false.</summary>
		public static void ArgSatisfies(bool condition, string paramName, string format, params object[] args) {
			if (!condition)
				throw new ArgumentException(String.Format(format, args), paramName);
		}
	}
}
