using System;
using System.Linq;
using System.Text;

namespace SollaZa.Registration
{
    public static class KeyParser
    {
        public const int KeyLength = 16;

        /// <summary>
        /// Formats the 8 key bytes as 16 uppercase hex digits in four groups of four, for example
        /// "0A1B-2C3D-4E5F-6A7B".
        /// </summary>
        public static string KeyToString(ProductKey key)
        {
            byte[] bytes = key.ToByteArray();
            return string.Format("{0:X2}{1:X2}-{2:X2}{3:X2}-{4:X2}{5:X2}-{6:X2}{7:X2}",
                bytes[0], bytes[1], bytes[2], bytes[3], bytes[4], bytes[5], bytes[6], bytes[7]);
        }

        public static bool IsValidChar(char c)
        {
            c = char.ToUpper(c);
            return char.IsDigit(c) ||
                (c >= 'A' && c <= 'F');
        }
        /// <summary>
        /// Drops dashes, spaces and any other non-hex character, and uppercases the rest. This is
        /// why a pasted key with separators or lowercase still parses.
        /// </summary>
        public static string GetValidChars(string text)
        {
            StringBuilder sb = new StringBuilder(KeyLength);
            for (int i = 0; i < text.Length; i++)
            {
                if (IsValidChar(text[i])){
                    sb.Append(char.ToUpper(text[i]));
                }
            }

            return sb.ToString();
        }

        public static ProductKey StringToKey(string text)
        {
            text = GetValidChars(text);

            // After filtering there must be exactly 16 hex digits, two per byte. Anything else
            // throws ArgumentException, which callers catch.
            if (text.Length != KeyLength)
            {
                throw new ArgumentException("Key text is not correctly formatted");
            }

            byte[] bytes = new byte[8];

            for (int i = 0; i < bytes.Length; i++)
            {
                string byteText = text[i * 2].ToString() + text[i * 2 + 1].ToString();
                bytes[i] = byte.Parse(byteText, System.Globalization.NumberStyles.HexNumber);
            }

            return new ProductKey(bytes);
        }
    }
}
