using System;

namespace Boilen.Primitives {
	/// <summary>Writes generated code, line by line, with a stack of indents.</summary>
	public interface ICodeWriter {
		/// <summary>Pushes an indent that is written at the start of every following line.</summary>
		/// <param name="indent">The text of the indent.</param>
		/// <returns>An object that pops the indent when disposed.</returns>
		IDisposable PushIndent(string indent);

		/// <summary>Writes a value on the current line.</summary>
		/// <param name="value">The text to write.</param>
		void Write(string value);

		/// <summary>Writes a formatted value on the current line.</summary>
		/// <param name="format">The composite format.</param>
		/// <param name="args">The format arguments.</param>
		void Write(string format, params object[] args);

		/// <summary>Writes a formatted value at the start of a line of its own.</summary>
		/// <param name="format">The composite format.</param>
		/// <param name="args">The format arguments.</param>
		void WriteUnindented(string format, params object[] args);

		/// <summary>Ends the current line.</summary>
		void WriteLine();

		/// <summary>Writes a value and ends the line.</summary>
		/// <param name="value">The text to write.</param>
		void WriteLine(string value);

		/// <summary>Writes a formatted value and ends the line.</summary>
		/// <param name="format">The composite format.</param>
		/// <param name="args">The format arguments.</param>
		void WriteLine(string format, params object[] args);

		/// <summary>Writes a formatted value on a line of its own.</summary>
		/// <param name="format">The composite format.</param>
		/// <param name="args">The format arguments.</param>
		void WriteLineUnindented(string format, params object[] args);
	}
}
