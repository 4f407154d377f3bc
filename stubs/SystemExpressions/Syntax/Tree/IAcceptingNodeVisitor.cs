// Stand-in for the outside expression library: a visitor over the node kinds of an expression tree.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree
{
	/// <summary>
	/// Reset plus one Accept overload per node kind, each taking the node and a VisitingMode and
	/// returning bool; each node's Visit override chooses the matching overload.
	/// </summary>
	public interface IAcceptingNodeVisitor
	{
		void Reset();

		bool Accept(AcceptingRootChunksNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingChunksNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingStrongChunkNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingFunctionNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingVariantListNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingStringNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingStrongStringNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingIdNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingIntNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingFloatNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingPlusNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingMinusNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingTimesNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingExpoNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingDivNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingModNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingDollarIdNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingPropertyNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingParameterListNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingMathNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingGroupNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingFreeQuoteNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingIndexNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingTNullNode acceptingNode, VisitingMode mode);
		bool Accept(AcceptingIfNode acceptingNode, VisitingMode mode);
	}
}
