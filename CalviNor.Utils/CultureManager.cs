/*
 * Supplies a cached pt-PT culture for number and date formatting, and folds accented text to plain
 * letters.
 */
using System;
using System.Globalization;
using System.Text;

namespace CalviNor.Utils
{
    public static class CultureManager
    {
        /// <summary>
        /// Shared with DateTimeManager for Portuguese day and month names.
        /// </summary>
        internal static readonly CultureInfo PTCulture = CultureInfo.GetCultureInfo("pt-PT");

        /// <summary>Portuguese number format: comma decimals, space-grouped thousands.</summary>
        public static NumberFormatInfo PTNumberFormat()
        {
            return PTCulture.NumberFormat;
        }

        /// <summary>The text with its diacritics removed ("Ribeirão" gives "Ribeirao").</summary>
        public static string RemoveAccents(string text)
        {
            if (text == null) return null;
            var sb = new StringBuilder(text.Length);
            // FormD splits ã into a plus a combining tilde. Dropping the combining marks and
            // recomposing with FormC leaves a.
            foreach (char c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
