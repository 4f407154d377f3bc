// Stand-in for the outside expression library: the categories every collection knows.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public static class BasicSystemVarCategories
	{
		public static readonly SystemVarCategory Global = new SystemVarCategory("Global", "Global", 0);
		public static readonly SystemVarCategory Documents = new SystemVarCategory("Documents", "Documents", 10);
		public static readonly SystemVarCategory Functions = new SystemVarCategory("Functions", "Functions", 20);
		public static readonly SystemVarCategory UserDefined = new SystemVarCategory("UserDefined", "User defined", 30);
	}
}
