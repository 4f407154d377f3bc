/*
 * Defines the abstract base for hyper reference actions: subclasses supply Description and
 * ExecuteAsync, and may override the measurement-data flag, IsLongRunning, CanExecute,
 * GetExpressions and the serialization hooks. The constructor fixes a display name once, which
 * ToString returns unless a subclass overrides it. Equality is by reference, and both operators
 * route through Equals. When loading, EndDeserialization passes the file version to
 * UpdateExpressions, which does nothing unless overridden.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using log4net;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
	/// <summary>
	/// Represents a hyper reference action that can be executed asynchronously.
	/// </summary>
	public abstract class HyperRefAction : IExtendedSerializable
	{
		protected static readonly ILog Log = LogManager.GetLogger("HyperRefAction");
		protected static readonly Version Version74 = new Version(7, 4);
		readonly string _DisplayName;
        public abstract string Description { get; }

        protected HyperRefAction()
		{
			// GetType() gives the runtime subclass, so the fallback name is the full name of the
			// concrete type when it carries no DescriptionAttribute.
			_DisplayName = GetType().ToString();
			DescriptionAttribute attribute = AttributeCache<DescriptionAttribute>.Get(GetType());
			if (attribute != null)
			{
				_DisplayName = attribute.Description;
			}
		}

        public abstract Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken);

        /// <summary>
        ///     Gets the flag specifying if this action modifies values of an Element.
        /// </summary>
        public virtual MeasurementDataType UpdateRequestMeasurementDataType => MeasurementDataType.None;

        /// <summary>
        ///     <c>true</c> if this action requires some time for execution, otherwise <c>false</c>.
        /// </summary>
        public virtual bool IsLongRunning => false;

        public virtual bool CanExecute(IHyperRefExecutionContext context)
        {
            return true;
		}

		public override string ToString()
		{
			// Passes no owner element, so overrides of ToString(Element) must accept null.
			return ToString(null);
		}

		public virtual string ToString(Element.Element ownerElement)
		{
			return _DisplayName;
		}

		public static bool operator ==(HyperRefAction a1, HyperRefAction a2)
		{
#pragma warning disable S1698
			// Casting to object avoids calling this overloaded operator recursively; a null left
			// operand equals only a null right operand.
			if ((object)a1 != null)
#pragma warning restore S1698
			{
				return a1.Equals(a2);
			}

			return (object)a2 == null;
		}

        /// <summary>
        ///     Evaluates a variable expression in the context of the specified Element.
        /// </summary>
        /// <param name="element">Element that contains the expression.</param>
        /// <param name="expression">Expression to evaluate.</param>
        /// <returns>Evaluation result.</returns>
        public string EvaluateVariableExpression(Element.Element element, string expression)
        {
            // Without an owning page and report there is no system information to evaluate
            // against, so the raw expression text is returned unchanged.
            if (element?.Page?.Report == null)
            {
                return expression;
            }

            SystemExpressionEngine engine = SystemExpressionEngine.ThreadInstance;
            try
            {
                object expressionValue = engine.ParseAndEval(element.Page.Report.SystemInformation,
                    new PiWebSystemVarUserData(element), expression, out _);
                // A null result falls back to the original text, as does any exception below, so
                // evaluation failures never reach the caller.
                return expressionValue != null ? Convert.ToString(expressionValue) : expression;
            }
            catch (Exception)
            {
                return expression;
            }
        }

        public virtual IEnumerable<string> GetExpressions()
        {
            yield break;
        }

        /// <summary>
        ///     Updates expressions after deserialization.
        /// </summary>
        /// <param name="version">The version of the loaded file.</param>
        protected virtual void UpdateExpressions(Version version)
        {
        }

		public static bool operator !=(HyperRefAction a1, HyperRefAction a2)
		{
			return !(a1 == a2);
		}

		public override bool Equals(object obj)
		{
			// obj as HyperRefAction yields null for other types, so only the very same instance
			// compares equal.
			return ReferenceEquals(obj as HyperRefAction, this);
		}

		public override int GetHashCode()
		{
			// Object's hash matches the reference-based Equals, keeping equal instances on equal
			// hashes.
			return base.GetHashCode();
		}

		#region Serialization

		public virtual void Serialize(IWritableNode node) { }

		public virtual bool Deserialize(IReadableNode node)
		{
			// The base reads nothing from the node and reports false.
			return false;
		}

		public virtual void BeginDeserialization(Version version) { }

		public virtual void EndDeserialization(Version version)
		{
			// Runs after all node data is read, so overrides of UpdateExpressions see the fully
			// loaded state.
			UpdateExpressions(version);
		}

		#endregion
	}
}
