// Stand-in for I2 Localization's LanguageSourceData: the languages and the term table, read from I2's CSV shape.
using System.Collections.Generic;
using System.Text;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        public List<string> Languages = new List<string>();

        private readonly Dictionary<string, List<string>> terms = new Dictionary<string, List<string>>();

        /// <summary>
        /// The first row is "Key" and then one language a column; every next row is a term and its
        /// translations in those languages.
        /// </summary>
        public void Import_CSV(string csv)
        {
            List<List<string>> rows = ReadCSV(csv.TrimStart('\uFEFF'));
            if (rows.Count == 0) { return; }
            Languages = rows[0].GetRange(1, rows[0].Count - 1);
            for (int i = 1; i < rows.Count; i++)
            {
                terms[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1);
            }
        }

        /// <summary>
        /// Null when the term or that language's column is missing.
        /// </summary>
        public string GetTranslation(string term, int languageIndex)
        {
            List<string> translations;
            if (term == null || !terms.TryGetValue(term, out translations) || languageIndex < 0 || languageIndex >= translations.Count) { return null; }
            return translations[languageIndex];
        }

        /// <summary>
        /// Fields are separated by commas; a quoted field may hold commas, line breaks and doubled quotes.
        /// </summary>
        private static List<List<string>> ReadCSV(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"') { field.Append(c); }
                    else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else { quoted = false; }
                }
                else if (c == '"') { quoted = true; }
                else if (c == ',' || c == '\n')
                {
                    row.Add(field.ToString());
                    field.Length = 0;
                    if (c == '\n') { rows.Add(row); row = new List<string>(); }
                }
                else if (c != '\r') { field.Append(c); }
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
