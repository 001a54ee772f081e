using System;

namespace Boilen.Primitives {
	/// <summary>Opens a construct in generated code; disposing the returned object closes it.</summary>
	public static class Enclose {
		private const string IndentUnit = "    ";

		/// <summary>Writes <c>{</c> on its own line, indents the body and closes with <c>}</c> on its own line.</summary>
		public static IDisposable Braces(ICodeWriter writer) {
			writer.WriteLine("{");
			var indent = writer.PushIndent(IndentUnit);
			return new Closer(() => {
				indent.Dispose();
				writer.WriteLine("}");
			});
		}

		/// <summary>Indents the lines written until disposed.</summary>
		public static IDisposable Indent(ICodeWriter writer) {
			return writer.PushIndent(IndentUnit);
		}

		/// <summary>Writes <c>[</c> and, when disposed, <c>]</c> on the same line.</summary>
		public static IDisposable Brackets(ICodeWriter writer) {
			return Inline(writer, "[", "]");
		}

		/// <summary>Writes <c>(</c> and, when disposed, <c>)</c> on the same line.</summary>
		public static IDisposable Parenthesis(ICodeWriter writer) {
			return Inline(writer, "(", ")");
		}

		/// <summary>Ends the current line; disposing writes nothing.</summary>
		public static IDisposable NewLine(ICodeWriter writer) {
			writer.WriteLine();
			return new Closer(() => { });
		}

		/// <summary>Writes <c>#region name</c> and, when disposed, <c>#endregion</c>.</summary>
		public static IDisposable Region(ICodeWriter writer, string name) {
			writer.WriteLine("#region " + name);
			return new Closer(() => writer.WriteLine("#endregion"));
		}

		/// <summary>Writes the formatted start line and, when disposed, the formatted end line.</summary>
		public static IDisposable Format(ICodeWriter writer, string start, string end, params object[] args) {
			writer.WriteLine(String.Format(start, args));
			return new Closer(() => writer.WriteLine(String.Format(end, args)));
		}

		private static IDisposable Inline(ICodeWriter writer, string start, string end) {
			writer.Write(start);
			return new Closer(() => writer.Write(end));
		}

		private sealed class Closer : IDisposable {
			private readonly Action close_;

			public Closer(Action close) {
				close_ = close;
			}

			public void Dispose() {
				close_();
			}
		}
	}
}
