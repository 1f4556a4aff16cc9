/*
 * Text helpers that cut a string to a length, word-wrap it to a line width, or decode a hex string
 * into text.
 */
using System;
using System.Text;

namespace Garverio.Utils
{
    public static class StringsUtils
    {
        /// <summary>
        /// Cuts the text to maxLength characters; with ellipsis, a cut text ends with "." within the
        /// same length.
        /// </summary>
        public static string SetMaxLength(this string text, int maxLength, bool ellipsis)
        {
            if (text == null || text.Length <= maxLength)
                return text;
            // Example: "Tavolo 12" with maxLength 6 and ellipsis gives "Tavol."; with maxLength 1
            // there is no room for the dot, so one plain character is kept.
            if (ellipsis && maxLength > 1)
                return text.Substring(0, maxLength - 1) + ".";
            return text.Substring(0, maxLength);
        }

        /// <summary>Word-wraps to lines of at most maxLineChars, keeping the line breaks given.</summary>
        public static string WrapText(string text, int maxLineChars)
        {
            if (string.IsNullOrEmpty(text) || maxLineChars <= 0)
                return text;
            var result = new StringBuilder();
            // CRLF becomes LF before the split, so either break style keeps its lines; each kept
            // break is written back as Environment.NewLine.
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                if (l > 0)
                    result.Append(Environment.NewLine);
                var line = new StringBuilder();
                foreach (string word in lines[l].Split(' '))
                {
                    string rest = word;
                    // A word longer than the width is emitted in full-width chunks, each on its
                    // own line, after the pending line is flushed; with width 4, "abcdefghij"
                    // gives "abcd" and "efgh", and "ij" goes on as an ordinary word.
                    while (rest.Length > maxLineChars)
                    {
                        if (line.Length > 0)
                        {
                            result.Append(line).Append(Environment.NewLine);
                            line.Clear();
                        }
                        result.Append(rest.Substring(0, maxLineChars)).Append(Environment.NewLine);
                        rest = rest.Substring(maxLineChars);
                    }
                    // The rest joins the current line after one space if it fits: with width 10,
                    // "pay the bill" builds "pay the" (7 characters), then 7+1+4 = 12 exceeds 10,
                    // so "bill" starts a new line.
                    if (line.Length > 0 && line.Length + 1 + rest.Length > maxLineChars)
                    {
                        result.Append(line).Append(Environment.NewLine);
                        line.Clear();
                    }
                    else if (line.Length > 0)
                        line.Append(' ');
                    line.Append(rest);
                }
                result.Append(line);
            }
            return result.ToString();
        }

        /// <summary>
        /// Decodes pairs of hex digits into text ("" gives ""), its lines separated by
        /// Environment.NewLine.
        /// </summary>
        public static string HexStringToString(this string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return "";
            // Pairs are read from the start; an odd last digit is ignored, and a pair that is not
            // hex makes Convert.ToByte throw FormatException. Encoding.Default is the system code
            // page on .NET Framework and UTF-8 on .NET Core.
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            // CRLF and a lone LF both become Environment.NewLine; a lone CR is kept.
            return Encoding.Default.GetString(bytes).Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }
    }
}
