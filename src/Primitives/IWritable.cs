namespace Boilen.Primitives {
	/// <summary>An object that writes itself as generated code.</summary>
	public interface IWritable {
		/// <summary>Writes the object.</summary>
		/// <param name="writer">The writer to write to.</param>
		void Write(ICodeWriter writer);
	}
}
