using System.Text.RegularExpressions;

namespace MelroLor.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// True when the text holds at least one HTML tag, such as a server invitation template.
        /// </summary>
        public static bool IsHtml(this string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, @"<\s*/?\s*[a-zA-Z][a-zA-Z0-9]*(\s[^<>]*)?/?>");
        }
    }
}
