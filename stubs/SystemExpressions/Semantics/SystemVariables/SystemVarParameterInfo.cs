// Stand-in for the outside expression library: one parameter of a system variable.
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	public class SystemVarParameterInfo
	{
		public SystemVarParameterInfo(string name, string description, SystemVarDataType dataType, Type parameterType = null)
		{
			Name = name;
			Description = description;
			DataType = dataType ?? SystemVarDataType.Other;
			ParameterType = parameterType ?? DataType.ClrType;
		}

		public string Name { get; }

		public string Description { get; set; }

		public SystemVarDataType DataType { get; }

		/// <summary>
		/// The .NET type the computation receives.
		/// </summary>
		public Type ParameterType { get; }

		public bool HasDefaultValue { get; private set; }

		public object DefaultValue { get; private set; }

		/// <summary>
		/// A parameter with a default value may be left out of a call.
		/// </summary>
		public bool IsOptional => HasDefaultValue;

		/// <summary>
		/// Whether a default value was set for the parameter.
		/// </summary>
		public bool HasCustomDefaultValue => HasDefaultValue;

		/// <summary>
		/// The default value as expression text.
		/// </summary>
		public string GetDefaultLiteral(IFormatProvider provider)
		{
			return TypeTools.ValueToExpression(DefaultValue, provider);
		}

		public object GetDefaultValue()
		{
			return DefaultValue;
		}

		public void SetDefaultValue(object value)
		{
			DefaultValue = value;
			HasDefaultValue = true;
		}

		/// <summary>
		/// Converts an argument to the parameter's type; null stays null.
		/// </summary>
		public object Convert(object value)
		{
			return TypeTools.ConvertToType(value, ParameterType);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
