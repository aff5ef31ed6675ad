// Stand-in for I2 Localization's GoogleTranslation: its text-casing helpers.
using System.Globalization;

namespace I2.Loc
{
    public static class GoogleTranslation
    {
        /// <summary>
        /// Every word starts upper case and goes on lower case; words written all in capitals stay so.
        /// </summary>
        public static string TitleCase(string s)
        {
            return string.IsNullOrEmpty(s) ? s : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s);
        }

        public static string UppercaseFirst(string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }
    }
}
