// Stand-in for the outside expression library: a system variable with a fixed value and no parameters.
using System.Globalization;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// The value is given as the declared type, e.g. a number declared as String gives its invariant text.
	/// </summary>
	public class SimpleSystemVar : SystemVar
	{
		private readonly object _Value;

		public SimpleSystemVar(string name, SystemVarDataType dataType, object value, SystemVarCategory category, string title)
			: base(name, category, title)
		{
			_Value = TypeTools.ConvertValue(value, dataType, new FormatInformations(CultureInfo.InvariantCulture));
		}

		public override object GetValue(CallingContext context, params object[] arguments)
		{
			PrepareArguments(arguments);
			return _Value;
		}
	}
}
