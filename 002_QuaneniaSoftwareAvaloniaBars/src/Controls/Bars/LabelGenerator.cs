/*
 * Turns a keyword into a spaced, capitalized label. FromCommand always returns null. FromKey
 * returns keys with characters other than letters, digits, hyphens and underscores unchanged.
 * Otherwise it joins hyphen or underscore parts as words, capitalizes single-case words, or splits
 * mixed-case keys at camel-case and acronym boundaries.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
    /// <summary>
    /// Generates a label based on strings, DisplayKey enumeration values, or commands.
    /// </summary>
    public class LabelGenerator : ILabelGenerator {
        #region Private Static Members
        /// <summary>
        /// Upper-cases only the first character and keeps the rest as is, so inner capitals stay
        /// for the camel-case split; null or empty text is returned unchanged.
        /// </summary>
        private static string CapitalizeFirstLetter(string text) {
            var length = text?.Length ?? 0;
            if (length == 1)
                return text.ToUpper();
            else if (length > 1)
                return text[0].ToString().ToUpper() + text.Substring(1);
            return text;
        }

        /// <summary>
        /// Unlike CapitalizeFirstLetter, lower-cases everything after the first character, so
        /// "FILE" becomes "File".
        /// </summary>
        private static string Capitalize(string key) {
            int length = key?.Length ?? 0;

            if (length == 1)
                return key.ToUpper();
            else if (length > 1)
                return key[0].ToString().ToUpper() + key.Substring(1).ToLower();
            return key;
        }

        #endregion

        #region Private Static Readonly Members
        private static readonly Regex camelCaseBoundaryRegex = new Regex(@"((?<=[a-z0-9])(?:[A-Z])|(?<=[a-zA-Z])(?:[0-9]))", RegexOptions.Compiled);
        private static readonly Regex acronymRegexEnd = new Regex(@"(?<=[A-Z]+)([A-Z])(?![A-Z]|$)", RegexOptions.Compiled);
        private static readonly Regex singleCaseWordRegex = new Regex(@"^(?:[a-z]+|[A-Z]+)$", RegexOptions.Compiled);
        private static readonly Regex keywordRegex = new Regex(@"^[a-z0-9_-]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Returns the label for the specified command.
        /// </summary>
        public virtual string FromCommand(ICommand command) {
            return null;
        }

        /// <summary>
        /// Converts a given keyword into a label.
        /// </summary>
        public virtual string FromKey(string key) {
            // Check for invalid key
            if (string.IsNullOrWhiteSpace(key))
                return null;

            if (!keywordRegex.IsMatch(key))
                return key;

            // For example, "file-open" or "FILE_OPEN" both become "File Open"; a key with only one
            // part falls through.
            string[] subKeys = key.Split(new char[] { '-', '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (subKeys.Length > 1)
                return string.Join(" ", subKeys.Select(w => Capitalize(w)));

            // For example, "SAVE" becomes "Save".
            if (singleCaseWordRegex.IsMatch(key)) {
                return Capitalize(key);
            }
            var result = CapitalizeFirstLetter(key) ?? string.Empty;

            // Spaces before an upper-case letter after a lower-case letter or digit, and before a
            // digit after a letter: "saveHTMLFile" becomes "Save HTMLFile" and "item2" becomes
            // "Item 2".
            result = camelCaseBoundaryRegex.Replace(result, " $1");

            // Splits the last capital from a preceding capital run when a lower-case letter
            // follows, so "HTMLFile" becomes "HTML File".
            return string.Join(" ", result.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => acronymRegexEnd.Replace(p?.Trim() ?? string.Empty, " $1")));
        }
        #endregion
    }
}
