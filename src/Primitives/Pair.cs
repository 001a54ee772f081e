namespace Boilen.Primitives {
	/// <summary>A step of generated code: how it is written, whether it is, and whether a blank line follows.</summary>
	public sealed class Pair<T1, T2, T3> {
		/// <summary>Initializes a new <see cref="Pair{T1, T2, T3}"/>.</summary>
		public Pair(T1 write, T2 enable, T3 separate) {
			Write = write;
			Enable = enable;
			Separate = separate;
		}

		/// <summary>Gets the first value.</summary>
		public T1 Write { get; private set; }

		/// <summary>Gets the second value.</summary>
		public T2 Enable { get; private set; }

		/// <summary>Gets the third value.</summary>
		public T3 Separate { get; private set; }
	}
}
