// Stand-in for NServiceKit.Text (not served by any registry here): the string extensions the project calls.
using System.Collections.Generic;

namespace NServiceKit.Text
{
    public static class StringExtensions
    {
        public static string Join(this List<string> items, string delimiter)
        {
            return string.Join(delimiter, items);
        }
    }
}
