/*
 * Finds the ranges of a text that match a wildcard pattern built from `*` and `?`. MatchFinder
 * studies the pattern once and picks the cheapest test. Plain text and `*text*` become a
 * case-insensitive substring search, and `text*` or `*text` become a prefix or suffix test. Any
 * other pattern is turned into a regex. The strategy keeps one finder for its Expression property,
 * rebuilt whenever that property changes, and builds a throwaway finder when a caller passes its
 * own expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    public class PatternStringMatchStrategy : IMatchStrategy
    {
        #region Helper Classes

        private class MatchFinder
        {
            #region Fields

            /// <summary>
            /// Only a single leading and trailing star around a run with no wildcards matches, e.g.
            /// "*abc*"; "*a*b*" falls through to the regex path.
            /// </summary>
            private static readonly Regex StartsEndsWithStarRegex = new Regex(@"^\*[^\*\?]+\*$");
            private static readonly Regex StartsWithStarRegex = new Regex(@"^\*[^\*\?]+$");
            private static readonly Regex EndsWithStarRegex = new Regex(@"^[^\*\?]+\*$");

            private readonly string _CompareString;
            private readonly Regex _Regex;
            /// <summary>
            /// Chosen once in the constructor, so every Matches call skips the pattern analysis.
            /// </summary>
            private readonly Func<string, IEnumerable<MatchRange>> _ActiveFunc;

            #endregion

            #region Constructor

            public MatchFinder(string expression)
            {
                if (!string.IsNullOrEmpty(expression))
                {
                    if (!expression.Contains("*") && !expression.Contains("?"))
                    {
                        _CompareString = expression.ToLowerInvariant();
                        _ActiveFunc = ContainsFunc;
                    }
                    else if (StartsEndsWithStarRegex.IsMatch(expression))
                    {
                        // Strips both stars: "*abc*" leaves "abc", which is then searched anywhere
                        // in the text.
                        _CompareString = expression.Substring(1, expression.Length - 2).ToLowerInvariant();
                        _ActiveFunc = ContainsFunc;
                    }
                    else if (EndsWithStarRegex.IsMatch(expression))
                    {
                        // "abc*" leaves "abc", which must sit at the start of the text.
                        _CompareString = expression.Substring(0, expression.Length - 1);
                        _ActiveFunc = StartsWithFunc;
                    }
                    else if (StartsWithStarRegex.IsMatch(expression))
                    {
                        // "*abc" leaves "abc", which must sit at the end of the text.
                        _CompareString = expression.Substring(1);
                        _ActiveFunc = EndsWithFunc;
                    }
                    else
                    {
                        // Mixed or inner wildcards such as "a?c" or "*a*b" end up here.
                        _Regex = RegExTools.WildcardToRegex(expression, true);
                        _ActiveFunc = RegexFunc;
                    }
                }
            }

            #endregion

            #region Internal Methods

            public IEnumerable<MatchRange> Matches(string text)
            {
                return _ActiveFunc(text);
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Yields every non-overlapping occurrence lazily, so the search runs only when the
            /// result is enumerated. For "aaaa" and "aa" it yields (0,2) and then (2,2).
            /// </summary>
            private IEnumerable<MatchRange> ContainsFunc(string text)
            {
                var index = 0;
                while ((index = text.ToLowerInvariant().IndexOf(_CompareString, index, StringComparison.OrdinalIgnoreCase)) > -1)
                {
                    yield return new MatchRange(index, _CompareString.Length);
                    // Jumping past the whole hit, rather than one character, keeps the matches
                    // from overlapping.
                    index += _CompareString.Length;
                }
            }

            /// <summary>
            /// Yields at most one range, always starting at index 0.
            /// </summary>
            private IEnumerable<MatchRange> StartsWithFunc(string text)
            {
                if (text.StartsWith(_CompareString, StringComparison.OrdinalIgnoreCase))
                {
                    yield return new MatchRange(0, _CompareString.Length);
                }
            }

            private IEnumerable<MatchRange> EndsWithFunc(string text)
            {
                if (text.EndsWith(_CompareString, StringComparison.OrdinalIgnoreCase))
                {
                    // For "report.pdf" and "pdf" the range starts at 10 - 3 = 7.
                    yield return new MatchRange(text.Length - _CompareString.Length, _CompareString.Length);
                }
            }

            private IEnumerable<MatchRange> RegexFunc(string text)
            {
                // Each regex hit keeps its own index and length, so matches of different lengths
                // are reported exactly.
                return _Regex.Matches(text).Cast<Match>().Select(match => new MatchRange(match.Index, match.Length));
            }

            #endregion
        }

        #endregion

        #region Properties

        private MatchFinder _MatchFinder;
        private string _Expression;

        public string Expression
        {
            get => _Expression;
            set
            {
                // An unchanged value neither rebuilds the finder nor raises Changed.
                if (_Expression != value)
                {
                    _Expression = value;
                    _MatchFinder = new MatchFinder(Expression);
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region IMatchStrategy Implementation

        public event EventHandler Changed;

        /// <summary>
        /// A null expression uses the finder cached for Expression. Any other value builds a new
        /// finder for this call only and leaves Expression and Changed alone.
        /// </summary>
        public IEnumerable<MatchRange> FindMatches(string text, string expression = null)
        {
            if (expression == null)
            {
                return _MatchFinder.Matches(text);
            }
            else
            {
                return new MatchFinder(expression).Matches(text);
            }
        }

        #endregion
    }
}
