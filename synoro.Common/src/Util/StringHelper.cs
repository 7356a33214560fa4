/*
 * Capitalizes the first character of a string and leaves the rest unchanged.
 */
namespace Synoro.Products.Common.Util
{
    public static class StringHelper
    {
        public static string UppercaseFirst(string s)
        {
            // Null maps to an empty string, not null.
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            char[] a = s.ToCharArray();
            a[0] = char.ToUpper(a[0]);
            return new string(a);
        }
    }
}
