using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	/// <summary>
	/// A system variable that reads defects. It is a defect consumer itself, so the defect provider
	/// fetches defects for elements that only use the variable in their formulas.
	/// </summary>
	public interface IDefectSystemVar : IRawDataAssetConsumer<DefectItem>
	{
	}

	/// <summary>
	/// A defect variable without parameters.
	/// </summary>
	public class DefectSystemVar<T> : ParameterSystemVar<T>, IDefectSystemVar
	{
		public DefectSystemVar(string name, ParameterSystemVarCallbackHandler<T> handler, SystemVarCategory category, string title)
			: base(name, handler, category, title)
		{
		}

		public RawDataAssetConsumerOptions<DefectItem> GetOptions()
		{
			return new DefectConsumerOptions();
		}
	}

	/// <summary>
	/// A defect variable with an optional coordinate index (0 = X, 1 = Y, 2 = Z).
	/// </summary>
	public class DefectSystemVarWithCoordinate<T> : ParameterSystemVar<T, int?>, IDefectSystemVar
	{
		public DefectSystemVarWithCoordinate(string name, ParameterSystemVarCallbackHandler<T, int?> handler, SystemVarCategory category, string title)
			: base(name, DefectSystemVarHelper.GetParameterDescription(handler), handler, category, title)
		{
		}

		public RawDataAssetConsumerOptions<DefectItem> GetOptions()
		{
			return new DefectConsumerOptions();
		}
	}

	/// <summary>
	/// A defect variable with a key, e.g. the name of a defect property.
	/// </summary>
	public class DefectSystemVarWithKey<T> : ParameterSystemVar<T, string>, IDefectSystemVar
	{
		public DefectSystemVarWithKey(string name, ParameterSystemVarCallbackHandler<T, string> handler, SystemVarCategory category, string title)
			: base(name, DefectSystemVarHelper.GetParameterDescription(handler), handler, category, title)
		{
		}

		public RawDataAssetConsumerOptions<DefectItem> GetOptions()
		{
			return new DefectConsumerOptions();
		}
	}

	internal static class DefectSystemVarHelper
	{
		/// <summary>
		/// The parameter is described by the <see cref="I18NDescriptionAttribute"/> on the last
		/// parameter of the callback.
		/// </summary>
		public static string GetParameterDescription(System.Delegate handler)
		{
			return handler?.Method.GetParameters().LastOrDefault()?.GetCustomAttribute<I18NDescriptionAttribute>()?.Description;
		}
	}
}
