using System;
using System.Linq;

namespace Torpeedo.Specialized
{
    public static class SpecialFilters
    {
        /// <summary>
        /// Drops from the text every character whose code is listed, comma-separated, in Codes.
        /// </summary>
        public static string FilterChars(string Codes, string Text)
        {
            char[] Filtered = Codes.Split(',').Select(Code => (char)int.Parse(Code)).ToArray();
            return new string(Text.Where(c => !Filtered.Contains(c)).ToArray());
        }
    }
}
