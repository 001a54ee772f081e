namespace Boilen.Primitives.Members {
	public sealed partial class InitializationMember {
		/// <summary>
		/// Initializes a new instance of the InitializationMember class whose value is a fixed string.
		/// </summary>
		/// <param name="name">The name of the member to initialize.</param>
		/// <param name="type">The type of the constructor parameter, or empty for a literal value.</param>
		/// <param name="isTypeRequired">Whether <paramref name="type"/> must be given.</param>
		/// <param name="value">The literal value or the name of the constructor parameter.</param>
		private InitializationMember(string name, string type, bool isTypeRequired, string value)
			: this(name, type, isTypeRequired, value, writer => writer.Write(value)) {
		}
	}
}
