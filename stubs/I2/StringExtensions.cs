// Stands in for the string extension TitleCase() that DeviceManager calls on translated texts (not in the first commit).
namespace I2.Loc
{
    public static class StringExtensions
    {
        /// <summary>
        /// Title-cases as GoogleTranslation.TitleCase does.
        /// </summary>
        public static string TitleCase(this string s)
        {
            return GoogleTranslation.TitleCase(s);
        }
    }
}
