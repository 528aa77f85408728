/*
 * Turns multi-line ticker text into one line: NormalizeNewlines collapses each run of CR and LF
 * characters into one LF, then ToDisplayFormat replaces each LF with a bullet separator.
 */
using System.Text;

namespace WeatherMap
{
    public static class NewsTickerHelper
    {
        public static string ToDisplayFormat(string text)
        {
            if (text == null)
                return "";

            text = NormalizeNewlines(text);
            return text.Replace("\n", " • ");
        }

        public static string NormalizeNewlines(string text)
        {
            // Unlike ToDisplayFormat, this returns null for null. Any run collapses, so blank
            // lines vanish too: "a\r\n\r\nb" becomes "a\nb", which displays as "a • b".
            if (text == null) return text;

            var sb = new StringBuilder();
            bool wasNewline = false;
            foreach (char c in text)
            {
                if (c == '\r' || c == '\n')
                {
                    if (!wasNewline)
                    {
                        sb.Append('\n');
                    }
                    wasNewline = true;
                }
                else
                {
                    sb.Append(c);
                    wasNewline = false;
                }
            }
            return sb.ToString();
        }
    }
}
