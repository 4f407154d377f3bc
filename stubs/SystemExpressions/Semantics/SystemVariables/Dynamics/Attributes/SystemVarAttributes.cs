// Stand-in for the outside expression library: the attributes by which classes declare system variables
// through their methods (read by SystemVarParser).
using System;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes
{
	/// <summary>
	/// The variable name of the method; without it the method name is used.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class SysVarNameAttribute : Attribute
	{
		public SysVarNameAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// The value of a parameter that a call leaves out.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public class DefValueAttribute : Attribute
	{
		public DefValueAttribute(object value)
		{
			Value = value;
		}

		public object Value { get; }
	}

	/// <summary>
	/// Marks the overload offered when the variable is chosen by name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class DefaultOverloadAttribute : Attribute
	{
	}

	/// <summary>
	/// Titles and parameter descriptions come from the resources of the class: "Base.Title" and
	/// "Base.Param.name.Descr", where Base is the method name or the parameter's <see cref="ResourceBaseNameAttribute"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class TextsFromResourceAttribute : Attribute
	{
	}

	/// <summary>
	/// The resource base name of a parameter's or method's texts, where it differs from the method name.
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
	public class ResourceBaseNameAttribute : Attribute
	{
		public ResourceBaseNameAttribute(string baseName)
		{
			BaseName = baseName;
		}

		public string BaseName { get; }
	}

	/// <summary>
	/// Names the method string M(FreeCallContext, object[] arguments) that describes a call; on a class it
	/// applies to the methods that name none.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
	public class DescriptionMethodAttribute : Attribute
	{
		public DescriptionMethodAttribute(string methodName)
		{
			MethodName = methodName;
		}

		public string MethodName { get; }
	}

	/// <summary>
	/// Names the method SystemVarSampleValue[] M(FreeCallContext, int parameterIndex) that gives examples,
	/// and optionally the method bool M(FreeCallContext) that tells whether it can give any; on a class it
	/// applies to the methods that name none.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
	public class ExamplesMethodAttribute : Attribute
	{
		public ExamplesMethodAttribute(string methodName, string canCreateMethodName = null)
		{
			MethodName = methodName;
			CanCreateMethodName = canCreateMethodName;
		}

		public string MethodName { get; }

		public string CanCreateMethodName { get; }
	}

	/// <summary>
	/// The ordering priority of the variables of a class or method (see <see cref="SystemVarOrderAttribute"/>).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Property)]
	public class OrderPriorityAttribute : Attribute
	{
		public OrderPriorityAttribute(int priority)
		{
			Priority = priority;
		}

		public int Priority { get; }
	}

	/// <summary>
	/// The method is a helper and declares no variable.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class DoNotGenerateSystemVariableAttribute : Attribute
	{
	}
}
