using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    /// <summary>
    /// Highlighting rules for formula text: system variables, linked element references, and inside
    /// $((...)) or ${...} also strings, keywords, operators and numbers. All rules are built once
    /// in the constructor into RuleSet.
    /// </summary>
    public class SystemVariableHighlightingDefinition : IHighlightingDefinition
    {
        #region Constants

        public static readonly Color ExpressionEnvironmentColor = Color.FromRgb(0x7F, 0x00, 0x7F);

        public static readonly Color StringColor = Color.FromRgb(0xea, 0x73, 0x00);

        public static readonly Color NumberColor = Color.FromRgb(0x51, 0x51, 0xff);

        public static readonly Color OperatorColor = Colors.Black;

        public static readonly Color KeywordColor = Colors.Black;

        public static readonly Color SystemVarColor = Color.FromRgb(0x00, 0x8A, 0x8A);

        #endregion Constants

        #region HighlightingDefinition Implementation

        #region Color Definitions

        /// <summary>
        /// These colour objects are static and shared by every instance, so changing one affects
        /// every editor using this definition.
        /// </summary>
        private static readonly HighlightingColor ExpressionEnvironmentHighlightingColor = new HighlightingColor
        {
            Foreground = ExpressionEnvironmentColor
        };

        private static readonly HighlightingColor StringHighlightingColor = new HighlightingColor
        {
            Foreground = StringColor
        };

        private static readonly HighlightingColor NumberHighlightingColor = new HighlightingColor
        {
            Foreground = NumberColor
        };

        private static readonly HighlightingColor OperatorHighlightingColor = new HighlightingColor
        {
            Foreground = OperatorColor
        };

        private static readonly HighlightingColor IfThenElseHighlightingColor = new HighlightingColor
        {
            IsBold = true,
            Foreground = KeywordColor
        };

        private static readonly HighlightingColor SystemVarHighlightingColor = new HighlightingColor
        {
            Foreground = SystemVarColor
        };

        #endregion Color Definitions

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemVariableHighlightingDefinition"/> class.
        /// Different types of highlights will be added:
        /// Environment: Only the inner most content is highlighted, in addition starts and ends are highlighted.
        ///  String constants: Only the inner most string constant is highlighted, start and ends are not highlighted
        ///  if/then/else expressions: no inner highlighting, no border highlighting.
        ///         Numbers: no inner highlighting, no border highlighting.
        ///         Operators: no inner highlighting, no border highlighting.
        ///         System variables: no inner highlighting, no border highlighting.
        /// </summary>
        /// <param name="systemVariables">The system variables.</param>
        /// <param name="highlightColors">The highlight colors.</param>
        /// <param name="connectedElementsProvider">The connected elements provider.</param>
        public SystemVariableHighlightingDefinition(ISystemVarCollection systemVariables, Color[] highlightColors, IConnectedElementsProvider connectedElementsProvider = null)
        {
            // Holds linked element references with their own colours; stays empty when no
            // connected elements provider is given.
            List<Tuple<string, HighlightingColor>> tuples = new List<Tuple<string, HighlightingColor>>();

            // A null collection gives no variable rules instead of failing.
            var variables = systemVariables?.GetAllNames() ?? new string[] { };

            if (connectedElementsProvider != null)
            {
                var elementConnections = connectedElementsProvider.GetElementConnections() ?? new ElementConnection[] { };

                // Colours are handed out in connection order and wrap around, so with 3 colours
                // and 5 connections the fifth reference gets the second colour. An empty
                // highlightColors array throws here once a connection exists.
                int colorCount = 0;

                foreach (var elementConnection in elementConnections)
                {
                    // References are used as regex text unescaped, so a reference holding regex
                    // characters changes or breaks its rule.
                    tuples.Add(Tuple.Create(elementConnection.Reference,
                        new HighlightingColor
                        {
                            IsItalic = true,
                            Foreground = highlightColors[colorCount++ % highlightColors.Length]
                        }));
                }
            }

            // Extra variables go in after the system variables in each rule set.
            Initialize(variables, tuples);
        }

        /// <summary>
        /// Initializes the specified system variables.
        /// </summary>
        /// <param name="systemVariables">The system variables.</param>
        /// <param name="extraVariables">The extra variables.</param>
        private void Initialize(ICollection<string> systemVariables, ICollection<Tuple<string, HighlightingColor>> extraVariables)
        {
            // Guards against null so the loops below can run without checks.
            systemVariables = systemVariables ?? new string[] { };
            extraVariables = extraVariables ?? new Tuple<string, HighlightingColor>[] { };

            // Comments in environment (this avoids that a comment start ("\\") in an environment is interpreted as a comment)
            RuleSet.Spans.Add(
                new HighlightingSpan
                {
                    StartRule = new HighlightingRule { Regex = new Regex(Regex.Escape(@"\")) },
                    EndRule = new HighlightingRule { Regex = new Regex(@".") }
                });

            // $((...))
            GenerateSystemVarEnvironmentRules(systemVariables, extraVariables, @"\$\(\(", @"\)\)"); // Complete Environment
            // ${...} e.g. for EXP
            GenerateSystemVarEnvironmentRules(systemVariables, extraVariables, @"\$\{", @"\}"); // Complete Environment

            // Add remaining rules that are allowed outside the environment (e.g. system variables)
            AddSystemVarRules(systemVariables, true, RuleSet);
            // Outside an environment a variable only matches with a leading $; the environment
            // spans were added first so their start markers are tried before these rules.
            AddExtraVariableRules(extraVariables, true, RuleSet);
        }

        /// <summary>
        /// Builds one span for an environment delimited by startExpression and endExpression. Both
        /// are regex text and must be passed already escaped, as the callers do.
        /// </summary>
        private void GenerateSystemVarEnvironmentRules(ICollection<string> systemVariables, ICollection<Tuple<string, HighlightingColor>> extraVariables, string startExpression, string endExpression)
        {
            HighlightingSpan environmentSpan = new HighlightingSpan
            {
                StartRule = new HighlightingRule(new Regex(startExpression), ExpressionEnvironmentHighlightingColor),
                EndRule = new HighlightingRule(new Regex(endExpression), ExpressionEnvironmentHighlightingColor),
                RuleSet = new HighlightingRuleSet(),
            };

            // String constants are highlighted between "" and ''
            AddStringRules(RuleSet, environmentSpan.RuleSet);

            // if/then/else are highlighted
            AddIfThenElseRules(environmentSpan.RuleSet);

            // Operators are highlighted
            AddOperatorRules(environmentSpan.RuleSet);

            // Numbers are highlighted
            AddNumberRules(environmentSpan.RuleSet);

            // Allow the rest of the system variables inside the environment (like ABS())
            AddSystemVarRules(systemVariables, false, environmentSpan.RuleSet);
            AddExtraVariableRules(extraVariables, false, environmentSpan.RuleSet);

            // Spans are tried in the order added, so the comment span added first in Initialize
            // takes precedence over this one.
            RuleSet.Spans.Add(environmentSpan);
        }

        /// <summary>
        /// Adds the string rules.
        /// </summary>
        /// <param name="mainRuleSet">The main rule set.</param>
        /// <param name="ruleSet">The rule set.</param>
        private static void AddStringRules(HighlightingRuleSet mainRuleSet, HighlightingRuleSet ruleSet)
        {
            // The double-quoted span reuses the main rule set, so $((...)), ${...} and $-prefixed
            // variables inside a double-quoted string are still highlighted. The delimiters
            // themselves get no colour (null).
            ruleSet.Spans.Add(new HighlightingSpan
            {
                StartRule = new HighlightingRule(new Regex("\""), null),
                EndRule = new HighlightingRule(new Regex("\""), null),
                Color = StringHighlightingColor,
                RuleSet = mainRuleSet
            });
            // The single-quoted span has no rule set, so its content is plain string colour with
            // nothing nested.
            ruleSet.Spans.Add(new HighlightingSpan
            {
                StartRule = new HighlightingRule(new Regex("'"), null),
                EndRule = new HighlightingRule(new Regex("'"), null),
                Color = StringHighlightingColor
            });
        }

        /// <summary>
        /// Adds the if then else rules.
        /// </summary>
        /// <param name="ruleSet">The rule set.</param>
        private static void AddIfThenElseRules(HighlightingRuleSet ruleSet)
        {
            // The pattern has no word boundaries, so it also colours these letters inside longer
            // words such as "elsewhere" or "modifier".
            ruleSet.Rules.Add(new HighlightingRule
            {
                Regex = new Regex(@"(if)|(then)|(else)"),
                Color = IfThenElseHighlightingColor
            });
        }

        /// <summary>
        /// Add operators to highlighting rule set.
        /// </summary>
        /// <param name="ruleSet">The rule set.</param>
        private static void AddOperatorRules(HighlightingRuleSet ruleSet)
        {
            // Only + - * / are matched; comparison or other operators stay uncoloured.
            ruleSet.Rules.Add(new HighlightingRule
            {
                Regex = new Regex(@"[\+\-\*\/]"),
                Color = OperatorHighlightingColor
            });
        }

        /// <summary>
        /// Adds the system variable rules.
        /// </summary>
        /// <param name="systemVariables">The system variables.</param>
        /// <param name="withPrefix">if set to <c>true</c> [with prefix].</param>
        /// <param name="ruleSet">The rule set.</param>
        private static void AddSystemVarRules(IEnumerable<string> systemVariables, bool withPrefix, HighlightingRuleSet ruleSet)
        {
            // Each name becomes its own regex without escaping, so a name containing regex
            // metacharacters alters or breaks the pattern.
            foreach (string variableName in systemVariables)
            {
                // Blank names are skipped; an empty name would otherwise create a rule matching at
                // every word boundary.
                if (String.IsNullOrWhiteSpace(variableName)) continue;

                ruleSet.Rules.Add(new HighlightingRule
                {
                    Regex = withPrefix ? new Regex(@"\$" + variableName + @"\b") : new Regex(@"\b" + variableName + @"\b"),
                    Color = SystemVarHighlightingColor
                });
            }
        }

        /// <summary>
        /// Adds the extra variable rules.
        /// </summary>
        /// <param name="extraVariables">The extra variables.</param>
        /// <param name="withPrefix">if set to <c>true</c> [with prefix].</param>
        /// <param name="ruleSet">The rule set.</param>
        private static void AddExtraVariableRules(ICollection<Tuple<string, HighlightingColor>> extraVariables, bool withPrefix, HighlightingRuleSet ruleSet)
        {
            foreach (var variable in extraVariables)
            {
                if (String.IsNullOrWhiteSpace(variable.Item1)) continue;

                ruleSet.Rules.Add(new HighlightingRule
                {
                    Regex = withPrefix ? new Regex(@"\$" + variable.Item1 + @"\b") : new Regex(@"\b" + variable.Item1 + @"\b"),
                    Color = variable.Item2
                });
            }
        }

        /// <summary>
        /// Real numbers are added before integers so "1.5" is coloured as one number rather than as
        /// two integers around a dot.
        /// </summary>
        private static void AddNumberRules(HighlightingRuleSet ruleSet)
        {
            // Add real numbers
            ruleSet.Rules.Add(new HighlightingRule
            {
                Regex = new Regex(@"\b[0-9]*\.[0-9]*([eE][+-]?[0-9]+)?\b"),
                Color = NumberHighlightingColor
            });
            // Add integers
            ruleSet.Rules.Add(new HighlightingRule
            {
                Regex = new Regex(@"\b[0-9]+\b"),
                Color = NumberHighlightingColor
            });
        }

        #endregion HighlightingDefinition Implementation

        #region IHighlightingDefinition implementation

        public HighlightingRuleSet RuleSet { get; } = new HighlightingRuleSet();


        #endregion
    }
}
