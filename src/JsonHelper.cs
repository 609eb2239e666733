using System;
using System.Text;

namespace WindowSwap
{
    public static class JsonHelper
    {
        /// <summary>
        /// Replaces the JavaScript string escapes in the text (\uXXXX, \xXX and the one-letter
        /// escapes such as \n or \") with the characters they stand for.
        /// </summary>
        public static string DecodeJSString(string text)
        {
            if (!text.Contains("\\"))
            {
                return text;
            }
            StringBuilder decoded = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\\' || i == text.Length - 1)
                {
                    decoded.Append(text[i]);
                    continue;
                }
                char escape = text[++i];
                if (escape == 'u' || escape == 'x')
                {
                    int length = escape == 'u' ? 4 : 2;
                    decoded.Append((char)Convert.ToInt32(text.Substring(i + 1, length), 16));
                    i += length;
                }
                else
                {
                    int index = "bfnrtv0".IndexOf(escape);
                    decoded.Append(index < 0 ? escape : "\b\f\n\r\t\v\0"[index]);
                }
            }
            return decoded.ToString();
        }
    }
}
