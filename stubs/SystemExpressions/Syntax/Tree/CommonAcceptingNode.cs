// Stand-in for the outside expression library: the base of all syntax tree nodes of a parsed system expression.
using System.Collections.Generic;
using Antlr.Runtime;
using Antlr.Runtime.Tree;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree
{
	/// <summary>
	/// A node of the expression tree. Token ranges refer to <see cref="TokenList"/>, which all nodes of one tree share.
	/// </summary>
	public abstract class CommonAcceptingNode : CommonTree
	{
		protected CommonAcceptingNode(IToken token)
			: base(token)
		{
		}

		/// <summary>
		/// The localized parse error of this node, or null.
		/// </summary>
		public string Error { get; set; }

		/// <summary>
		/// The tokens of the whole tree, indexed by <see cref="IToken.TokenIndex"/>.
		/// </summary>
		public IList<IToken> TokenList { get; private set; }

		/// <summary>
		/// Hands the token list to this node and all of its descendants.
		/// </summary>
		public void AnnotateTokenList(IList<IToken> tokenList)
		{
			TokenList = tokenList;
			for (var i = 0; i < ChildCount; i++)
				(GetChild(i) as CommonAcceptingNode)?.AnnotateTokenList(tokenList);
		}

		/// <summary>
		/// Lets the visitor accept this node; the visitor decides whether and how it walks the children.
		/// </summary>
		public abstract bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default);

		/// <summary>
		/// Returns the child at the index as an accepting node, or null.
		/// </summary>
		public CommonAcceptingNode GetAcceptingChild(int index)
		{
			return index < ChildCount ? GetChild(index) as CommonAcceptingNode : null;
		}
	}
}
