/*
 * Implements a system variable that reads a property of the element in the calling context by
 * name. A name without dots is looked up by reflection on the element's runtime type. A dotted
 * name is walked step by step with DataBinder.Eval, so "Page.Report" yields element.Page.Report. A
 * missing property becomes a PropertyNotFoundException tagged with the current stack frame.
 * Language, argument, cast and format exceptions pass through unchanged, and any other failure is
 * logged and wrapped in an EvaluationException.
 */
using System;
using System.Reflection;
using System.Web.UI;
using System.Web;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	/// <summary>
	/// Represents the system variable which returns the value of a property of the element.
	/// </summary>
	public class PropertySystemVar : CheckedSystemVar
	{
		#region Constructors

		public PropertySystemVar(string name, SystemVarCategory category, string title)
			: base(name, category, title)
		{
			// Declares the one string parameter that ComputeValue expects at index 0.
			_ParameterInfos = new[]
			{
				new SystemVarParameterInfo("PropertyName", ResourceHelper.Get<Report>("GetProperty.ParamDescriptionValue"), SystemVarDataType.String),
			};
		}

		#endregion

		#region Methods

		protected override object ComputeValue(CallingContext context, object[] parameterValues)
		{
			if (parameterValues != null && parameterValues.Length == 1)
			{
				try
				{
					// A parameter that is not a string throws InvalidCastException here, and that
					// exception is rethrown as is further down.
					var propertyName = (string)parameterValues[0];

					// A null name or a context without an element yields null rather than an
					// error.
					if (propertyName == null)
						return null;

					var element = CallingContextHelper.ExtractElement(context);

					if (element == null)
						return null;

					// No dots -> no nested properties.
					if (propertyName.IndexOf('.') < 0)
					{
						// Type.GetProperty with only a name finds public properties and matches
						// the name case-sensitively.
						var property = element.GetType().GetProperty(propertyName);

						if(property != null)
						{
							return property.GetValue(element, null);
						}
						throw new PropertyNotFoundException(ResourceHelper.Format<LanguageException>("PropertyNotFound", propertyName))
						{
							Callstack = context.CurrentStackFrame
						};
					}

					// Navigate through properties.
					try
					{
						// DataBinder.Eval throws HttpException when a step of the path cannot be
						// resolved, and that is mapped to the same PropertyNotFoundException as
						// the simple case.
						return DataBinder.Eval(element, propertyName);
					}
					catch (HttpException ex)
					{
						throw new PropertyNotFoundException(ResourceHelper.Format<LanguageException>("PropertyNotFound", propertyName), ex)
						{
							Callstack = context.CurrentStackFrame
						};
					}
				}
				catch (LanguageException)
				{
					throw;
				}
				catch (ArgumentException)
				{
					throw;
				}
				catch (InvalidCastException)
				{
					throw;
				}
				catch (FormatException)
				{
					throw;
				}
				catch (Exception e)
				{
					if (Log.IsDebugEnabled)
					{
						Log.Debug("Caught an exception (aside from LanguageException, ArgumentException or InvalidCastException) while evaluating the system variable " + Name + ".", e);
					}

					throw new EvaluationException(ResourceHelper.Format<LanguageException>("EvaluationError", Name), e);
				}
			}
			else
			{
				throw new ArgumentException("This system variable needs exactly 1 argument, not " + (parameterValues != null ? parameterValues.Length : 0) + " argument(s).");
			}
		}

		#endregion
	}
}
