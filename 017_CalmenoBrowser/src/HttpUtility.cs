/*
 * URL-encodes the UTF-8 bytes of a string in form style. Letters, digits and !'()*-._ stay as they
 * are, spaces become '+', and every other byte becomes a percent escape in lowercase hex. A first
 * pass counts spaces and unsafe bytes. With neither, the original bytes are decoded back
 * unchanged; otherwise the output array is sized exactly.
 */
using System.Text;

namespace Calmeno.Browser
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            if (url == null)
            {
                return null;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(url);
            int spaceCount = 0;
            int unsafeCount = 0;
            int length = bytes.Length;
            for (int i = 0; i < length; i++)
            {
                // Each UTF-8 byte is cast to char on its own, so every byte of a multibyte
                // character is 0x80 or above and is escaped: "é" (C3 A9) becomes "%c3%a9".
                char ch = (char)bytes[i];
                if (ch == ' ')
                {
                    spaceCount++;
                }
                else if (!IsSafe(ch))
                {
                    unsafeCount++;
                }
            }

            if (spaceCount != 0 || unsafeCount != 0)
            {
                // An unsafe byte grows from one byte to three, while a space stays one byte: "a
                // b&" (4 bytes, 1 unsafe) gives 6 bytes, "a+b%26".
                var encoded = new byte[length + unsafeCount * 2];
                int position = 0;
                for (int i = 0; i < length; i++)
                {
                    byte current = bytes[i];
                    char ch = (char)current;
                    if (IsSafe(ch))
                    {
                        encoded[position++] = current;
                    }
                    else if (ch == ' ')
                    {
                        encoded[position++] = (byte)'+';
                    }
                    else
                    {
                        encoded[position++] = (byte)'%';
                        encoded[position++] = (byte)IntToHex((current >> 4) & 15);
                        encoded[position++] = (byte)IntToHex(current & 15);
                    }
                }
                bytes = encoded;
            }

            // After escaping, every byte is ASCII, so decoding as UTF-8 gives back exactly the
            // encoded text.
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }

        private static bool IsSafe(char ch)
        {
            if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9'))
            {
                return true;
            }

            switch (ch)
            {
                case '!':
                case '\'':
                case '(':
                case ')':
                case '*':
                case '-':
                case '.':
                case '_':
                    return true;
                default:
                    return false;
            }
        }

        internal static char IntToHex(int n)
        {
            if (n <= 9)
            {
                return (char)(n + '0');
            }
            // 10 to 15 map to 'a' to 'f', so escapes are lowercase; the callers here mask their
            // input to 0 to 15.
            return (char)(n - 10 + 'a');
        }
    }
}
