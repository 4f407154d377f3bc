// Stand-in for the outside expression library: attaches typed callbacks to system variables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables
{
	/// <summary>
	/// Build gives a variable a callback with typed parameters; the parameter names come from the callback,
	/// the descriptions from the call. BuildUnknown does the same for callbacks whose value type is not known ahead.
	/// </summary>
	public static class ParameterSystemVarBuilder
	{
		public static ExternalSystemVar Build<TResult>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<TResult> handler)
		{
			return Attach(variable, handler, new Type[0], new string[0], (v, c, a) => handler(v, c));
		}

		public static ExternalSystemVar Build<TResult, T1>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<TResult, T1> handler, string parameter1Description)
		{
			return Attach(variable, handler, new[] { typeof(T1) }, new[] { parameter1Description }, (v, c, a) => handler(v, c, (T1)a[0]));
		}

		public static ExternalSystemVar BuildUnknown<T1>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<object, T1> handler, string parameter1Description)
		{
			return Build<object, T1>(variable, handler, parameter1Description);
		}

		public static ExternalSystemVar Build<TResult, T1, T2>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<TResult, T1, T2> handler, string parameter1Description, string parameter2Description)
		{
			return Attach(variable, handler, new[] { typeof(T1), typeof(T2) }, new[] { parameter1Description, parameter2Description }, (v, c, a) => handler(v, c, (T1)a[0], (T2)a[1]));
		}

		public static ExternalSystemVar BuildUnknown<T1, T2>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<object, T1, T2> handler, string parameter1Description, string parameter2Description)
		{
			return Build<object, T1, T2>(variable, handler, parameter1Description, parameter2Description);
		}

		public static ExternalSystemVar Build<TResult, T1, T2, T3>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<TResult, T1, T2, T3> handler, string parameter1Description, string parameter2Description, string parameter3Description)
		{
			return Attach(variable, handler, new[] { typeof(T1), typeof(T2), typeof(T3) }, new[] { parameter1Description, parameter2Description, parameter3Description }, (v, c, a) => handler(v, c, (T1)a[0], (T2)a[1], (T3)a[2]));
		}

		public static ExternalSystemVar BuildUnknown<T1, T2, T3>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<object, T1, T2, T3> handler, string parameter1Description, string parameter2Description, string parameter3Description)
		{
			return Build<object, T1, T2, T3>(variable, handler, parameter1Description, parameter2Description, parameter3Description);
		}

		public static ExternalSystemVar Build<TResult, T1, T2, T3, T4>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<TResult, T1, T2, T3, T4> handler, string parameter1Description, string parameter2Description, string parameter3Description, string parameter4Description)
		{
			return Attach(variable, handler, new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) }, new[] { parameter1Description, parameter2Description, parameter3Description, parameter4Description }, (v, c, a) => handler(v, c, (T1)a[0], (T2)a[1], (T3)a[2], (T4)a[3]));
		}

		public static ExternalSystemVar BuildUnknown<T1, T2, T3, T4>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<object, T1, T2, T3, T4> handler, string parameter1Description, string parameter2Description, string parameter3Description, string parameter4Description)
		{
			return Build<object, T1, T2, T3, T4>(variable, handler, parameter1Description, parameter2Description, parameter3Description, parameter4Description);
		}

		public static ExternalSystemVar Build<TResult, T1, T2, T3, T4, T5>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<TResult, T1, T2, T3, T4, T5> handler, string parameter1Description, string parameter2Description, string parameter3Description, string parameter4Description, string parameter5Description)
		{
			return Attach(variable, handler, new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5) }, new[] { parameter1Description, parameter2Description, parameter3Description, parameter4Description, parameter5Description }, (v, c, a) => handler(v, c, (T1)a[0], (T2)a[1], (T3)a[2], (T4)a[3], (T5)a[4]));
		}

		public static ExternalSystemVar BuildUnknown<T1, T2, T3, T4, T5>(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<object, T1, T2, T3, T4, T5> handler, string parameter1Description, string parameter2Description, string parameter3Description, string parameter4Description, string parameter5Description)
		{
			return Build<object, T1, T2, T3, T4, T5>(variable, handler, parameter1Description, parameter2Description, parameter3Description, parameter4Description, parameter5Description);
		}

		public static ExternalSystemVar BuildUnknown(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<object> handler)
		{
			return Build(variable, handler);
		}

		/// <summary>
		/// The usual form of a one-parameter callback: an optional index or level.
		/// </summary>
		public static ExternalSystemVar BuildUnknown(ExternalSystemVar variable, ParameterSystemVarCallbackHandler<object, int?> handler, string parameter1Description)
		{
			return Build(variable, handler, parameter1Description);
		}

		/// <summary>
		/// Starts a set of overloads that share the settings of the variable: this one without parameters.
		/// </summary>
		public static ParameterSystemVarOverloads BuildParameterSystemVar<TResult>(this ExternalSystemVar variable, ParameterSystemVarCallbackHandler<TResult> handler)
		{
			return new ParameterSystemVarOverloads(variable).Add(template => Build(template, handler));
		}

		/// <summary>
		/// Adds the overload with one optional level parameter to the set.
		/// </summary>
		public static ParameterSystemVarOverloads BuildParameterSystemVar<TResult>(this ParameterSystemVarOverloads overloads, ParameterSystemVarCallbackHandler<TResult, int?> handler, string parameter1Description)
		{
			return overloads.Add(template => Build(template, handler, parameter1Description));
		}

		private static ExternalSystemVar Attach(ExternalSystemVar variable, Delegate handler, Type[] parameterTypes, string[] descriptions, Func<SystemVar, Evaluation.CallingContext, object[], object> callback)
		{
			if (variable == null)
				throw new ArgumentNullException(nameof(variable));
			if (handler == null)
				throw new ArgumentNullException(nameof(handler));

			// The callback's own parameters after (variable, context) give the names.
			var names = handler.Method.GetParameters().Skip(handler.Method.GetParameters().Length - parameterTypes.Length).Select(p => p.Name).ToArray();
			var infos = parameterTypes.Select((t, i) => new SystemVarParameterInfo(i < names.Length ? names[i] : "p" + (i + 1), descriptions[i], SystemVarDataType.FromType(t), t)).ToArray();
			variable.SetCallback(callback, infos);
			return variable;
		}
	}

	/// <summary>
	/// The overloads of one variable built from a common template; a collection adds them all.
	/// </summary>
	public class ParameterSystemVarOverloads : IEnumerable<SystemVar>
	{
		private readonly ExternalSystemVar _Template;
		private readonly List<SystemVar> _Overloads = new List<SystemVar>();

		public ParameterSystemVarOverloads(ExternalSystemVar template)
		{
			_Template = template ?? throw new ArgumentNullException(nameof(template));
		}

		internal ParameterSystemVarOverloads Add(Func<ExternalSystemVar, ExternalSystemVar> build)
		{
			// The first overload is the template itself, later ones are copies of it.
			_Overloads.Add(build(_Overloads.Count == 0 ? _Template : _Template.CloneForOverload()));
			return this;
		}

		public IEnumerator<SystemVar> GetEnumerator()
		{
			return _Overloads.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
