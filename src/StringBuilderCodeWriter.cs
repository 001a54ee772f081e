/*
 * Concrete CodeWriter that appends all output to an in-memory StringBuilder, which can be read
 * whole through ToString or split into lines by GetLines.
 */
using System;
using System.Text;


namespace Boilen.Primitives {
    public sealed class StringBuilderCodeWriter : CodeWriter {
        public static readonly string[] EmptyLines = new [] { "" };

        private readonly StringBuilder writer_ = new StringBuilder();

        public override string ToString() {
            return writer_.ToString();
        }

        public string[] GetLines() {
            // This splits on Environment.NewLine, the separator that AppendLine writes, so output
            // that ends with a newline gives a final empty element.
            return ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        protected override void WriteCore(string value) {
            writer_.Append(value);
        }

        protected override void WriteLineCore(string value) {
            writer_.AppendLine(value);
        }
    }
}
