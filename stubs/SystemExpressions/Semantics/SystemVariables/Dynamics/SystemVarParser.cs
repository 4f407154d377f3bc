// Stand-in for the outside expression library: makes system variables of the methods of a publisher class.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Attributes;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics.Callables;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.Dynamics
{
	/// <summary>
	/// Every public method whose first parameter is a <see cref="CallingContext"/> declares a variable, unless it is
	/// marked <see cref="DoNotGenerateSystemVariableAttribute"/> or excluded by a <see cref="SystemVariableSelectionAttribute"/>.
	/// The further parameters are the variable's parameters; overloads differ in their parameter count.
	/// </summary>
	public class SystemVarParser
	{
		private readonly SystemVarCollection _Collection;

		public SystemVarParser(SystemVarCollection collection)
		{
			_Collection = collection ?? throw new ArgumentNullException(nameof(collection));
		}

		/// <summary>
		/// Adds the variables of the instance's methods to the collection.
		/// </summary>
		public void IncludeMembers(object instance)
		{
			if (instance == null)
				throw new ArgumentNullException(nameof(instance));

			var type = instance.GetType();
			var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
				.Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition)
				.Where(m => m.GetParameters().FirstOrDefault()?.ParameterType == typeof(CallingContext))
				.Where(m => !m.IsDefined(typeof(DoNotGenerateSystemVariableAttribute), true))
				.OrderBy(m => m.MetadataToken);

			foreach (var method in methods)
			{
				var callable = new DynamicCallable(method.GetCustomAttribute<SysVarNameAttribute>()?.Name ?? method.Name, method, method.IsStatic ? null : instance);
				var selections = type.GetCustomAttributes<SystemVariableSelectionAttribute>(true).Concat(method.GetCustomAttributes<SystemVariableSelectionAttribute>(true));
				if (selections.Any(s => s.IsExcluded(callable)))
					continue;

				_Collection.Add(CreateVariable(type, callable));
			}
		}

		private static SystemVar CreateVariable(Type type, DynamicCallable callable)
		{
			var method = callable.Method;
			var textsFromResource = type.IsDefined(typeof(TextsFromResourceAttribute), true);
			var baseName = method.GetCustomAttribute<ResourceBaseNameAttribute>()?.BaseName ?? method.Name;

			var variable = new DynamicSystemVar(callable, textsFromResource ? Lookup(type, baseName + ".Title") ?? callable.Name : callable.Name)
			{
				IsDefaultOverload = method.IsDefined(typeof(DefaultOverloadAttribute), true),
			};

			var priority = method.GetCustomAttribute<OrderPriorityAttribute>(true) ?? type.GetCustomAttribute<OrderPriorityAttribute>(true);
			if (priority != null)
				variable.CategoryGroup = new SystemVarOrderAttribute(priority.Priority);

			variable.SetParameters(method.GetParameters().Skip(1).Select(p => CreateParameter(type, textsFromResource, baseName, p)).ToArray());

			foreach (var attribute in type.GetCustomAttributes<CustomSystemVarAttribute>(true).Concat(method.GetCustomAttributes<CustomSystemVarAttribute>(true)))
				attribute.ModifySystemVar(variable, callable);

			return variable;
		}

		private static SystemVarParameterInfo CreateParameter(Type type, bool textsFromResource, string baseName, ParameterInfo parameter)
		{
			var parameterBase = parameter.GetCustomAttribute<ResourceBaseNameAttribute>()?.BaseName ?? baseName;
			var description = parameter.GetCustomAttribute<DescriptionAttribute>(true)?.Description
				?? (textsFromResource ? Lookup(type, parameterBase + ".Param." + parameter.Name + ".Descr") : null);

			var info = new SystemVarParameterInfo(parameter.Name, description, SystemVarDataType.FromType(parameter.ParameterType), parameter.ParameterType);
			var defaultValue = parameter.GetCustomAttribute<DefValueAttribute>();
			if (defaultValue != null)
				info.SetDefaultValue(TypeTools.ConvertToType(defaultValue.Value, parameter.ParameterType));
			else if (parameter.HasDefaultValue)
				info.SetDefaultValue(parameter.DefaultValue);
			return info;
		}

		/// <summary>
		/// The resource text of the key, or null where there is none.
		/// </summary>
		private static string Lookup(Type type, string key)
		{
			var text = ResourceHelper.Get(type, key);
			return string.IsNullOrEmpty(text) || text == key ? null : text;
		}

		private class DynamicCallable : IDynamicCallable
		{
			public DynamicCallable(string name, MethodInfo method, object target)
			{
				Name = name;
				Method = method;
				Target = target;
			}

			public string Name { get; }

			public MethodInfo Method { get; }

			public object Target { get; }

			public object Invoke(object[] arguments)
			{
				try
				{
					return Method.Invoke(Target, arguments);
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					throw;
				}
			}

			/// <summary>
			/// Finds a helper method of the publisher by name and parameter types.
			/// </summary>
			public MethodInfo FindHelper(string name, params Type[] parameterTypes)
			{
				return name == null ? null : (Target?.GetType() ?? Method.DeclaringType)?.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, parameterTypes, null);
			}
		}

		/// <summary>
		/// The variable of one method: it calls the method with the calling context and the prepared arguments.
		/// </summary>
		private class DynamicSystemVar : SystemVar
		{
			private readonly DynamicCallable _Callable;
			private readonly MethodInfo _DescriptionMethod;
			private readonly MethodInfo _ExamplesMethod;
			private readonly MethodInfo _CanCreateExamplesMethod;

			public DynamicSystemVar(DynamicCallable callable, string title)
				: base(callable.Name, BasicSystemVarCategories.Global, title)
			{
				_Callable = callable;
				var method = callable.Method;
				var type = callable.Target?.GetType() ?? method.DeclaringType;
				var description = method.GetCustomAttribute<DescriptionMethodAttribute>() ?? type.GetCustomAttribute<DescriptionMethodAttribute>(true);
				_DescriptionMethod = callable.FindHelper(description?.MethodName, typeof(FreeCallContext), typeof(object[]));
				var examples = method.GetCustomAttribute<ExamplesMethodAttribute>() ?? type.GetCustomAttribute<ExamplesMethodAttribute>(true);
				_ExamplesMethod = callable.FindHelper(examples?.MethodName, typeof(FreeCallContext), typeof(int));
				_CanCreateExamplesMethod = callable.FindHelper(examples?.CanCreateMethodName, typeof(FreeCallContext));
			}

			public void SetParameters(SystemVarParameterInfo[] parameters)
			{
				ParameterInfos = parameters;
			}

			public override object GetValue(CallingContext context, params object[] arguments)
			{
				var prepared = PrepareArguments(arguments);
				return _Callable.Invoke(new object[] { context }.Concat(prepared).ToArray());
			}

			public override string GetDescriptionText(object[] arguments)
			{
				var text = _DescriptionMethod == null ? null : Invoke(_DescriptionMethod, new FreeCallContext(this, null), arguments) as string;
				return string.IsNullOrEmpty(text) ? base.GetDescriptionText(arguments) : text;
			}

			public override bool HasSampleSystemVariables(object userData)
			{
				if (_ExamplesMethod == null)
					return false;
				return _CanCreateExamplesMethod == null || Invoke(_CanCreateExamplesMethod, new FreeCallContext(this, userData)) is true;
			}

			public override SystemVarSampleValue[] CreateSampleSystemVariables(object context, int parameterIndex = -1)
			{
				var samples = _ExamplesMethod == null ? null : Invoke(_ExamplesMethod, new FreeCallContext(this, context), parameterIndex) as SystemVarSampleValue[];
				return samples ?? base.CreateSampleSystemVariables(context, parameterIndex);
			}

			private object Invoke(MethodInfo method, params object[] arguments)
			{
				return new DynamicCallable(Name, method, method.IsStatic ? null : _Callable.Target).Invoke(arguments);
			}
		}
	}
}
