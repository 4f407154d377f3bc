// Stand-in for the outside expression library: how a visitor is asked to accept a node.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree
{
	public enum VisitingMode
	{
		Default,
	}
}
