/*
 * Turns a template string, in which literal text is mixed with `$`-introduced expressions, into a
 * tree of ANTLR-token-backed accepting nodes. The static Parse makes a single-use instance whose
 * `_Offset` cursor over the string is the state every parse method reads and advances.
 * ParseRootChunk splits literal text from `$` areas, and expressions descend by precedence from
 * ParseExpression (+ -) through ParseTerm (* / %), ParseFactor (**) and ParseExponents (postfix [
 * ]) to ParseIndex, which reads one operand. Syntax problems such as a missing bracket are
 * recorded as an ErrorType on the private Node they concern, and parsing carries on. ConvertNode
 * then rebuilds that tree as accepting nodes with a flat token list and token ranges,
 * HandleSpecialNodeBehaviors adjusts tokens and adds an EOF token, and AnnotateTokenList receives
 * the final list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Antlr.Runtime;
using Antlr.Runtime.Tree;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
    /// <summary>
    /// Entry is the static Parse; the instance members form one recursive-descent pass over a
    /// single string.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming"), SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ExpressionParser
    {
        /// <summary>
        /// Source text; every offset in the Node tree indexes into it.
        /// </summary>
        private readonly string _Expression;

        /// <summary>
        /// Cached length; an offset equal to it means the end of input, see IsEof.
        /// </summary>
        private readonly int _Eof;
        /// <summary>
        /// Shared read position. Most parse methods are entered just after the characters that
        /// selected them were consumed, which is why they compute their start as `_Offset - 1`, or
        /// `- 2` and `- 3` for "${" or "$(" and "$((".
        /// </summary>
        private int _Offset;

        /// <summary>
        /// Each instance parses one string once; `_Offset` starts at 0 and is never reset. A null
        /// expression throws here when its Length is read.
        /// </summary>
        private ExpressionParser(string expression)
        {
            _Expression = expression;
            _Eof = _Expression.Length;
        }

        /// <summary>
        /// Empty input gives a root with no children; conversion then places the EOF token at
        /// StartIndex 0, because the root's inclusive StopIndex is 0 - 1 = -1.
        /// </summary>
        public static CommonAcceptingNode Parse(string expression)
        {
            return new ExpressionParser(expression).Parse();
        }

        private CommonAcceptingNode Parse()
        {
            return ConvertNode(ParseRootChunk());
        }

        /// <summary>
        /// Two passes: the recursive overload builds tokens and ranges, then
        /// HandleSpecialNodeBehaviors rewrites some tokens and appends more, so AnnotateTokenList
        /// must come last. For "${1+2}" list indexes 0–4 hold root, Math, '+', '1', '2'; the second
        /// pass appends EOF at index 5 (StartIndex 6) and a zero-positioned copy of the Math token
        /// at 6.
        /// </summary>
        private static CommonAcceptingNode ConvertNode(Node node)
        {
            var tokenList = new List<IToken>();

            var result = ConvertNode(node, tokenList);
            HandleSpecialNodeBehaviors(result, tokenList);

            result.AnnotateTokenList(tokenList);
            return result;
        }

        /// <summary>
        /// Tokens are appended in pre-order, a node's before its children's, so list order is not
        /// source order.
        /// </summary>
        private static CommonAcceptingNode ConvertNode(Node node, IList<IToken> tokenList)
        {
            var result = CreateAcceptingNode(node);

            var token = result.Token;
            token.TokenIndex = tokenList.Count;
            token.StartIndex = node.Start;
            // Node.Stop is exclusive and the token's StopIndex inclusive: a '+' at offset 3 has
            // Start 3 and Stop 4, giving StartIndex 3 and StopIndex 3.
            token.StopIndex = node.Stop - 1;
            token.Text = node.Text;
            tokenList.Add(token);

            // Children must be converted before the range lookup below, because FindStartToken and
            // FindStopToken read each child's TokenStartIndex and TokenStopIndex.
            foreach (var child in node.Children)
                result.AddChild(ConvertNode(child, tokenList));
            // The range runs from the earliest-starting to the latest-ending token among the node
            // and its children; for the '+' of "${1+2}" that is the '1' token (index 3) to the '2'
            // token (index 4).
            result.TokenStartIndex = FindStartToken(result, tokenList).TokenIndex;
            result.TokenStopIndex = FindStopToken(result, tokenList).TokenIndex;

            // The error text is looked up by the ErrorType member's name; nodes without an error
            // get null.
            result.Error = node.Error != ErrorType.None ? ResourceHelper.Get<ExpressionParser>(node.Error.ToString()) : null;

            return result;
        }

        /// <summary>
        /// Walks the tree in pre-order, so a parent is adjusted before its children; the DollarId
        /// case depends on this because it replaces a token its parent has already copied into the
        /// list. Operator cases narrow a node's range to its own token when it sits inside a
        /// same-level chain.
        /// </summary>
        private static void HandleSpecialNodeBehaviors(CommonAcceptingNode node, IList<IToken> tokenList)
        {
            switch (node)
            {
                case AcceptingRootChunksNode rootChunksNode:
                {
                    // The EOF token goes one past the root's inclusive StopIndex, at the input
                    // length; the initializer reads StopIndex before the next two lines zero it,
                    // so their order matters.
                    var eofToken = new CommonToken(CharStreamConstants.EndOfFile)
                    {
                        TokenIndex = tokenList.Count,
                        StartIndex = node.Token.StopIndex + 1,
                        StopIndex = node.Token.StopIndex + 1,
                        Text = "EOF"
                    };

                    node.Token.StartIndex = 0;
                    node.Token.StopIndex = 0;
                    tokenList.Add(eofToken);
                    // The root's range is extended to end at the EOF token.
                    node.TokenStopIndex = eofToken.TokenIndex;
                    break;
                }
                // These structural kinds get a copy of their token appended at the end of the list
                // with position 0; the original stays at its old index, and the node's
                // TokenStartIndex and TokenStopIndex keep the values set in ConvertNode.
                case AcceptingMathNode _:
                case AcceptingVariantListNode _:
                case AcceptingFunctionNode _:
                case AcceptingParameterListNode _:
                case AcceptingGroupNode _:
                case AcceptingChunksNode _:
                case AcceptingStrongChunkNode _:
                {
                    node.Token = new CommonToken(node.Token)
                    {
                        TokenIndex = tokenList.Count,
                        StartIndex = 0,
                        StopIndex = 0,
                    };
                    tokenList.Add(node.Token);
                    break;
                }
                case AcceptingDollarIdNode _:
                {
                    // Only a DollarId whose parent is a function changes anything here.
                    if (!(node.Parent is AcceptingFunctionNode functionNode))
                        break;

                    // The parent function loses its token range (-1) and gets a fresh token with
                    // no index or position, replacing the copy it received when it was visited;
                    // that copy remains in the list.
                    functionNode.TokenStartIndex = -1;
                    functionNode.TokenStopIndex = -1;
                    functionNode.Token = new CommonToken(23, "FUNCTION");
                    break;
                }
                case AcceptingIndexNode _:
                {
                    // The copy keeps the start offset of the '[' and stops there, so it covers one
                    // character instead of the whole "[...]" span.
                    node.Token = new CommonToken(node.Token)
                    {
                        TokenIndex = tokenList.Count,
                        StopIndex = node.Token.StartIndex,
                    };
                    tokenList.Add(node.Token);

                    // In "a[1][2]" the tree is Index(Index(a, 1), 2); the inner index's range is
                    // reduced to its own '[' token.
                    if (node.Parent is AcceptingIndexNode)
                    {
                        node.TokenStartIndex = node.Token.TokenIndex;
                        node.TokenStopIndex = node.Token.TokenIndex;
                    }

                    break;
                }
                // Additive operators chain to the left: "1+2-3" is Minus(Plus(1, 2), 3), and the
                // inner Plus's range is reduced to its operator token. A Minus under a Plus or
                // Minus, unary ones included, is reduced the same way.
                case AcceptingPlusNode _:
                    if (node.Parent is AcceptingPlusNode || node.Parent is AcceptingMinusNode)
                    {
                        node.TokenStartIndex = node.Token.TokenIndex;
                        node.TokenStopIndex = node.Token.TokenIndex;
                    }
                    break;
                case AcceptingMinusNode _:
                    if (node.Parent is AcceptingPlusNode || node.Parent is AcceptingMinusNode)
                    {
                        node.TokenStartIndex = node.Token.TokenIndex;
                        node.TokenStopIndex = node.Token.TokenIndex;
                    }
                    break;
                // Same rule one level up: *, / and % nested in any of the three.
                case AcceptingTimesNode _:
                    if (node.Parent is AcceptingTimesNode || node.Parent is AcceptingDivNode || node.Parent is AcceptingModNode)
                    {
                        node.TokenStartIndex = node.Token.TokenIndex;
                        node.TokenStopIndex = node.Token.TokenIndex;
                    }
                    break;
                case AcceptingDivNode _:
                    if (node.Parent is AcceptingTimesNode || node.Parent is AcceptingDivNode || node.Parent is AcceptingModNode)
                    {
                        node.TokenStartIndex = node.Token.TokenIndex;
                        node.TokenStopIndex = node.Token.TokenIndex;
                    }
                    break;
                case AcceptingModNode _:
                    if (node.Parent is AcceptingTimesNode || node.Parent is AcceptingDivNode || node.Parent is AcceptingModNode)
                    {
                        node.TokenStartIndex = node.Token.TokenIndex;
                        node.TokenStopIndex = node.Token.TokenIndex;
                    }
                    break;
                // "2**3**2" parses as Exponent(Exponent(2, 3), 2); the inner one is reduced to its
                // "**" token.
                case AcceptingExpoNode _:
                    if (node.Parent is AcceptingExpoNode)
                    {
                        node.TokenStartIndex = node.Token.TokenIndex;
                        node.TokenStopIndex = node.Token.TokenIndex;
                    }
                    break;
            }

            // Recursion follows the node's own case, giving the pre-order described above.
            for (var i = 0; i < node.ChildCount; ++i)
                HandleSpecialNodeBehaviors(node.GetChild(i) as CommonAcceptingNode, tokenList);
        }

        /// <summary>
        /// Children are compared by character StartIndex, not list index, because the list is in
        /// pre-order; `&lt;=` lets a later child win a tie.
        /// </summary>
        private static IToken FindStartToken(CommonAcceptingNode node, IList<IToken> tokenList)
        {
            IToken startToken = node.Token;
            for (var i = 0; i < node.ChildCount; ++i)
            {
                if (!(node.GetChild(i) is CommonAcceptingNode child))
                    continue;

                startToken = tokenList[child.TokenStartIndex].StartIndex <= startToken.StartIndex
                    ? tokenList[child.TokenStartIndex]
                    : startToken;
            }

            return startToken;
        }

        /// <summary>
        /// Mirror of FindStartToken using StopIndex; `&gt;=` likewise lets a later child win a tie.
        /// </summary>
        private static IToken FindStopToken(CommonAcceptingNode node, IList<IToken> tokenList)
        {
            IToken stopToken = node.Token;
            for (var i = 0; i < node.ChildCount; ++i)
            {
                if (!(node.GetChild(i) is CommonAcceptingNode child))
                    continue;

                stopToken = tokenList[child.TokenStopIndex].StopIndex >= stopToken.StopIndex
                    ? tokenList[child.TokenStopIndex]
                    : stopToken;
            }

            return stopToken;
        }

        /// <summary>
        /// Each kind gets a new token carrying a fixed numeric token type; Id and DollarId share
        /// one. Every NodeType member has a case, so the exception is reached only for a value
        /// outside the enum.
        /// </summary>
        private static CommonAcceptingNode CreateAcceptingNode(Node node)
        {
            switch (node.Type)
            {
                case NodeType.RootChunk:
                    return new AcceptingRootChunksNode(new CommonToken(60));
                case NodeType.Chunk:
                    return new AcceptingChunksNode(new CommonToken(8));
                case NodeType.String:
                    return new AcceptingStringNode(new CommonToken(32));
                case NodeType.Math:
                    return new AcceptingMathNode(new CommonToken(39));
                case NodeType.Function:
                    return new AcceptingFunctionNode(new CommonToken(23));
                case NodeType.Id:
                    return new AcceptingIdNode(new CommonToken(59));
                case NodeType.Parameters:
                    return new AcceptingParameterListNode(new CommonToken(54));
                case NodeType.DollarId:
                    return new AcceptingDollarIdNode(new CommonToken(59));
                case NodeType.Property:
                    return new AcceptingPropertyNode(new CommonToken(56));
                case NodeType.Group:
                    return new AcceptingGroupNode(new CommonToken(26));
                case NodeType.List:
                    return new AcceptingVariantListNode(new CommonToken(71));
                case NodeType.Index:
                    return new AcceptingIndexNode(new CommonToken(50));
                case NodeType.StrongChunk:
                    return new AcceptingStrongChunkNode(new CommonToken(62));
                case NodeType.StrongString:
                    return new AcceptingStrongStringNode(new CommonToken(63));
                case NodeType.Plus:
                    return new AcceptingPlusNode(new CommonToken(55));
                case NodeType.Minus:
                    return new AcceptingMinusNode(new CommonToken(40));
                case NodeType.Times:
                    return new AcceptingTimesNode(new CommonToken(66));
                case NodeType.Division:
                    return new AcceptingDivNode(new CommonToken(14));
                case NodeType.Mod:
                    return new AcceptingModNode(new CommonToken(41));
                case NodeType.Exponent:
                    return new AcceptingExpoNode(new CommonToken(19));
                case NodeType.Int:
                    return new AcceptingIntNode(new CommonToken(33));
                case NodeType.Float:
                    return new AcceptingFloatNode(new CommonToken(22));
                case NodeType.Null:
                    return new AcceptingTNullNode(new CommonToken(43));
                case NodeType.If:
                    return new AcceptingIfNode(new CommonToken(31));
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Alternates between literal runs and `$` areas until the end. Example: "Hi $x!" gives
        /// String "Hi ", then Math(Function(DollarId "$x")), then String "!".
        /// </summary>
        private Node ParseRootChunk()
        {
            var rootNode = new Node(NodeType.RootChunk, _Offset, "ROOT_CHUNKS");
            while (!IsEof())
            {
                // The '$' is consumed first; ParseDollarArea finds it again at `_Offset - 1`.
                if (GetChar() == '$')
                {
                    Increment();
                    rootNode.Add(ParseDollarArea());
                    continue;
                }

                // A literal run ends before the next '$' or at the end; Find leaves `_Offset` on
                // the '$' so the next iteration handles it.
                var chunk = new Node(NodeType.String, _Offset);
                Find('$');
                chunk.Stop = _Offset;
                chunk.Text = Substring(chunk.Start, _Offset);
                rootNode.Add(chunk);
            }

            rootNode.Stop = _Offset;
            return rootNode;
        }

        /// <summary>
        /// Chooses the form after '$': "(" leads to a property or "((" math area, "{" to a math
        /// area, anything else to a `$name` function. Each branch returns a Math node except the
        /// "(" branch, which can also return a Property.
        /// </summary>
        private Node ParseDollarArea()
        {
            // A trailing lone '$' still yields the full Math/Function/DollarId shape, each
            // spanning just the '$', with the error on the function.
            if (IsEof())
            {
                var math = new Node(NodeType.Math, _Offset - 1, _Offset, "MATH");
                var func = new Node(NodeType.Function, _Offset - 1, _Offset, "FUNCTION");
                math.Add(func);
                func.Error = ErrorType.ExpectedId;
                func.Add(new Node(NodeType.DollarId, _Offset - 1, _Offset, "$"));

                return math;
            }

            switch (GetChar())
            {
                case '(':
                    Increment();
                    return ParseDollarParenthesesArea();
                case '{':
                    Increment();
                    return ParseMathArea();
                default:
                {
                    // Math and Function both start at the '$'. No parameter list is read here, so
                    // at top level "$f(1)" leaves "(1)" as literal text.
                    var math = new Node(NodeType.Math, _Offset - 1, "MATH");
                    var func = new Node(NodeType.Function, _Offset - 1, "FUNCTION");
                    math.Add(func);
                    func.Add(ParseFunctionName(true));
                    func.Stop = _Offset;
                    math.Stop = _Offset;
                    return math;
                }
            }
        }

        /// <summary>
        /// With isDollar the DollarId starts at the '$' and its text includes it, so "$abc.d" gives
        /// "$abc.d". If no letter follows, nothing is consumed and the node covers only the '$'
        /// with ExpectedId; at top level the '5' of "$5" is then read as literal text.
        /// </summary>
        private Node ParseFunctionName(bool isDollar = false)
        {
            int start = isDollar ? _Offset -1 : _Offset;
            if (!IsFunctionStartCharacter(GetChar()))
                return new Node(NodeType.DollarId, start, _Offset, isDollar ? "$" : "")
                    {Error = ErrorType.ExpectedId};

            SkipFunctionCharacters();
            return new Node(NodeType.DollarId, start, _Offset, Substring(start, _Offset));
        }

        /// <summary>
        /// Entered after "$(": a second '(' selects a math area closed by "))", anything else a
        /// property closed by ")".
        /// </summary>
        private Node ParseDollarParenthesesArea()
        {
            // Input ended right after "$("; the node covers only the '('.
            if (IsEof())
                return new Node(NodeType.Property, _Offset - 1, _Offset)
                    {Error = ErrorType.ExpectedClosingRoundBracket};

            if (GetChar() == '(')
            {
                Increment();
                return ParseMathArea(false);
            }

            return ParseProperty();
        }

        /// <summary>
        /// Reads "$( name )": optional spaces, a run of letters, digits, '.' and '_', optional
        /// spaces, then ')'. The run may be empty, so "$()" gives an Id with empty text and no
        /// error. On a missing ')' nothing more is consumed, so in "$(a b)" the "b)" is left to the
        /// caller.
        /// </summary>
        private Node ParseProperty()
        {
            var property = new Node(NodeType.Property, _Offset - 2);
            SkipWhitespaces();

            var id = new Node(NodeType.Id, _Offset);
            property.Add(id);
            SkipFunctionCharacters();

            id.Text = Substring(id.Start, _Offset);
            id.Stop = _Offset;
            SkipWhitespaces();

            if (IsEof() || GetChar() != ')')
            {
                property.Error = ErrorType.ExpectedClosingRoundBracket;
                property.Stop = _Offset;
                return property;
            }

            Increment();
            property.Stop = _Offset;
            return property;
        }

        /// <summary>
        /// Entered after "${" or "$((", hence the start two or three characters back. The
        /// expression may be empty: "${}" gives a Math node with no children, since Node.Add drops
        /// the null. On success `_Offset` ends after the closer, so "$((1+2))" yields a Math node
        /// spanning all 8 characters.
        /// </summary>
        private Node ParseMathArea(bool curly = true)
        {
            var node = new Node(NodeType.Math, curly ? _Offset - 2 : _Offset - 3, "MATH");
            node.Add(ParseExpression(true));

            SkipWhitespaces();
            if (curly)
            {
                if (IsEof() || GetChar() != '}')
                {
                    node.Error = ErrorType.ExpectedClosingCurlyBracket;
                    node.Stop = _Offset;
                    return node;
                }
            }

            if (!curly)
            {
                // Increment both consumes the first ')' and reports whether a character follows,
                // so "$((1)" at the end of input fails here with `_Offset` at the end.
                if (IsEof() || GetChar() != ')' || !Increment() || GetChar() != ')')
                {
                    node.Error = ErrorType.ExpectedClosingRoundBracket;
                    node.Stop = _Offset;
                    return node;
                }
            }

            // Consumes the '}' or the second ')'.
            Increment();

            node.Stop = _Offset;
            return node;
        }

        /// <summary>
        /// Lowest level: + and -, chained to the left. Each operator node spans only its operator
        /// character. The right operand is required, so a missing one becomes an error Null node
        /// from ParseIndex; a missing left operand (possible only with allowEmpty) is dropped by
        /// Node.Add, leaving "${+1}" as a Plus with one child.
        /// </summary>
        private Node ParseExpression(bool allowEmpty = false)
        {
            var node = ParseTerm(allowEmpty);
            SkipWhitespaces();
            while (!IsEof())
            {
                switch (GetChar())
                {
                    case '+':
                        Increment();
                        var plusNode = new Node(NodeType.Plus, _Offset - 1, _Offset, "+");
                        plusNode.Add(node);
                        plusNode.Add(ParseTerm(false));
                        node = plusNode;
                        break;
                    case '-':
                        Increment();
                        var minusNode = new Node(NodeType.Minus, _Offset - 1, _Offset, "-");
                        minusNode.Add(node);
                        minusNode.Add(ParseTerm(false));
                        node = minusNode;
                        break;
                    default:
                        return node;
                }
            }

            return node;
        }

        /// <summary>
        /// Builds "**" chains over ParseExponents results, left-associative like the other levels.
        /// Only the first operand may be empty.
        /// </summary>
        private Node ParseFactor(bool allowEmpty = false)
        {
            var node = ParseExponents(allowEmpty);
            SkipWhitespaces();
            while (!IsEof())
            {
                // Increment both consumes a '*' and checks that another character follows.
                if (GetChar() != '*' || !Increment())
                    break;

                // A single '*' is multiplication: stepping back leaves it for ParseTerm, so in
                // "2*3" this level returns 2 and ParseTerm builds Times(2, 3).
                if (GetChar() != '*')
                {
                    _Offset--;
                    break;
                }

                Increment();
                // The node spans both asterisks.
                var powerNode = new Node(NodeType.Exponent, _Offset - 2, _Offset, "**");
                powerNode.Add(node);
                powerNode.Add(ParseExponents());
                node = powerNode;
            }

            return node;
        }

        /// <summary>
        /// Multiplicative level for *, / and %, chained to the left and placed between the additive
        /// level and "**", so "1+2*3" is Plus(1, Times(2, 3)). Right operands are required as in
        /// ParseExpression.
        /// </summary>
        private Node ParseTerm(bool allowEmpty = false)
        {
            var node = ParseFactor(allowEmpty);
            SkipWhitespaces();
            while (!IsEof())
            {
                switch (GetChar())
                {
                    case '*':
                        Increment();
                        var multNode = new Node(NodeType.Times, _Offset - 1, _Offset, "*");
                        multNode.Add(node);
                        multNode.Add(ParseFactor(false));
                        node = multNode;
                        break;
                    case '/':
                        Increment();
                        var divNode = new Node(NodeType.Division, _Offset - 1, _Offset, "/");
                        divNode.Add(node);
                        divNode.Add(ParseFactor(false));
                        node = divNode;
                        break;
                    case '%':
                        Increment();
                        var moduloNode = new Node(NodeType.Mod, _Offset - 1, _Offset, "%");
                        moduloNode.Add(node);
                        moduloNode.Add(ParseFactor(false));
                        node = moduloNode;
                        break;
                    default:
                        return node;
                }
            }

            return node;
        }

        /// <summary>
        /// Postfix indexing: each '[' after an operand wraps it as Index(operand, subscript). The
        /// subscript is read by ParseIndex, so it is one operand; an expression with operators
        /// needs a group, as in "a[(1+2)]".
        /// </summary>
        private Node ParseExponents(bool allowEmpty = false)
        {
            var node = ParseIndex(allowEmpty);
            SkipWhitespaces();
            while (!IsEof())
            {
                if (GetChar() != '[')
                    break;

                Increment();

                // The index starts at the '['; on success it stops after the ']'.
                var index = new Node(NodeType.Index, _Offset - 1, "[");
                index.Add(node);
                index.Add(ParseIndex(allowEmpty));
                SkipWhitespaces();

                if (IsEof() || GetChar() != ']')
                {
                    index.Error = ErrorType.ExpectedClosingSquareBracket;
                    index.Stop = _Offset;
                    return index;
                }

                Increment();

                index.Stop = _Offset;
                node = index;
            }

            return node;
        }

        /// <summary>
        /// Reads one operand, dispatching on its first character after spaces. Returns null at end
        /// of input, or, with allowEmpty, at a character that cannot start an operand; nothing is
        /// consumed then, so callers can still match a closer.
        /// </summary>
        private Node ParseIndex(bool allowEmpty)
        {
            SkipWhitespaces();
            if (IsEof())
                return null;

            switch (GetChar())
            {
                case '$':
                    Increment();
                    return ParseDollarArea();
                case '(':
                    Increment();
                    return ParseGroup();
                case '[':
                    Increment();
                    return ParseList();
                case '-':
                    Increment();
                    return ParseUnaryMinus();
                case '"':
                    Increment();
                    return ParseChunk();
                case '\'':
                    Increment();
                    return ParseStrongChunk();
                default:
                {
                    // char.IsNumber also accepts non-ASCII numeric characters, and ParseNumber
                    // relies on the same test.
                    if (char.IsNumber(GetChar()))
                        return ParseNumber();

                    // Identifiers start with a letter and continue with letters, digits, '.' and
                    // '_'; "if" and "null" match only as the whole run, so "iffy" or "null.x"
                    // become functions.
                    if (IsFunctionStartCharacter(GetChar()))
                    {
                        var start = _Offset;
                        SkipFunctionCharacters();
                        var text = Substring(start, _Offset);

                        if (text == "if")
                            return ParseIf();

                        if (text == "null")
                            return new Node(NodeType.Null, start, _Offset, "null");

                        // A bare identifier is a function whose parameter list is optional:
                        // without a following '(' ParseParameters returns null and the Function
                        // holds only its Id.
                        var func = new Node(NodeType.Function, start, "FUNCTION");
                        func.Add(new Node(NodeType.Id, start, _Offset, text));
                        func.Add(ParseParameters());
                        func.Stop = _Offset;
                        return func;
                    }

                    if (allowEmpty)
                        return null;

                    // Required operand missing: a closer is not consumed, so the enclosing
                    // construct can still match it, and the error node spans it; any other
                    // character is consumed into the error node so parsing moves past it.
                    switch (GetChar())
                    {
                        case ')':
                        case ']':
                        case '}':
                            return new Node(NodeType.Null, _Offset, _Offset + 1, "null")
                                {Error = ErrorType.ExpectedExpression};
                        default:
                            Increment();
                            return new Node(NodeType.Null, _Offset - 1, _Offset, "null")
                                {Error = ErrorType.ExpectedExpression};
                    }
                }
            }
        }

        /// <summary>
        /// The exception guards a precondition that ParseIndex already checks. Without a '.' the
        /// node is an Int even with an exponent, so "1e5" is an Int with text "1e5"; "1.5" and "1."
        /// are Float.
        /// </summary>
        private Node ParseNumber()
        {
            if (!char.IsNumber(GetChar()))
                throw new InvalidOperationException("Expected number");

            var start = _Offset;
            // With the precondition met, only an 'e' or 'E' at the very end fails, so a trailing
            // "1e" becomes an Int with InvalidNumber.
            if (!SkipNumberCharacters(out bool integer))
            {
                return new Node(integer ? NodeType.Int : NodeType.Float, start, _Offset, Substring(start, _Offset))
                    {Error = ErrorType.InvalidNumber};
            }

            return new Node(integer ? NodeType.Int : NodeType.Float, start, _Offset, Substring(start, _Offset));
        }

        /// <summary>
        /// Entered after the word "if", so the node starts two characters back. Expects a
        /// condition, the word "then", an expression, the word "else" and an expression; the first
        /// missing part ends the parse with its own error, and the node keeps what was read so far.
        /// </summary>
        private Node ParseIf()
        {
            var ifNode = new Node(NodeType.If, _Offset - 2);

            var conditionNode = ParseExpression(true);
            if (conditionNode == null)
            {
                ifNode.Error = ErrorType.ExpectedCondition;
                ifNode.Stop = _Offset;
                return ifNode;
            }

            ifNode.Add(conditionNode);
            SkipWhitespaces();

            // The keyword is read as a whole identifier run, so it must stand alone: "thenx" or
            // "then.x" fails with ExpectedThen.
            var start = _Offset;
            if (!SkipFunctionCharacters() || Substring(start, _Offset) != "then")
            {
                ifNode.Error = ErrorType.ExpectedThen;
                ifNode.Stop = _Offset;
                return ifNode;
            }

            var thenNode = ParseExpression(true);
            if (thenNode == null)
            {
                ifNode.Error = ErrorType.ExpectedThenExpression;
                ifNode.Stop = _Offset;
                return ifNode;
            }

            ifNode.Add(thenNode);
            SkipWhitespaces();

            start = _Offset;
            if (!SkipFunctionCharacters() || Substring(start, _Offset) != "else")
            {
                ifNode.Error = ErrorType.ExpectedElse;
                ifNode.Stop = _Offset;
                return ifNode;
            }

            var elseNode = ParseExpression(true);
            if (elseNode == null)
            {
                ifNode.Error = ErrorType.ExpectedElseExpression;
                ifNode.Stop = _Offset;
                return ifNode;
            }

            ifNode.Add(elseNode);
            ifNode.Stop = _Offset;

            return ifNode;
        }

        /// <summary>
        /// Reads "(arg, arg, ...)" after a function name; when no '(' follows it returns null
        /// having consumed only spaces.
        /// </summary>
        private Node ParseParameters()
        {
            SkipWhitespaces();
            if (IsEof() || GetChar() != '(')
                return null;

            var parameters = new Node(NodeType.Parameters, _Offset, "PARA_LIST");
            Increment();
            // Only the first argument may be empty, so "f()" is an empty list; after a comma an
            // argument is required, and "f(1,)" gets a second parameter that is an error Null node
            // covering the ')', which then closes the list normally.
            bool allowEmpty = true;
            while (!IsEof())
            {
                var parameter = ParseExpression(allowEmpty);
                // An empty first argument must be followed by ')': "f(,1)" stops at the ',' with
                // ExpectedClosingRoundBracket.
                if (parameter == null)
                {
                    if (IsEof() || GetChar() != ')')
                    {
                        parameters.Error = ErrorType.ExpectedClosingRoundBracket;
                        parameters.Stop = _Offset;
                        return parameters;
                    }

                    Increment();
                    parameters.Stop = _Offset;
                    return parameters;
                }

                allowEmpty = false;
                parameters.Add(parameter);
                SkipWhitespaces();

                if (IsEof() || (GetChar() != ')' && GetChar() != ','))
                {
                    parameters.Error = ErrorType.ExpectedCommaOrClosingRoundBracket;
                    parameters.Stop = _Offset;
                    return parameters;
                }

                if (GetChar() == ')')
                {
                    Increment();
                    parameters.Stop = _Offset;
                    return parameters;
                }

                Increment();
            }

            // Input ran out after the '(' or a ','.
            parameters.Error = ErrorType.ExpectedClosingRoundBracket;
            parameters.Stop = _Offset;
            return parameters;
        }

        /// <summary>
        /// Entered after '('; the content is required, so "()" holds an error Null node covering
        /// the ')' and then closes normally.
        /// </summary>
        private Node ParseGroup()
        {
            var group = new Node(NodeType.Group, _Offset - 1, "GROUP");
            if (IsEof())
            {
                group.Error = ErrorType.ExpectedClosingRoundBracket;
                group.Stop = _Offset;
                return group;
            }

            group.Add(ParseExpression());
            SkipWhitespaces();
            if (IsEof() || GetChar() != ')')
            {
                group.Error = ErrorType.ExpectedClosingRoundBracket;
                group.Stop = _Offset;
                return group;
            }

            Increment();

            group.Stop = _Offset;
            return group;
        }

        /// <summary>
        /// List literal entered after '['. Element rules match ParseParameters: "[]" is empty,
        /// "[1,]" gets a trailing error Null element and still closes, and any character other than
        /// ',' or ']' after an element ends the list with ExpectedClosingSquareBracket.
        /// </summary>
        private Node ParseList()
        {
            var list = new Node(NodeType.List, _Offset - 1, "VARIANT_LIST");

            bool allowEmpty = true;
            while (!IsEof())
            {
                var element = ParseExpression(allowEmpty);
                if (element == null)
                {
                    if (IsEof() || GetChar() != ']')
                    {
                        list.Error = ErrorType.ExpectedClosingSquareBracket;
                        list.Stop = _Offset;
                        return list;
                    }

                    Increment();
                    list.Stop = _Offset;
                    return list;
                }

                allowEmpty = false;
                list.Add(element);
                SkipWhitespaces();
                if (IsEof())
                    break;
                
                switch (GetChar())
                {
                    case ',':
                        Increment();
                        break;
                    case ']':
                        Increment();
                        list.Stop = _Offset;
                        return list;
                    default:
                        list.Error = ErrorType.ExpectedClosingSquareBracket;
                        list.Stop = _Offset;
                        return list;
                }
            }

            // Reaching here means the input ended inside the list.
            if (IsEof())
            {
                list.Error = ErrorType.ExpectedClosingSquareBracket;
                list.Stop = _Offset;
            }

            return list;
        }

        /// <summary>
        /// Entered after a '-' in operand position. The operand comes from ParseFactor, so "**"
        /// binds tighter and * / % looser: "-2**2" is Minus(Exponent(2, 2)) while "-2*3" is
        /// Times(Minus(2), 3). The node spans only the '-' and has one child, unlike a binary
        /// Minus.
        /// </summary>
        private Node ParseUnaryMinus()
        {
            var unaryMinus = new Node(NodeType.Minus, _Offset - 1, _Offset, "-");
            if (IsEof())
            {
                unaryMinus.Error = ErrorType.ExpectedExpression;
                return unaryMinus;
            }

            unaryMinus.Add(ParseFactor());
            return unaryMinus;
        }

        /// <summary>
        /// Double-quoted string entered after the opening quote. Literal runs become String
        /// children and each '$' starts a nested dollar area, so "a$x b" in quotes gives String
        /// "a", a Math node, then String " b". String text is the raw source slice, so escape
        /// sequences stay undecoded in it.
        /// </summary>
        private Node ParseChunk()
        {
            var chunk = new Node(NodeType.Chunk, _Offset - 1, "CHUNKS");
            if (IsEof())
            {
                chunk.Error = ErrorType.ExpectedDoubleQuote;
                chunk.Stop = _Offset;
                return chunk;
            }

            // An immediate closing quote yields a chunk with no children.
            if (GetChar() == '"')
            {
                Increment();
                chunk.Stop = _Offset;
                return chunk;
            }

            // After a dollar area that ends right before the closing quote, a new String starts at
            // the quote and stays empty: "$x" in quotes gives Math followed by String "".
            while (!IsEof())
            {
                if (GetChar() == '$')
                {
                    Increment();
                    chunk.Add(ParseDollarArea());
                    continue;
                }

                var str = new Node(NodeType.String, _Offset);
                chunk.Add(str);

                while (!IsEof())
                {
                    // Find stops on a '$', a '"' or a backslash; without one the run goes to the
                    // end and the chunk gets ExpectedDoubleQuote.
                    if (!Find('$', '"', '\\'))
                    {
                        chunk.Error = ErrorType.ExpectedDoubleQuote;
                        chunk.Stop = _Offset;
                        str.Stop = _Offset;
                        str.Text = Substring(str.Start, _Offset);
                        return chunk;
                    }

                    // Only \\, \$ and \" are accepted; the backslash and its character are skipped
                    // so an escaped '$' or '"' does not end the run.
                    if (GetChar() == '\\')
                    {
                        Increment();
                        if (IsEof() || !IsEscapeSequenceCharacter(GetChar()))
                        {
                            chunk.Error = ErrorType.ExpectedDoubleQuote;
                            chunk.Stop = _Offset;
                            return chunk;
                        }

                        Increment();
                        continue;
                    }

                    // The run ends before the '$' or '"'; on '$' the inner loop is left so the
                    // outer loop parses the dollar area.
                    str.Stop = _Offset;
                    str.Text = Substring(str.Start, _Offset);
                    if (GetChar() != '"')
                        break;

                    Increment();
                    chunk.Stop = _Offset;
                    return chunk;
                }
            }

            if (IsEof())
            {
                chunk.Error = ErrorType.ExpectedDoubleQuote;
                chunk.Stop = _Offset;
            }

            return chunk;
        }

        /// <summary>
        /// Single-quoted string entered after the opening quote: everything up to the next single
        /// quote is one StrongString child, with no '$' areas or escapes, so a single quote cannot
        /// appear inside. Two adjacent quotes yield a chunk with no children.
        /// </summary>
        private Node ParseStrongChunk()
        {
            var chunk = new Node(NodeType.StrongChunk, _Offset - 1, "STRONG_CHUNK");
            if (IsEof())
            {
                chunk.Error = ErrorType.ExpectedSingleQuote;
                chunk.Stop = _Offset;
                return chunk;
            }

            if (GetChar() == '\'')
            {
                Increment();
                chunk.Stop = _Offset;
                return chunk;
            }

            var str = new Node(NodeType.StrongString, _Offset);
            chunk.Add(str);

            if (!Find('\''))
            {
                chunk.Error = ErrorType.ExpectedSingleQuote;
                chunk.Stop = _Offset;
                str.Stop = _Offset;
                str.Text = Substring(str.Start, _Offset);
                return chunk;
            }

            str.Stop = _Offset;
            str.Text = Substring(str.Start, _Offset);
            Increment();

            chunk.Stop = _Offset;
            return chunk;
        }

        /// <summary>
        /// Moves one character forward unless already at the end and reports whether a character is
        /// still available; callers use the result as a lookahead check.
        /// </summary>
        private bool Increment()
        {
            if (_Offset < _Eof)
                _Offset++;
            return _Offset < _Eof;
        }

        /// <summary>
        /// No bounds check: callers must make sure IsEof is false first.
        /// </summary>
        private char GetChar()
        {
            return _Expression[_Offset];
        }

        /// <summary>
        /// Leaves `_Offset` on the first matching character and returns true, or at the end and
        /// returns false; a match at the current position consumes nothing.
        /// </summary>
        private bool Find(params char[] characters)
        {
            while (_Offset < _Eof)
            {
                if (characters.Contains(GetChar()))
                    return true;
                _Offset++;
            }

            return false;
        }

        private void SkipWhitespaces()
        {
            while (_Offset < _Eof && IsWhitespaceCharacter(GetChar()))
                _Offset++;
        }

        /// <summary>
        /// Returns whether at least one character was consumed.
        /// </summary>
        private bool SkipFunctionCharacters()
        {
            var start = _Offset;
            while (_Offset < _Eof && IsFunctionCharacter(GetChar()))
                _Offset++;

            return start < _Offset;
        }

        /// <summary>
        /// Reads digits, an optional '.' with more digits, then an optional 'e' or 'E' with digits.
        /// No sign is read after the marker, so in "1e+5" the number is "1e" and "+5" becomes an
        /// addition.
        /// </summary>
        private bool SkipNumberCharacters(out bool integer)
        {
            integer = true;

            var start = _Offset;
            while (!IsEof() && char.IsNumber(GetChar()))
                _Offset++;

            // Found end = we only found integer - do not continue search
            if (start == _Offset)
                return false;
            if (IsEof())
                return true;

            // number or punctuation
            if (GetChar() == '.')
            {
                integer = false;
                _Offset++;

                while (!IsEof() && char.IsNumber(GetChar()))
                    _Offset++;
            }

            // Found end = we only found integer (or only integer + punctuation)
            if (IsEof())
                return true;

            // number or exponent
            if (GetChar() == 'e' || GetChar() == 'E')
            {
                // The marker must be followed by another character; digits after it are optional.
                _Offset++;
                if (IsEof())
                    return false;

                while (!IsEof()&& char.IsNumber(GetChar()))
                    _Offset++;
            }

            return true;
        }

        /// <summary>
        /// Uses char.IsLetter, so non-ASCII letters may start an identifier too.
        /// </summary>
        private static bool IsFunctionStartCharacter(char c)
        {
            return char.IsLetter(c);
        }

        /// <summary>
        /// '.' counts as an identifier character, so dotted paths like "a.b.c" are read as one
        /// name.
        /// </summary>
        private static bool IsFunctionCharacter(char c)
        {
            switch (c)
            {
                case '.':
                case '_':
                    return true;
                default:
                    return char.IsLetterOrDigit(c);
            }
        }

        private static bool IsWhitespaceCharacter(char c)
        {
            return char.IsWhiteSpace(c);
        }

        /// <summary>
        /// The characters allowed after a backslash inside a double-quoted chunk.
        /// </summary>
        private static bool IsEscapeSequenceCharacter(char c)
        {
            switch (c)
            {
                case '\\':
                case '$':
                case '"':
                    return true;
            }

            return false;
        }

        /// <summary>
        /// stop is exclusive, matching Node.Stop.
        /// </summary>
        private string Substring(int start, int stop)
        {
            return _Expression.Substring(start, stop - start);
        }

        /// <summary>
        /// Equality suffices because no method moves `_Offset` past `_Eof`.
        /// </summary>
        private bool IsEof()
        {
            return _Offset == _Eof;
        }

        /// <summary>
        /// None is the default and means no error; the other member names serve as resource keys in
        /// ConvertNode.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private enum ErrorType
        {
            None,
            ExpectedId,
            ExpectedClosingRoundBracket,
            ExpectedClosingCurlyBracket,
            ExpectedClosingSquareBracket,
            ExpectedExpression,
            ExpectedCondition,
            ExpectedThen,
            ExpectedThenExpression,
            ExpectedElse,
            ExpectedElseExpression,
            ExpectedCommaOrClosingRoundBracket,
            ExpectedDoubleQuote,
            ExpectedSingleQuote,
            InvalidNumber,
        }
        
        /// <summary>
        /// CreateAcceptingNode maps each kind to an accepting node type.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private enum NodeType
        {
            RootChunk,
            
            Chunk,
            String,
            
            Math,

            Function,
            Id,
            Parameters,
            
            DollarId,
            Property,
            
            Group,
            List,
            Index,

            StrongChunk,
            StrongString,
            
            Plus,
            Minus,
            Times,
            Division,
            Mod,
            Exponent,
            
            Int,
            Float,
            Null,
            If,
        }

        /// <summary>
        /// Intermediate parse-tree node: a kind, a character span in the source, optional text, an
        /// optional error and ordered children.
        /// </summary>
        private class Node
        {
            /// <summary>
            /// Unset offsets default to -1; the parser fills in Stop once a construct is closed.
            /// </summary>
            public Node(NodeType type, int start = -1, int stop = -1, string text = null)
            {
                Type = type;
                Start = start;
                Stop = stop;
                Text = text;
            }
            
            /// <summary>
            /// Stop stays 0 until the parser assigns it.
            /// </summary>
            public Node(NodeType type, int start, string text)
            {
                Type = type;
                Start = start;
                Text = text;
            }

            public IList<Node> Children { get; } = new List<Node>();
            /// <summary>
            /// Offset of the first character, inclusive.
            /// </summary>
            public int Start { get; }
            /// <summary>
            /// Offset just past the last character; ConvertNode subtracts 1.
            /// </summary>
            public int Stop { get; set; }
            public string Text { get; set; }
            public NodeType Type { get; }
            public ErrorType Error { get; set; }

            /// <summary>
            /// Null is ignored, so absent optional parts such as an empty operand or a missing
            /// parameter list drop out without checks at each call.
            /// </summary>
            public void Add(Node node)
            {
                if (node == null)
                    return;

                Children.Add(node);
            }
        }
    }
}
