// Stand-in for the outside expression library: what description and example methods see, outside an evaluation.
namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics
{
	public class FreeCallContext
	{
		public FreeCallContext(SystemVar currentSystemVar, object userData)
		{
			CurrentSystemVar = currentSystemVar;
			UserData = userData;
		}

		/// <summary>
		/// The variable whose description or examples are asked for.
		/// </summary>
		public SystemVar CurrentSystemVar { get; }

		public object UserData { get; }
	}
}
