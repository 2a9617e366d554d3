/*
 * Two helpers: To converts any object to the requested type through Convert.ChangeType, and
 * ReplaceFirst replaces only the first ordinal match of a search string.
 */
using System;

namespace SyreRo.DataAccess
{
    public static class DataAccessExtensionMethods
    {
        public static T To<T>(this object source)
        {
            return (T) Convert.ChangeType(source, typeof(T));
        }

        public static string ReplaceFirst(this string text, string search, string replace)
        {
            if (search == null)
                return text;

            int pos = text.IndexOf(search, StringComparison.Ordinal);
            if (pos < 0)
            {
                return text;
            }
            
            // Example: ReplaceFirst("a.b.c", ".", "_") finds pos 1 and returns "a" + "_" + "b.c",
            // giving "a_b.c".
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }
    }
}
