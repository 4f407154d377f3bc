// Stand-in for the outside expression library: reads an expression text into the tree of accepting nodes.
using System;
using System.Collections.Generic;
using System.Linq;
using Antlr.Runtime;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax
{
	/// <summary>
	/// Syntax: plain text, with "${ expression }", "$(( expression ))", "$(PropertyName)" and "$Name" areas.
	/// Expressions know + - * / % ** (power), unary minus, [a, b] lists, x[i] indexing, ( ) groups, "text with $areas",
	/// 'raw text', numbers, null, "if c then a else b" and calls Name or Name(arg, ...); names may hold letters, digits, '.' and '_'.
	/// A node that could not be read carries its error text; reading never throws.
	/// </summary>
	internal class ExpressionTreeBuilder
	{
		private readonly string _Text;
		private readonly bool _ParseDollarNames;
		private readonly Dictionary<CommonAcceptingNode, int[]> _Spans = new Dictionary<CommonAcceptingNode, int[]>();
		private int _Pos;

		private ExpressionTreeBuilder(string text, bool parseDollarNames)
		{
			_Text = text ?? string.Empty;
			_ParseDollarNames = parseDollarNames;
		}

		public static CommonAcceptingNode Build(string text, bool parseDollarNames)
		{
			var builder = new ExpressionTreeBuilder(text, parseDollarNames);
			var root = builder.ReadRoot();
			builder.AssignTokens(root);
			return root;
		}

		#region tokens

		private void AssignTokens(CommonAcceptingNode root)
		{
			var tokens = new List<IToken>();
			Number(root, tokens);
			var eof = new CommonToken(CharStreamConstants.EndOfFile, "EOF") { TokenIndex = tokens.Count, StartIndex = _Text.Length, StopIndex = _Text.Length };
			tokens.Add(eof);
			root.TokenStopIndex = eof.TokenIndex;
			root.AnnotateTokenList(tokens);
		}

		private void Number(CommonAcceptingNode node, List<IToken> tokens)
		{
			var span = _Spans[node];
			var token = (CommonToken)node.Token;
			token.TokenIndex = tokens.Count;
			token.StartIndex = span[0];
			token.StopIndex = span[1] - 1;
			var lineStart = span[0] <= 0 ? -1 : _Text.LastIndexOf('\n', Math.Min(span[0], _Text.Length) - 1);
			token.Line = 1 + _Text.Take(Math.Max(0, Math.Min(span[0], _Text.Length))).Count(c => c == '\n');
			token.CharPositionInLine = span[0] - lineStart - 1;
			tokens.Add(token);

			int first = token.TokenIndex, last = token.TokenIndex;
			for (var i = 0; i < node.ChildCount; i++)
			{
				var child = (CommonAcceptingNode)node.GetChild(i);
				Number(child, tokens);
				if (tokens[child.TokenStartIndex].StartIndex <= tokens[first].StartIndex)
					first = child.TokenStartIndex;
				if (tokens[child.TokenStopIndex].StopIndex >= tokens[last].StopIndex)
					last = child.TokenStopIndex;
			}

			node.TokenStartIndex = first;
			node.TokenStopIndex = last;
		}

		private T Node<T>(Func<IToken, T> create, int type, int start, int stop, string text) where T : CommonAcceptingNode
		{
			var node = create(new CommonToken(type, text));
			_Spans[node] = new[] { start, stop };
			return node;
		}

		private void Close(CommonAcceptingNode node, string error = null)
		{
			_Spans[node][1] = _Pos;
			if (error != null)
				node.Error = error;
		}

		private static T Add<T>(T parent, CommonAcceptingNode child) where T : CommonAcceptingNode
		{
			if (child != null)
				parent.AddChild(child);
			return parent;
		}

		#endregion

		#region reading

		private bool Eof => _Pos >= _Text.Length;
		private char Current => _Text[_Pos];
		private bool At(char c) => !Eof && _Text[_Pos] == c;

		private void SkipBlanks()
		{
			while (!Eof && char.IsWhiteSpace(Current))
				_Pos++;
		}

		private string ReadName()
		{
			var start = _Pos;
			if (!Eof && char.IsLetter(Current))
				while (!Eof && (char.IsLetterOrDigit(Current) || Current == '.' || Current == '_'))
					_Pos++;
			return _Text.Substring(start, _Pos - start);
		}

		private CommonAcceptingNode ReadRoot()
		{
			var root = Node(t => new AcceptingRootChunksNode(t), 60, 0, 0, "ROOT_CHUNKS");
			var textStart = 0;
			while (!Eof)
			{
				if (Current == '$' && (_ParseDollarNames || _Pos + 1 < _Text.Length && (_Text[_Pos + 1] == '{' || _Text[_Pos + 1] == '(')))
				{
					AddText(root, textStart, _Pos, false);
					_Pos++;
					root.AddChild(ReadDollar());
					textStart = _Pos;
					continue;
				}

				_Pos++;
			}

			AddText(root, textStart, _Pos, false);
			Close(root);
			return root;
		}

		private void AddText(CommonAcceptingNode parent, int start, int stop, bool strong)
		{
			if (stop <= start)
				return;
			var text = _Text.Substring(start, stop - start);
			parent.AddChild(strong
				? (CommonAcceptingNode)Node(t => new AcceptingStrongStringNode(t), 63, start, stop, text)
				: Node(t => new AcceptingStringNode(t), 32, start, stop, text));
		}

		/// <summary>
		/// Entered behind the '$'.
		/// </summary>
		private CommonAcceptingNode ReadDollar()
		{
			var start = _Pos - 1;
			if (At('{'))
			{
				_Pos++;
				return ReadMath(start, "}");
			}

			if (At('('))
			{
				_Pos++;
				if (At('('))
				{
					_Pos++;
					return ReadMath(start, "))");
				}

				var property = Node(t => new AcceptingPropertyNode(t), 56, start, start, "PROPERTY");
				SkipBlanks();
				var idStart = _Pos;
				var name = ReadName();
				property.AddChild(Node(t => new AcceptingIdNode(t), 59, idStart, _Pos, name));
				SkipBlanks();
				if (!At(')'))
				{
					Close(property, Errors.ExpectedClosingRoundBracket);
					return property;
				}

				_Pos++;
				Close(property, name.Length == 0 ? Errors.ExpectedId : null);
				return property;
			}

			var math = Node(t => new AcceptingMathNode(t), 39, start, start, "MATH");
			var function = Node(t => new AcceptingFunctionNode(t), 23, start, start, "FUNCTION");
			var id = ReadName();
			function.AddChild(Node(t => new AcceptingDollarIdNode(t), 59, start, _Pos, "$" + id));
			Close(function, id.Length == 0 ? Errors.ExpectedId : null);
			math.AddChild(function);
			Close(math);
			return math;
		}

		private CommonAcceptingNode ReadMath(int start, string closing)
		{
			var math = Node(t => new AcceptingMathNode(t), 39, start, start, "MATH");
			Add(math, ReadSum(true));
			SkipBlanks();
			if (string.CompareOrdinal(_Text, _Pos, closing, 0, closing.Length) != 0)
			{
				Close(math, closing == "}" ? Errors.ExpectedClosingCurlyBracket : Errors.ExpectedClosingRoundBracket);
				return math;
			}

			_Pos += closing.Length;
			Close(math);
			return math;
		}

		private CommonAcceptingNode Binary(Func<IToken, CommonAcceptingNode> create, int type, string op, CommonAcceptingNode left, Func<CommonAcceptingNode> right)
		{
			var node = Node(create, type, _Pos, _Pos + op.Length, op);
			_Pos += op.Length;
			Add(node, left);
			Add(node, right());
			return node;
		}

		private CommonAcceptingNode ReadSum(bool allowEmpty = false)
		{
			var node = ReadProduct(allowEmpty);
			while (true)
			{
				SkipBlanks();
				if (At('+'))
					node = Binary(t => new AcceptingPlusNode(t), 55, "+", node, () => ReadProduct());
				else if (At('-'))
					node = Binary(t => new AcceptingMinusNode(t), 40, "-", node, () => ReadProduct());
				else
					return node;
			}
		}

		private CommonAcceptingNode ReadProduct(bool allowEmpty = false)
		{
			var node = ReadPower(allowEmpty);
			while (true)
			{
				SkipBlanks();
				if (At('*'))
					node = Binary(t => new AcceptingTimesNode(t), 66, "*", node, () => ReadPower());
				else if (At('/'))
					node = Binary(t => new AcceptingDivNode(t), 14, "/", node, () => ReadPower());
				else if (At('%'))
					node = Binary(t => new AcceptingModNode(t), 41, "%", node, () => ReadPower());
				else
					return node;
			}
		}

		private CommonAcceptingNode ReadPower(bool allowEmpty = false)
		{
			var node = ReadIndexed(allowEmpty);
			while (true)
			{
				SkipBlanks();
				if (_Pos + 1 < _Text.Length && Current == '*' && _Text[_Pos + 1] == '*')
					node = Binary(t => new AcceptingExpoNode(t), 19, "**", node, () => ReadIndexed(false));
				else
					return node;
			}
		}

		private CommonAcceptingNode ReadIndexed(bool allowEmpty)
		{
			var node = ReadPrimary(allowEmpty);
			while (true)
			{
				SkipBlanks();
				if (!At('['))
					return node;

				var index = Node(t => new AcceptingIndexNode(t), 50, _Pos, _Pos + 1, "[");
				_Pos++;
				Add(index, node);
				Add(index, ReadPrimary(false));
				SkipBlanks();
				if (!At(']'))
				{
					Close(index, Errors.ExpectedClosingSquareBracket);
					return index;
				}

				_Pos++;
				Close(index);
				node = index;
			}
		}

		private CommonAcceptingNode ReadPrimary(bool allowEmpty)
		{
			SkipBlanks();
			if (Eof)
				return allowEmpty ? null : Node(t => new AcceptingTNullNode(t), 43, _Pos, _Pos, "null").WithError(Errors.ExpectedExpression);

			var start = _Pos;
			switch (Current)
			{
				case '$':
					_Pos++;
					return ReadDollar();
				case '(':
				{
					_Pos++;
					var group = Node(t => new AcceptingGroupNode(t), 26, start, start, "GROUP");
					Add(group, ReadSum());
					SkipBlanks();
					if (!At(')'))
					{
						Close(group, Errors.ExpectedClosingRoundBracket);
						return group;
					}

					_Pos++;
					Close(group);
					return group;
				}
				case '[':
					_Pos++;
					return ReadSequence(Node(t => new AcceptingVariantListNode(t), 71, start, start, "VARIANT_LIST"), ']', Errors.ExpectedClosingSquareBracket);
				case '-':
				{
					_Pos++;
					var minus = Node(t => new AcceptingMinusNode(t), 40, start, start + 1, "-");
					return Eof ? minus.WithError(Errors.ExpectedExpression) : Add(minus, ReadPower());
				}
				case '"':
					_Pos++;
					return ReadQuoted(start);
				case '\'':
				{
					_Pos++;
					var chunk = Node(t => new AcceptingStrongChunkNode(t), 62, start, start, "STRONG_CHUNK");
					var end = _Text.IndexOf('\'', _Pos);
					AddText(chunk, _Pos, end < 0 ? _Text.Length : end, true);
					_Pos = end < 0 ? _Text.Length : end + 1;
					Close(chunk, end < 0 ? Errors.ExpectedSingleQuote : null);
					return chunk;
				}
			}

			if (char.IsDigit(Current))
				return ReadNumber();

			if (char.IsLetter(Current))
			{
				var name = ReadName();
				if (name == "if")
					return ReadIf(start);
				if (name == "null")
					return Node(t => new AcceptingTNullNode(t), 43, start, _Pos, "null");

				var function = Node(t => new AcceptingFunctionNode(t), 23, start, _Pos, "FUNCTION");
				function.AddChild(Node(t => new AcceptingIdNode(t), 59, start, _Pos, name));
				SkipBlanks();
				if (At('('))
				{
					_Pos++;
					function.AddChild(ReadSequence(Node(t => new AcceptingParameterListNode(t), 54, _Pos - 1, _Pos, "PARA_LIST"), ')', Errors.ExpectedClosingRoundBracket));
				}

				Close(function);
				return function;
			}

			if (allowEmpty)
				return null;

			// A closing bracket stays for the enclosing rule; any other character is skipped.
			if (Current != ')' && Current != ']' && Current != '}')
				_Pos++;
			return Node(t => new AcceptingTNullNode(t), 43, start, Math.Max(_Pos, start + 1), "null").WithError(Errors.ExpectedExpression);
		}

		private CommonAcceptingNode ReadSequence(CommonAcceptingNode sequence, char closing, string error)
		{
			var first = true;
			while (true)
			{
				var item = ReadSum(first);
				SkipBlanks();
				if (item == null && At(closing))
					break;
				if (item == null)
				{
					Close(sequence, error);
					return sequence;
				}

				first = false;
				sequence.AddChild(item);
				if (At(','))
				{
					_Pos++;
					continue;
				}

				if (At(closing))
					break;
				Close(sequence, closing == ')' ? Errors.ExpectedCommaOrClosingRoundBracket : error);
				return sequence;
			}

			_Pos++;
			Close(sequence);
			return sequence;
		}

		private CommonAcceptingNode ReadQuoted(int start)
		{
			var chunk = Node(t => new AcceptingChunksNode(t), 8, start, start, "CHUNKS");
			var textStart = _Pos;
			while (!Eof)
			{
				switch (Current)
				{
					case '\\':
						_Pos = Math.Min(_Pos + 2, _Text.Length);
						continue;
					case '$':
						AddText(chunk, textStart, _Pos, false);
						_Pos++;
						chunk.AddChild(ReadDollar());
						textStart = _Pos;
						continue;
					case '"':
						AddText(chunk, textStart, _Pos, false);
						_Pos++;
						Close(chunk);
						return chunk;
					default:
						_Pos++;
						continue;
				}
			}

			AddText(chunk, textStart, _Pos, false);
			Close(chunk, Errors.ExpectedDoubleQuote);
			return chunk;
		}

		private CommonAcceptingNode ReadNumber()
		{
			var start = _Pos;
			var isInteger = true;
			while (!Eof && char.IsDigit(Current))
				_Pos++;
			if (At('.'))
			{
				isInteger = false;
				_Pos++;
				while (!Eof && char.IsDigit(Current))
					_Pos++;
			}

			string error = null;
			if (At('e') || At('E'))
			{
				isInteger = false;
				_Pos++;
				if (At('+') || At('-'))
					_Pos++;
				if (Eof || !char.IsDigit(Current))
					error = Errors.InvalidNumber;
				while (!Eof && char.IsDigit(Current))
					_Pos++;
			}

			var text = _Text.Substring(start, _Pos - start);
			CommonAcceptingNode node = isInteger
				? (CommonAcceptingNode)Node(t => new AcceptingIntNode(t), 33, start, _Pos, text)
				: Node(t => new AcceptingFloatNode(t), 22, start, _Pos, text);
			return node.WithError(error);
		}

		private CommonAcceptingNode ReadIf(int start)
		{
			var node = Node(t => new AcceptingIfNode(t), 31, start, start + 2, "if");
			var parts = new[] { (null as string, Errors.ExpectedCondition), ("then", Errors.ExpectedThenExpression), ("else", Errors.ExpectedElseExpression) };
			foreach (var (keyword, missing) in parts)
			{
				if (keyword != null)
				{
					SkipBlanks();
					if (ReadName() != keyword)
					{
						Close(node, keyword == "then" ? Errors.ExpectedThen : Errors.ExpectedElse);
						return node;
					}
				}

				var part = ReadSum(true);
				if (part == null)
				{
					Close(node, missing);
					return node;
				}

				node.AddChild(part);
			}

			Close(node);
			return node;
		}

		#endregion

		/// <summary>
		/// The error texts of nodes that could not be read.
		/// </summary>
		private static class Errors
		{
			public const string ExpectedId = "A name is expected.";
			public const string ExpectedClosingRoundBracket = "')' is expected.";
			public const string ExpectedClosingCurlyBracket = "'}' is expected.";
			public const string ExpectedClosingSquareBracket = "']' is expected.";
			public const string ExpectedExpression = "An expression is expected.";
			public const string ExpectedCondition = "A condition is expected.";
			public const string ExpectedThen = "'then' is expected.";
			public const string ExpectedThenExpression = "An expression is expected after 'then'.";
			public const string ExpectedElse = "'else' is expected.";
			public const string ExpectedElseExpression = "An expression is expected after 'else'.";
			public const string ExpectedCommaOrClosingRoundBracket = "',' or ')' is expected.";
			public const string ExpectedDoubleQuote = "'\"' is expected.";
			public const string ExpectedSingleQuote = "''' is expected.";
			public const string InvalidNumber = "The number is not valid.";
		}
	}

	internal static class CommonAcceptingNodeExtensions
	{
		public static CommonAcceptingNode WithError(this CommonAcceptingNode node, string error)
		{
			if (error != null)
				node.Error = error;
			return node;
		}
	}
}
