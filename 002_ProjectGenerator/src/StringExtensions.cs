/*
 * Removes spaces, tabs, carriage returns and newlines, so "a b\tc" becomes "abc". Kept characters
 * are shifted left in a copied char array, and the used prefix becomes the result. Other
 * whitespace is kept.
 */
namespace ProjectGenerator
{
    public static class StringExtensions
    {
        public static string StripAllWhitespace(this string str)
        {
            var len = str.Length;
            var src = str.ToCharArray();
            int dstIdx = 0;

            for (int srcIdx = 0; srcIdx < len; srcIdx++)
            {
                var ch = src[srcIdx];
                switch (ch)
                {
                    case ' ':
                    case '\t':
                    case '\r':
                    case '\n':
                        continue;
                }

                src[dstIdx++] = ch;
            }

            return new string(src, 0, dstIdx);
        }
    }
}
