using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
    /// <summary>
    /// Generates a key tip based on labels or key gestures.
    /// </summary>
    public class KeyTipTextGenerator : IKeyTipTextGenerator {

        // The pattern to extract the first letter from the leading character of each word
        private static readonly Regex firstLetterOfLeadingCharacterRegex = new Regex(@"\b(\p{Ll})", RegexOptions.Compiled);
        private static readonly Regex firstLetterOfOtherCharacterRegex = new Regex(@"\b(\p{Lo})", RegexOptions.Compiled);
        /// <summary>
        /// The lookahead requires at least two more word characters after the captured one, so
        /// short words are passed over.
        /// </summary>
        private static readonly Regex firstLetterOfUpperCasedOrDigitWithTwoPlusWordCharactersRegex = new Regex(@"\b([\p{Lu}\d])(?=\w{2,})", RegexOptions.Compiled);
        private static readonly Regex firstLetterOfUpperCasedOrDigitRegex = new Regex(@"\b([\p{Lu}\d])", RegexOptions.Compiled);
        private static readonly Regex firstLetterOfLeadingCharacterWithTwoPlusWordCharactersRegex = new Regex(@"\b(\p{Ll})(?=\w{2,})", RegexOptions.Compiled);

        // The patterns for digits at the beginning
        private static readonly Regex startsWithNumberRegex = new Regex(@"^(\d{1,2})\b", RegexOptions.Compiled);

        /// <summary>
        /// Gets enumerable regexes in the preferred order.
        /// </summary>
        private static IEnumerable<Regex> GetEnumerableRegexes() {
            // Order sets priority because the first matching pattern wins: "Go Back" yields "B"
            // since "Go" is too short for the two-plus lookahead, and "10 Items" yields "10".
            yield return startsWithNumberRegex;
            yield return firstLetterOfUpperCasedOrDigitWithTwoPlusWordCharactersRegex;
            yield return firstLetterOfLeadingCharacterWithTwoPlusWordCharactersRegex;
            yield return firstLetterOfUpperCasedOrDigitRegex;
            yield return firstLetterOfLeadingCharacterRegex;
            yield return firstLetterOfOtherCharacterRegex;
        }

        /// <summary>
        /// Returns the key tip text for the specified command.
        /// </summary>
        public virtual string FromCommand(ICommand command) {
            return null;
        }

        /// <summary>
        /// Returns the key tip text for the specified key gesture.
        /// </summary>
        public virtual string FromKeyGesture(KeyGesture keyGesture) {
            if (keyGesture != null) {
                string keyName = keyGesture.Key.ToString();
                if (keyName != null) {
                    // Only single-letter key names qualify; longer names and non-letter keys give
                    // null.
                    if (keyName.Length == 1) {
                        if (char.IsLetter(keyName[0]))
                            return (keyName[0]).ToString();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the key tip text for the specified label.
        /// </summary>
        public virtual string FromLabel(string label) {
            // Null, empty or whitespace labels, and labels no pattern matches, yield null.
            if (!String.IsNullOrWhiteSpace(label)) {

                // Search for sequential matches
                foreach (var regex in GetEnumerableRegexes()) {
                    var match = regex.Match(label);
                    // Group 1 holds only the captured character or leading digits; it is
                    // upper-cased with the current culture.
                    if (match.Success) return match.Groups[1].Value.ToUpper();
                }
            }

            return null;
        }
    }
}
