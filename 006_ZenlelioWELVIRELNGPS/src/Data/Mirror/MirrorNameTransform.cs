using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zenlelio.WELVIREL.NGPS.Data.Mirror {

    /// <summary>
    /// This class does a simple string replacement of a given regex pattern.
    /// The replacement is done with a given replacement dictionary.
    /// </summary>
    public sealed class MirrorNameTransform {
        #region Members

        private readonly MatchEvaluator _Evaluator;

        #endregion

        #region Constructors

        public MirrorNameTransform ( string pattern, IReadOnlyDictionary<string, string> replacementDictonary ) {
            this.Pattern = pattern;
            this.ReplacementDictonary = replacementDictonary;

            // The evaluator reads the dictionary through the property, so the dictionary given to
            // the constructor is the one used for every match.
            this._Evaluator = ( Match match ) => MirrorNameTransform.ComputeReplacement ( match, this.ReplacementDictonary );
        }

        #endregion

        #region Properties

        public string Pattern { get; }

        public IReadOnlyDictionary<string, string> ReplacementDictonary { get; }

        #endregion

        #region Methods

        /// <summary>
        /// This method do the regex replacement.
        /// </summary>
        /// <param name="source">The source string.</param>
        /// <returns>The transformed string.</returns>
        public string Transform ( string source ) {
            // Uses the static regex call, so the pattern is parsed or taken from the regex cache
            // on every call.
            return Regex.Replace ( source, this.Pattern, this._Evaluator );
        }

        /// <summary>
        /// This method determines the replacement string for a specify regex match instance.
        /// </summary>
        /// <param name="match">The match instance on which the replacement is done.</param>
        /// <param name="replacementDictonary">A dictionary which maps to the replacement strings.</param>
        /// <returns>The replacement string.</returns>
        private static string ComputeReplacement ( Match match, IReadOnlyDictionary<string, string> replacementDictonary ) {
            // Kept as a guard; Regex.Replace only hands successful matches to the evaluator.
            if ( !match.Success ) {
                return "";
            }

            if ( replacementDictonary.TryGetValue ( match.Value, out var result ) ) {
                return result;
            }

            // Matches without a dictionary entry are left as they are.
            return match.Value;
        }

        #endregion

        #region Factory Methods

        public static MirrorNameTransform CreateValviviaNameTransform () {
            // Shared tail for the first alternative: four digits, a separator or code character,
            // an orientation letter, one more character and at least two non-space or escaped '#'
            // characters.
            var validSeattlePattern = @"\d{4}[_-a-zA-Z0-9][houvlrHOUVLR_-][_-a-zA-Z0-9](((\\)#)|\S){2,}";
            // Four alternatives locate the side letter in different name shapes; each uses
            // lookbehind and lookahead so only the single L/R character is matched and replaced.
            var seattlePattern = "((?<=^[a-zA-Z])" +// Not the first character
                                    @"[LRlr](?=(((\\)#)|\S){3}" + validSeattlePattern + "($|\\b)))" +
                                "|" +//OR
                                 @"((?<=^[a-zA-Z][LRlr](((\\)#)|\S){3}\d{4}[_-a-zA-Z0-9])" +// Not the first character
                                    @"[lrLR](?=[_-a-zA-Z0-9](((\\)#)|\S){2,}($|\b)))" +
                                "|" + //OR
                                 @"((?<=^[a-zA-Z]{4}\d{3})" + // preceded with 4 letters and 3 numbers
                                    @"[lrLR](?=[a-zA-Z]{2}([.]\s)?))" + // followed by two letters
                                "|" + // OR
                                 @"((?<=^[a-zA-Z])" +// Not the first character
                                    @"[lrLR](?=[_a-zA-Z0-9]\d{3}([_-a-zA-Z0-9]{8})?([.]\s)?))"; // match if we have a validate ExtId and CR ID

            // Create the replacement dictionary for the specified Valvivia pattern.
            var replacementDictionary = new Dictionary<string, string> { { "L", "R" }, { "R", "L" }, { "l", "r" }, { "r", "l" } };

            return new MirrorNameTransform ( seattlePattern, replacementDictionary );
        }

        public static MirrorNameTransform CreateEvlelixNameTransform () {
            // Swaps an L/R anywhere in the name that ends a word or comes before a dot and one
            // letter ending a word.
            var evlelixPattern = @"((?<=^.*)[LRlr](\b))" + "|" + @"((?<=^.*)[LRlr]([.][a-zA-Z]\b))";

            var evlelixReplacementDictionary = new Dictionary<string, string> { { "L", "R" }, { "R", "L" }, { "l", "r" }, { "r", "l" } };

            return new MirrorNameTransform ( evlelixPattern, evlelixReplacementDictionary );
        }

        public static MirrorNameTransform CreateTeltaraNameTransform () {
            // Swaps only an L/R in the second position after a letter, for example "AL12" becomes
            // "AR12".
            var vwPattern = @"((?<=^[a-zA-Z])[LRlr](?=.*))";
            var vwReplacementDictionary = new Dictionary<string, string> { { "L", "R" }, { "R", "L" }, { "l", "r" }, { "r", "l" } };

            return new MirrorNameTransform ( vwPattern, vwReplacementDictionary );
        }

        public static MirrorNameTransform CreateFordNameTransform () {
            var fordReplacementDictionary = new Dictionary<string, string> { { "L", "R" }, { "R", "L" }, { "l", "r" }, { "r", "l" } };

            // Swaps only a leading L/R, for example "L123" becomes "R123".
            return new MirrorNameTransform ( @"^[LRlr]", fordReplacementDictionary );
        }
        #endregion

    }
}
