/*
 * A user-defined system variable that evaluates its parsed expression tree until a value is
 * written to it. After SetRawValue runs, GetValue returns the stored value and no longer evaluates
 * the expression, and the Changed event tells listeners about the write. The value list is fixed
 * when the variable is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Syntax.Tree;
using Zenlelio.WELVIREL.NGPS.Element;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	public class UserdefinedWritableSystemVar : SystemVar, IWritableSystemVar
	{
		#region Private Attributes

		private readonly CommonAcceptingNode _Tree;
		private readonly Object[] _Values;

		private Object _Value;
		/// <summary>
		/// Once SetRawValue sets this flag, nothing shown here clears it again.
		/// </summary>
		private Boolean _UseValue;

		#endregion

		#region Public Construction

		/// <summary>
		/// Name, tree and values must not be null; originalExpression is not checked. Name is
		/// passed to the base constructor before its own null check runs.
		/// </summary>
		public UserdefinedWritableSystemVar( String name, CommonAcceptingNode tree, IEnumerable<String> values, String originalExpression )
			: base( name, BasicSystemVarCategories.UserDefined, name )
		{
			if ( name == null )
			{
				throw new ArgumentNullException( nameof( name ) );
			}

			if ( values == null )
			{
				throw new ArgumentNullException( nameof( values ) );
			}

			this.Expression = originalExpression;
			this._Tree = tree ?? throw new ArgumentNullException( nameof( tree ) );
			// The values are copied into an array here, so later changes to the source sequence do
			// not reach GetValueList.
			this._Values = values.Cast<Object>().ToArray();
		}

		#endregion

		#region IUserdefinedWritableSystemVar Members

		public String Expression { get; }

		/// <inheritdoc />
		public override Object GetValue( CallingContext context, params Object[] arguments )
		{
			// The arguments are ignored in both branches.
			return !this._UseValue
					? SystemExpressionEngine.ThreadInstance.Eval( context, this._Tree, this.Expression, out SystemVar _ )
					: this._Value;
		}

		#endregion

		#region IWritableSystemVar Members

		public ValueListType ValueListType => ValueListType.ExtensibleValueList;

		/// <summary>
		/// The same array instance is returned for every element.
		/// </summary>
		public object[] GetValueList( Element.Element element )
		{
			return this._Values;
		}

		public event EventHandler<EventArgs> Changed;

		public bool CanWrite( Element.Element element )
		{
			return true;
		}

		public void SetRawValue( Element.Element element, object value )
		{
			// The flag and the value are set before Changed is raised, so handlers that call
			// GetValue already see the new value.
			this._UseValue = true;
			this._Value = value;

			this.Changed?.Invoke( this, EventArgs.Empty );
		}

		#endregion

		#region ISystemVar Members

		public SystemVarDataType GetReturnType( CallingContext context, object[] arguments )
		{
			// Always Other, whatever the context or arguments.
			return SystemVarDataType.Other;
		}

		#endregion
	}
}
