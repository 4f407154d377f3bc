// Stand-in for the outside expression library: a named value source that expressions call, with its parameters.
using System;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// A system variable: a name, a place in the category tree, its parameters and the computation of its value.
	/// Variables of one name are told apart by their parameter count.
	/// </summary>
	public abstract class SystemVar : IComparable<SystemVar>
	{
		protected SystemVarParameterInfo[] _ParameterInfos = new SystemVarParameterInfo[0];

		protected SystemVar(string name, SystemVarCategory category, string title)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
			Category = category;
			Title = title;
		}

		public string Name { get; }

		public string Title { get; set; }

		public SystemVarCategory Category { get; set; }

		public SystemVarCategory SubCategory { get; set; }

		/// <summary>
		/// The ordering group of the variable inside its category.
		/// </summary>
		public SystemVarOrderAttribute CategoryGroup { get; set; } = SystemVarOrderAttribute.Default;

		/// <summary>
		/// Free data of the publisher.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Internal variables can be called but are not offered to the user.
		/// </summary>
		public bool Internal { get; set; }

		/// <summary>
		/// Legacy variables are kept for old reports and are not offered to the user.
		/// </summary>
		public bool IsLegacySystemVar { get; set; }

		/// <summary>
		/// Marks the overload that is offered when the variable is chosen by name.
		/// </summary>
		public bool IsDefaultOverload { get; set; }

		public bool HasParameters => ParameterInfos.Length > 0;

		public SystemVarParameterInfo[] ParameterInfos
		{
			get => _ParameterInfos;
			protected set => _ParameterInfos = value ?? new SystemVarParameterInfo[0];
		}

		/// <summary>
		/// Computes the value for the given arguments; missing trailing arguments take their default values.
		/// </summary>
		public abstract object GetValue(CallingContext context, params object[] arguments);

		/// <summary>
		/// One value per parameter: its default, or null.
		/// </summary>
		public object[] GetDefaultParameterValues()
		{
			return ParameterInfos.Select(p => p.DefaultValue).ToArray();
		}

		/// <summary>
		/// The description shown for a call with the given arguments.
		/// </summary>
		public virtual string GetDescriptionText(object[] arguments)
		{
			return Title;
		}

		public virtual bool HasSampleSystemVariables(object userData)
		{
			return false;
		}

		/// <summary>
		/// Example calls of this variable (parameterIndex -1), or example values of one parameter.
		/// </summary>
		public virtual SystemVarSampleValue[] CreateSampleSystemVariables(object context, int parameterIndex = -1)
		{
			return new SystemVarSampleValue[0];
		}

		/// <summary>
		/// Completes the arguments with the parameters' default values and converts them to the parameters' types.
		/// </summary>
		protected object[] PrepareArguments(object[] arguments)
		{
			arguments = arguments ?? new object[0];
			if (arguments.Length > ParameterInfos.Length)
				throw new ArgumentException($"The system variable {Name} takes {ParameterInfos.Length} argument(s), not {arguments.Length}.");

			var result = new object[ParameterInfos.Length];
			for (var i = 0; i < result.Length; i++)
				result[i] = i < arguments.Length ? ParameterInfos[i].Convert(arguments[i]) : ParameterInfos[i].DefaultValue;
			return result;
		}

		/// <summary>
		/// Orders by category, ordering group, title and parameter count.
		/// </summary>
		public int CompareTo(SystemVar other)
		{
			if (other == null)
				return 1;

			var result = (Category?.Order ?? 0).CompareTo(other.Category?.Order ?? 0);
			if (result == 0)
				result = CategoryGroup.CompareTo(other.CategoryGroup);
			if (result == 0)
				result = string.Compare(Title ?? Name, other.Title ?? other.Name, StringComparison.CurrentCultureIgnoreCase);
			if (result == 0)
				result = string.CompareOrdinal(Name, other.Name);
			return result != 0 ? result : ParameterInfos.Length.CompareTo(other.ParameterInfos.Length);
		}

		public override string ToString()
		{
			return Name + "(" + string.Join(", ", ParameterInfos.Select(p => p.Name)) + ")";
		}
	}
}
