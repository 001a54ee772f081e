/*
 * Abstract writer for generated source that puts the pushed indents in front of each new line,
 * while subclasses supply the raw output through WriteCore and WriteLineCore. The afterNewline_
 * flag tracks whether the next write starts a line. PushIndent returns a disposable that pops
 * whatever indent is on top, so indent scopes must be disposed in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Boilen.Primitives {
    public abstract class CodeWriter : ICodeWriter {
        /// <summary>
        /// Starts true so that the very first write of the output is indented too.
        /// </summary>
        private bool afterNewline_ = true;
        private readonly Stack<string> indents_ = new Stack<string>();

        public IDisposable PushIndent(string indent) {
            indents_.Push(indent);

            return new Indent(() => indents_.Pop());
        }

        public void Write(string value) {
            WriteIndent(false);

            WriteCore(value);
        }

        public void Write(string format, params object[] args) {
            var line = String.Format(format, args);

            Write(line);
        }

        public void WriteUnindented(string format, params object[] args) {
            // If the writer is mid-line, this starts a new line; clearing the flag before Write
            // makes WriteIndent skip the indents, so the text begins at column zero.
            var linebreak = afterNewline_ ? "" : Environment.NewLine;
            afterNewline_ = false;

            Write(linebreak + format, args);
        }

        /// <summary>
        /// No WriteIndent call here, so an empty line gets no trailing indent whitespace.
        /// </summary>
        public void WriteLine() {
            WriteLineCore("");

            afterNewline_ = true;
        }

        public void WriteLine(string value) {
            WriteIndent(true);

            WriteLineCore(value);
        }

        public void WriteLine(string format, params object[] args) {
            var line = String.Format(format, args);

            WriteLine(line);
        }

        public void WriteLineUnindented(string format, params object[] args) {
            WriteUnindented(format, args);
            WriteLine();
        }

        protected abstract void WriteCore(string value);
        protected abstract void WriteLineCore(string value);
    
        private void WriteIndent(bool willBeAfterNewline) {
            // A stack enumerates newest first, so Reverse writes the outermost indent first; for
            // example, pushing "  " and then "\t" starts each line with "  \t".
            if(afterNewline_)
                foreach(string indent in indents_.Reverse())
                    WriteCore(indent);

            afterNewline_ = willBeAfterNewline;
        }

        private sealed class Indent : IDisposable {
            private readonly Action dispose_;

            public Indent(Action dispose) {
                dispose_ = dispose;
            }

            public void Dispose() {
                dispose_();
            }
        }
    }
}
