// Stand-in for the outside expression library: the node kinds of a parsed system expression.
using Antlr.Runtime;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree
{
	/// <summary>
	/// Twenty-five node kinds of the expression tree, each built from a single token passed to the
	/// CommonAcceptingNode base and adding no state of its own. Each Visit override calls the
	/// visitor's Accept overload for its own node type, so the overload is chosen by the node's
	/// runtime class, and it returns that overload's bool result unchanged.
	/// </summary>
	public class AcceptingRootChunksNode : CommonAcceptingNode
	{
		public AcceptingRootChunksNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingChunksNode : CommonAcceptingNode
	{
		public AcceptingChunksNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingStrongChunkNode : CommonAcceptingNode
	{
		public AcceptingStrongChunkNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingFunctionNode : CommonAcceptingNode
	{
		public AcceptingFunctionNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingVariantListNode : CommonAcceptingNode
	{
		public AcceptingVariantListNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingStringNode : CommonAcceptingNode
	{
		public AcceptingStringNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingStrongStringNode : CommonAcceptingNode
	{
		public AcceptingStrongStringNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingIdNode : CommonAcceptingNode
	{
		public AcceptingIdNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingIntNode : CommonAcceptingNode
	{
		public AcceptingIntNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingFloatNode : CommonAcceptingNode
	{
		public AcceptingFloatNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingPlusNode : CommonAcceptingNode
	{
		public AcceptingPlusNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingMinusNode : CommonAcceptingNode
	{
		public AcceptingMinusNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingTimesNode : CommonAcceptingNode
	{
		public AcceptingTimesNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingExpoNode : CommonAcceptingNode
	{
		public AcceptingExpoNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingDivNode : CommonAcceptingNode
	{
		public AcceptingDivNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingModNode : CommonAcceptingNode
	{
		public AcceptingModNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingDollarIdNode : CommonAcceptingNode
	{
		public AcceptingDollarIdNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingPropertyNode : CommonAcceptingNode
	{
		public AcceptingPropertyNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingParameterListNode : CommonAcceptingNode
	{
		public AcceptingParameterListNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingMathNode : CommonAcceptingNode
	{
		public AcceptingMathNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingGroupNode : CommonAcceptingNode
	{
		public AcceptingGroupNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingFreeQuoteNode : CommonAcceptingNode
	{
		public AcceptingFreeQuoteNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingIndexNode : CommonAcceptingNode
	{
		public AcceptingIndexNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingTNullNode : CommonAcceptingNode
	{
		public AcceptingTNullNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}

	public class AcceptingIfNode : CommonAcceptingNode
	{
		public AcceptingIfNode(IToken token)
			: base(token)
		{
		}

		public override bool Visit(IAcceptingNodeVisitor visitor, VisitingMode mode = VisitingMode.Default)
		{
			return visitor.Accept(this, mode);
		}
	}
}
