using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Formatting;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ExpressionEditor;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	/// <summary>
	/// Basic (static) tools to analyze and minipulate the expression antlr tree (AST).
	/// </summary>
	public static class ExpressionTreeHelper
	{
		/// <summary>
		/// Returns whether a primitive value autoboxed if the node does not represent a value or is no primitive type.
		/// </summary>
		/// <param name="node">The node to check.</param>
		/// <param name="expectedType">The expected type.</param>
		/// <param name="value">The primitive value representation.</param>
		public static bool TryGetPrimitiveValue(CommonAcceptingNode node, SystemVarDataTypeId expectedType, out string value)
		{
			if(node == null)
			{
				value = null;
				return false;
			}

			value = new ScriptFormater().Run(node);

			switch(node)
			{
				case AcceptingStrongChunkNode _:
					return expectedType == SystemVarDataTypeId.String;

				case AcceptingChunksNode chunks:
					// A chunks node counts as a plain string only when all its children are string
					// nodes. A null child list also passes, since the comparison is != false.
					return expectedType == SystemVarDataTypeId.String && chunks.Children?.All(child => child is AcceptingStringNode) != false;

				case AcceptingIntNode _:
				case AcceptingFloatNode _:
					return expectedType == SystemVarDataTypeId.Int || expectedType == SystemVarDataTypeId.Real;

				case AcceptingMinusNode minus:
					// For a negated literal the sign does not change the answer, so the test is
					// made on the child. The out value is the formatted text of the whole minus
					// node.
					return TryGetPrimitiveValue(minus.GetChild(0) as CommonAcceptingNode, expectedType, out _);

				default:
					return false;
			}
		}

		/// <summary>
		/// Retrieve the type of the value of a node.
		/// </summary>
		public static SystemVarDataTypeId GetTypeFromNode(CommonAcceptingNode node)
		{
			if(node == null)
			{
				return SystemVarDataTypeId.Unknown;
			}

			switch(node)
			{
				case AcceptingStrongChunkNode _:
					return SystemVarDataTypeId.String;

				case AcceptingChunksNode chunks when chunks.Children?.All(child => child is AcceptingStringNode) != false:
					return SystemVarDataTypeId.String;

				case AcceptingIntNode _:
					return SystemVarDataTypeId.Int;

				case AcceptingFloatNode _:
					return SystemVarDataTypeId.Real;

				case AcceptingMinusNode minus:
					return GetTypeFromNode(minus.GetChild(0) as CommonAcceptingNode);

				default:
					return SystemVarDataTypeId.Unknown;
			}
		}

		/// <summary>
		/// Try to extract a value from a node.
		/// </summary>
		/// <remarks>
		/// The value is the formatted text of the node, adjusted to the expected type where this was attempted.
		/// </remarks>
		/// <param name="node">The node to cast.</param>
		/// <param name="expectedType">The type the value should be cast to.</param>
		/// <param name="value">If the node could be cast the cast value. If not the formatted text of the node.</param>
		/// <returns>True if the cast could be performed without error.</returns>
		public static bool TryConvertNode(CommonAcceptingNode node, SystemVarDataTypeId expectedType, out string value)
		{
			if(node == null)
			{
				value = null;
				return false;
			}
			value = new ScriptFormater().Run(node);

			if(expectedType is SystemVarDataTypeId.Expression)
			{
				return true;
			}

			switch(node)
			{
				case AcceptingStrongChunkNode _:
					if(expectedType is SystemVarDataTypeId.String)
					{
						return true;
					}
					if(expectedType == SystemVarDataTypeId.Int)
					{
						// The formatted text of a quoted chunk still has its delimiters, one
						// character at each end, so they are cut off before parsing. For example
						// "\"12\"" gives "12".
						value = value.Substring(1, value.Length - 2);
						if(int.TryParse(value, out _))
						{
							return true;
						}
					}
					if(expectedType == SystemVarDataTypeId.Real)
					{
						value = value.Substring(1, value.Length - 2);
						if(double.TryParse(value, out _))
						{
							return true;
						}
					}
					break;

				case AcceptingChunksNode chunks:
					if(expectedType is SystemVarDataTypeId.String && chunks.Children?.All(child => child is AcceptingStringNode) != false)
					{
						return true;
					}
					if(expectedType is SystemVarDataTypeId.Int)
					{
						value = value.Substring(1, value.Length - 2);
						if(int.TryParse(value, out _))
						{
							return true;
						}
					}
					if(expectedType is SystemVarDataTypeId.Real)
					{
						value = value.Substring(1, value.Length - 2);
						if(double.TryParse(value, out _))
						{
							return true;
						}
					}
					break;

				case AcceptingIntNode _:
					if(expectedType is SystemVarDataTypeId.Int or SystemVarDataTypeId.Real)
					{
						return true;
					}

					if(expectedType == SystemVarDataTypeId.String)
					{
						value = $"\"{value}\"";
						return true;
					}

					break;

				case AcceptingFloatNode _:
					if(expectedType == SystemVarDataTypeId.Real)
					{
						return true;
					}

					if(expectedType == SystemVarDataTypeId.Int)
					{
						// The same two characters are cut off the formatted float text before int
						// parsing. With value "1.5" this tries ".", which fails, so the method
						// returns false.
						value = value.Substring(1, value.Length - 2);
						if(int.TryParse(value, out _))
						{
							return true;
						}
					}

					if(expectedType == SystemVarDataTypeId.String)
					{
						value = $"\"{value}\"";
						return true;
					}
					break;

				case AcceptingMinusNode minus:
					switch(minus.GetChild(0))
					{
						case AcceptingIntNode _:
							if(expectedType is SystemVarDataTypeId.Int or SystemVarDataTypeId.Real)
							{
								return true;
							}

							if(expectedType == SystemVarDataTypeId.String)
							{
								value = $"\"{value}\"";
								return true;
							}

							return false;

						case AcceptingFloatNode _:
							if(expectedType == SystemVarDataTypeId.Real)
							{
								return true;
							}

							if(expectedType == SystemVarDataTypeId.Int)
							{
								value = value.Substring(1, value.Length - 2);
								if(int.TryParse(value, out _))
								{
									return true;
								}
							}

							if(expectedType == SystemVarDataTypeId.String)
							{
								value = $"\"{value}\"";
								return true;
							}

							return false;
					}
					// A minus over any child other than an int or float literal is reported as
					// convertible, with value left as the formatted text.
					return true;

				default:
					// Nodes that are not literals, such as references or calls, are accepted for
					// any expected type, and value is left as the formatted text.
					return true;
			}
			// Reached only by a literal case that breaks out of the switch without a match, as the
			// other cases all return.
			return false;
		}

		/// <summary>
		/// Returns the common node, which contains two nodes.
		/// </summary>
		/// <param name="a">The first (potential) child node.</param>
		/// <param name="b">The second (potential) child node.</param>
		public static CommonAcceptingNode FindCommonNode(CommonAcceptingNode a, CommonAcceptingNode b)
		{
			// Tree depths are matched first and then both nodes climb together. Two nodes from
			// different trees end with null.
			if(a == b)
			{
				return a;
			}
			var aDepth = CalculateDepth(a);
			var bDepth = CalculateDepth(b);

			while(aDepth > bDepth)
			{
				a = a?.Parent as CommonAcceptingNode;
				aDepth--;
			}

			while(aDepth < bDepth)
			{
				b = b?.Parent as CommonAcceptingNode;
				bDepth--;
			}

			while(a != b)
			{
				a = a?.Parent as CommonAcceptingNode;
				b = b?.Parent as CommonAcceptingNode;

				if(a == null || b == null)
				{
					return null;
				}
			}

			return a;
		}

		private static int CalculateDepth(CommonAcceptingNode node)
		{
			var depth = 0;
			// Counts the steps up to the root; a root node has depth 0.
			while(node?.Parent != null)
			{
				depth++;
				node = node.Parent as CommonAcceptingNode;
			}

			return depth;
		}

		/// <summary>
		/// Returns the innermost node for the given position.
		/// </summary>
		public static CommonAcceptingNode FindNode(CommonAcceptingNode tree, int offset)
		{
			if(tree == null)
			{
				return null;
			}

			if(!IsWithinNode(tree, offset))
			{
				return null;
			}

			// The first child that contains the offset is taken, so with overlapping ranges the
			// earlier child wins. If no child matches, the node itself is the innermost match.
			for(var i = 0; i < tree.ChildCount; i++)
			{
				var child = FindNode(tree.Children[i] as CommonAcceptingNode, offset);
				if(child != null)
				{
					return child;
				}
			}

			return tree;
		}

		/// <summary>
		/// Returns the first node of type <typeparamref name="T"/> in the tree, searching depth first in
		/// child order, or null.
		/// </summary>
		public static T FindNode<T>(CommonAcceptingNode tree) where T : CommonAcceptingNode
		{
			if(tree == null)
			{
				return null;
			}

			if(tree is T result)
			{
				return result;
			}

			for(var i = 0; i < tree.ChildCount; i++)
			{
				var child = FindNode<T>(tree.Children[i] as CommonAcceptingNode);
				if(child != null)
				{
					return child;
				}
			}

			return null;
		}

		/// <summary>
		/// Tries to convert a node into a range
		/// </summary>
		/// <param name="node">The node to convert.</param>
		/// <param name="range">The converted range if successful.</param>
		public static bool TryNodeToRange(CommonAcceptingNode node, out Range range)
		{
			if(node == null)
			{
				range = default;
				return false;
			}

			var result = NodeToRange(node);
			if(result == null)
			{
				range = default;
				return false;
			}

			range = result.Value;
			return true;
		}

		/// <summary>
		/// Returns the range represented by the given node.
		/// </summary>
		public static Range? NodeToRange(CommonAcceptingNode node)
		{
			var start = GetStartIndex(node);
			var stop = GetStopIndex(node);

			if(start == -1 || stop == -1)
			{
				return null;
			}

			// decrement stop index if last one is end of expression
			if(node.TokenStopIndex != -1 &&
				node.TokenList[node.TokenStopIndex].Type == TokenTypes.EndOfFile)
			{
				stop--;
			}

			// Both ends are inclusive, so start 2 and stop 5 give a length of 4.
			return new Range(start, stop - start + 1);
		}

		/// <summary>
		/// Returns whether the node contains the position.
		/// </summary>
		private static bool IsWithinNode(CommonAcceptingNode node, int position)
		{
			var nodeStartIndex = GetStartIndex(node);
			var nodeStopIndex = GetStopIndex(node);

			if(nodeStartIndex == -1 || nodeStopIndex == -1)
			{
				return false;
			}

			// Accepts a position one past the stop index, so a caret just behind the last
			// character still counts as inside the node.
			return nodeStartIndex <= position &&
					!(nodeStopIndex < position - 1); // position within stop token (cursor is at the end)
		}

		static int GetStartIndex(CommonAcceptingNode node)
		{
			// A node's range also spans its children. A -1 index from a child is ignored, unless
			// the node itself has no start.
			var startIndex = node.TokenStartIndex == -1 ? -1 : node.TokenList[node.TokenStartIndex].StartIndex;

			for(var i = 0; i < node.ChildCount; i++)
			{
				if(node.GetChild(i) is CommonAcceptingNode child)
				{
					var childStartIndex = GetStartIndex(child);

					if(startIndex == -1)
					{
						startIndex = childStartIndex;
					}
					else if(childStartIndex > -1)
					{
						startIndex = Math.Min(childStartIndex, startIndex);
					}
				}
			}

			return startIndex;
		}

		public static int GetStopIndex(CommonAcceptingNode node)
		{
			var stopIndex = node.TokenStopIndex == -1 ? -1 : node.TokenList[node.TokenStopIndex].StopIndex;

			for(var i = 0; i < node.ChildCount; i++)
			{
				if(node.GetChild(i) is CommonAcceptingNode child)
				{
					stopIndex = Math.Max(stopIndex, GetStopIndex(child));
				}
			}

			return stopIndex;
		}

		/// <summary>
		/// Check if the textbox needs completion
		/// </summary>
		public static bool IsCaretInContext(string expression, int offset)
		{
			try
			{
				var tree = SystemExpressionEngine.ThreadInstance.Parse(expression, true);
				if(tree != null)
				{
					for(int i = 0; i < tree.ChildCount; i++)
					{
						var child = tree.Children[i];
						var start = tree.TokenList[child.TokenStartIndex].StartIndex;
						var stop = tree.TokenList[child.TokenStopIndex].StopIndex;
						// The start is excluded, so a caret placed just before a child does not
						// count as inside it.
						if(start < offset && stop >= offset)
						{
							return IsInContext(child);
						}
					}
				}
			}
			catch(Exception)
			{
				return IsIndexInMathArea(expression, offset);
			}
			return false;
		}

		private static bool IsInContext(ITree node)
		{
			// go up node tree till no parent is given
			while(true)
			{
				// Any AcceptingMathNode above the node means the caret is inside a math area.
				if(node is AcceptingMathNode)
				{
					return true;
				}

				if(node?.Parent == null)
				{
					return false;
				}
				node = node.Parent as CommonAcceptingNode;
			}
		}

		public static string Compare(string expression)
		{
			return new Comparer(expression).Compare();
		}

		/// <summary>
		/// Return true if the caret is in a math area.
		/// </summary>
		public static bool IsIndexInMathArea(string expression, int index)
		{
			var tree = ExpressionParser.Parse(expression);

			var node = FindNode(tree, index);

			switch(node)
			{
				case AcceptingRootChunksNode _:
					// if caret is behind the last token but before $. The node symbolizes the whole raw string up-to that point
					// if the caret is after this, the node is set to the previous node
					if(index == expression.Length)
					{
						return IsEndOfExpressionIsMathArea(tree, expression);
					}
					// even if the caret is in the RawCodeNodes there is no math area
					return false;

				case AcceptingChunksNode _:
				case AcceptingStrongChunkNode _:
				case AcceptingStringNode _:
				case AcceptingStrongStringNode _:
				case AcceptingFreeQuoteNode _:
				case null:
					return false;

				case AcceptingMathNode _:
					// A caret just after '}' sits right behind a closed math area, so no
					// completion is offered.
					if(index > 0)
					{
						// a whole math area including the etc $ are math nodes. we do not want to see $ here for a completion
						return expression[index - 1] != '}';
					}
					return false;

				default:
					return true;
			}
		}

		/// <summary>
		/// scenario: 1 $ {'test} test A$
		/// last 2 characters are outside a math area (AcceptingChunks node) but the '$' before infects it as part of the outside node
		/// as '}' would be the corresponding math node closing. '$' is the last sign inside a math node
		/// </summary>
		/// <returns>Returns true if expression ends with }</returns>
		private static bool IsEndOfExpressionIsMathArea(CommonAcceptingNode tree, string expression)
		{
			var node = FindNode(tree, expression.Length - 1);
			switch(node)
			{
				case AcceptingMathNode _:
					return expression[expression.Length - 1] != '}';
				case AcceptingChunksNode _:
				case AcceptingStrongChunkNode _:
				case AcceptingStringNode _:
				case AcceptingStrongStringNode _:
				case AcceptingFreeQuoteNode _:
				case null:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Find the matching bracket for a given index. This index must contain a bracket. Other wise -1 is returned.
		/// </summary>
		public static int FindMatchingBracket(string expression, int index)
		{
			// Without this check an index at or past the end would throw when the finder reads the
			// character at the caret. A negative index is not checked here.
			if(index >= expression.Length){
				return -1;
			}
			return new BracketFinder(expression, index).FindMatchingBracket();
		}


		/// <summary>
		/// Compares the curly tree creation with our tree creation.
		/// </summary>
		private class Comparer
		{
			readonly string _Expression;

			public Comparer(string expression)
			{
				_Expression = expression;
			}

			public string Compare()
			{
				var expected = SystemExpressionEngine.ThreadInstance.Parse(_Expression, true);
				var actual = ExpressionParser.Parse(_Expression);

				using(var writer = new StringWriter())
				{
					CompareNodes(expected, actual, writer);

					return writer.ToString();
				}
			}

			void CompareNodes(CommonAcceptingNode expected, CommonAcceptingNode actual, TextWriter output, int depth = 0)
			{
				var padding = new string(' ', depth * 2);

				var expectedStartIndex = expected.TokenStartIndex == -1 ? -1 : expected.TokenList[expected.TokenStartIndex].StartIndex;
				var actualStartIndex = actual.TokenStartIndex == -1 ? -1 : actual.TokenList[actual.TokenStartIndex].StartIndex;
				var expectedStopIndex = expected.TokenStopIndex == -1 ? -1 : expected.TokenList[expected.TokenStopIndex].StopIndex;
				var actualStopIndex = actual.TokenStopIndex == -1 ? -1 : actual.TokenList[actual.TokenStopIndex].StopIndex;

				// The lengths are clamped so that a -1 index or a stop past the end does not throw
				// while building the debug text.
				var expectedDebug = _Expression.Substring(Math.Max(expectedStartIndex, 0), Math.Min(expectedStopIndex - expectedStartIndex + 1, _Expression.Length));
				var actualDebug = _Expression.Substring(Math.Max(actualStartIndex, 0), Math.Min(actualStopIndex - actualStartIndex + 1, _Expression.Length));

				output.WriteLine(padding + MergeValue(expected.GetType().Name, actual.GetType().Name));
				padding += "    ";
				output.WriteLine(padding + "TEXT:        " + MergeValue(expected.Token.Text, actual.Token.Text));
				output.WriteLine(padding + "START:       " + MergeValue(expected.Token.StartIndex, actual.Token.StartIndex));
				output.WriteLine(padding + "STOP:        " + MergeValue(expected.Token.StopIndex, actual.Token.StopIndex));
				output.WriteLine(padding + "TOKEN START: " + MergeValue(expectedStartIndex, actualStartIndex));
				output.WriteLine(padding + "TOKEN STOP:  " + MergeValue(expectedStopIndex, actualStopIndex));
				output.WriteLine(padding + "EXPRESSION:  " + MergeValue(expectedDebug, actualDebug));

				for(var i = 0; i < Math.Max(expected.ChildCount, actual.ChildCount); i++)
				{
					// When the child counts differ, GetChild gives null for the shorter side and
					// the next call dereferences it, so trees of different shape throw here.
					CompareNodes(expected.GetChild(i) as CommonAcceptingNode, actual.GetChild(i) as CommonAcceptingNode, output, depth + 1);
				}
			}

			static string MergeValue(object expected, object actual)
			{
				return expected + (!Equals(expected, actual) ? "  <-->  " + actual : "");
			}
		}

		private class BracketFinder
		{
			private static readonly char[] OpenBrackets = {'(', '['};
			private static readonly char[] CloseBrackets = {')', ']'};

			private readonly string _Input;
			private readonly int _CaretOffset;
			private int _MaxOffset;
			private int _Offset;
			private int _Level;
			private char _OpenBracket;
			private char _CloseBracket;

			public BracketFinder(string input, int caretOffset)
			{
				_Input = input;
				_CaretOffset = caretOffset;
				// At first only text up to and including the caret is scanned, so that the bracket
				// under the caret can be found and its depth learned. The forward search later
				// widens this to the whole input.
				_MaxOffset = Math.Min(_CaretOffset + 1, _Input.Length);
			}

			public int FindMatchingBracket()
			{
				_Offset = 0;
				_Level = 0;

				var bracket = _Input[_CaretOffset];

				var index = OpenBrackets.IndexOf(c => c == bracket);

				if (index > -1)
				{
					_OpenBracket = bracket;
					_CloseBracket = CloseBrackets[index];
					return FindNextMathAreaInRoot();
				}

				index = CloseBrackets.IndexOf(c => c == bracket);

				if (index > -1)
				{
					_OpenBracket = OpenBrackets[index];
					_CloseBracket = bracket;
					return FindNextMathAreaInRootBackwards();
				}

				return -1;
			}

			private int FindNextMathAreaInRoot()
			{
				while (_Offset < _MaxOffset)
				{
					if (!Find('$'))
					{
						return -1;
					}

					_Offset++;
					if (_Offset == _MaxOffset)
					{
						return -1;
					}

					// The opening bracket was found at the caret, so _Level now holds its depth.
					// The search then goes on to the end of the input for the closing bracket at
					// that same depth.
					if (GetNextChar() == '{' && FindBracketInMathArea(_OpenBracket))
					{
						_MaxOffset = _Input.Length;
						_Offset++;

						if (_Offset == _MaxOffset)
						{
							return -1;
						}

						if (FindBracketInMathArea(_CloseBracket, _Level))
						{
							return _Offset;
						}

						// No closing bracket was found in this area, so the search goes on past
						// the current character for the next '$'.
						_Offset++;
					}
				}

				return -1;
			}

			private int FindNextMathAreaInRootBackwards()
			{
				while (_Offset < _MaxOffset)
				{
					if (!Find('$'))
					{
						return -1;
					}

					_Offset++;
					if (_Offset == _MaxOffset)
					{
						return -1;
					}

					// The closing bracket at the caret was found and gives the depth. The scan
					// restarts from the beginning, and the last opening bracket before the caret
					// at that depth is kept as the match.
					if (GetNextChar() == '{' && FindBracketInMathArea(_CloseBracket))
					{
						var result = -1;
						var searchLevel = _Level;
						_Offset = 0;
						_Level = 0;

						while (_Offset < _CaretOffset)
						{
							if (HandleNextMathArea(_OpenBracket, searchLevel))
							{
								result = _Offset;
								_Offset++;
								while (_Offset < _CaretOffset && FindBracketInMathArea(_OpenBracket, searchLevel))
								{
									result = _Offset;
									_Offset++;
								}
							}
						}

						return result;
					}
				}

				return -1;
			}

			private bool HandleNextMathArea(char bracket, int searchLevel)
			{
				if (!Find('$'))
				{
					return false;
				}

				_Offset++;
				if (_Offset == _MaxOffset)
				{
					return false;
				}

				return GetNextChar() == '{' && FindBracketInMathArea(bracket, searchLevel);
			}

			/// <summary>
			/// Scans forward from _Offset inside a math area, tracking bracket depth in _Level. It
			/// returns true on the wanted bracket when it sits at the caret or when its depth
			/// equals searchLevel; the default of -1 never equals a depth reached by an opening
			/// bracket, so then only the caret position matches.
			/// </summary>
			private bool FindBracketInMathArea(char bracket, int searchLevel = -1)
			{
				while (_Offset < _MaxOffset)
				{
					if (!Find('"', '\'', '}', _OpenBracket, _CloseBracket))
					{
						return false;
					}

					var next = GetNextChar();

					// _Level is raised before the check, so an opening bracket is reported with
					// its own depth: the first '(' after "${" reports level 1.
					if (next == _OpenBracket)
					{
						_Level++;
						if (bracket == next)
						{
							if (_Offset == _CaretOffset || _Level == searchLevel)
							{
								return true;
							}
						}
						_Offset++;
						continue;
					}

					if (next == _CloseBracket)
					{
						// A closing bracket is checked before _Level is lowered, so it reports the
						// same depth as its opening bracket; this lets the forward search look for
						// the close at the level found for the open.
						if (bracket == next)
						{
							if (_Offset == _CaretOffset || _Level == searchLevel)
							{
								return true;
							}
						}
						_Level--;
						_Offset++;
						continue;
					}

					switch (next)
					{
						case '\'':
							_Offset++;
							if (!Find('\''))
							{
								return false;
							}
							break;
						// Inside a double-quoted string a '$' starts a nested math area, which is
						// searched with the same bracket and level. Text in single quotes is
						// skipped with no such nesting.
						case '"':
							_Offset++;
							if (!Find('$', '"'))
							{
								return false;
							}
							if (GetNextChar() == '$')
							{
								var result = HandleNextMathArea(bracket, searchLevel);
								// The nested result is returned when the scan has run out of input
								// or stopped on the wanted bracket. Otherwise the loop goes on
								// from where the nested scan stopped.
								if (_Offset == _MaxOffset || bracket == GetNextChar())
								{
									return result;
								}
								continue;
							}
							break;
						// A '}' closes the current math area, so the search in this area ends
						// without a match.
						case '}':
							_Offset++;
							return false;
					}
					_Offset++;
				}
				return false;
			}

			private char GetNextChar()
			{
				return _Input[_Offset];
			}

			private bool Find(params char[] characters)
			{
				while (_Offset < _MaxOffset)
				{
					if (characters.Contains(GetNextChar()))
					{
						return true;
					}
					_Offset++;
				}
				return false;
			}
		}
	}
}
