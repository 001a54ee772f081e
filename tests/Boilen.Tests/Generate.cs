using System;

using Boilen.Primitives;

namespace Boilen.Tests
{
    /// <summary>Runs a partial type the way a template does and returns the generated code.</summary>
    internal static class Generate
    {
        public static string Code(PartialType type)
        {
            string code = null;
            type.Run(text => code = text);
            return code;
        }

        /// <summary>The code with each line trimmed, so that expectations need not repeat indentation.</summary>
        public static string Lines(PartialType type)
        {
            var lines = Code(type).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            return string.Join("\n", Array.ConvertAll(lines, l => l.Trim()));
        }
    }
}
