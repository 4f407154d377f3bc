/*
 * A writable system variable whose behaviour is supplied through callbacks. Subclasses pass the
 * write handler and the return-type handler to the constructor and may set the value-list and
 * can-write handlers afterwards. SetRawValue runs the write handler and then raises Changed, whose
 * subscribers are kept in a WeakEventHandler that is swapped under a lock.
 */
using System;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.RawData;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	public class WritableParameterSystemVar : DataProviderSystemVar, IWritableSystemVar
	{
		#region Private Properties

		private Action<SystemVar, Element.Element, Object> SetValueHandler { get; }
		private readonly Func<SystemVar, CallingContext, object[], SystemVarDataType> _ReturnTypeHandler;

		#endregion

		#region Protected Properties

		/// <summary>
		/// When no handler is set, GetValueList returns null.
		/// </summary>
		public Func<SystemVar, Element.Element, Object[]> ValueListHandler { get; set; }
		/// <summary>
		/// When no handler is set, CanWrite returns true for every element.
		/// </summary>
		protected Func<SystemVar, Element.Element, Boolean> CanWriteHandler { get; set; }

		#endregion

		#region Protected Construction

		/// <summary>
		/// The write handler and the return-type handler must not be null; the remaining optional
		/// arguments are passed on to the base class unchanged.
		/// </summary>
		protected WritableParameterSystemVar( String name, SystemVarCategory category, String title, SystemVarMeasurementDataType requestMeasurementDataType,
			Action<SystemVar, Element.Element, Object> setValueHandler, Func<SystemVar, CallingContext, object[], SystemVarDataType> returnTypeHandler,
			RawDataOptions rawDataOptions = null, Func<SystemVar, Object[], String> descriptionTextHandler = null, Func<SystemVar, Element.Element, Int32, SystemVarSampleValue[]> sampleCreationHandler = null )
			: base( name, category, title, requestMeasurementDataType, rawDataOptions, descriptionTextHandler, sampleCreationHandler )
		{
			this.SetValueHandler = setValueHandler ?? throw new ArgumentNullException( nameof( setValueHandler ), "Callback handler cannot be null!" );
			this._ReturnTypeHandler = returnTypeHandler ?? throw new ArgumentNullException( nameof( returnTypeHandler ) );
		}

		#endregion

		#region Protected Methods

		protected void OnChanged()
		{
			// _Changed starts as Empty and add and remove always store a new instance, so it is
			// never null when this is invoked.
			this._Changed.Invoke( this, EventArgs.Empty );
		}

		#endregion

		#region IWritableSystemVar Members

		private WeakEventHandler<EventArgs> _Changed = WeakEventHandler<EventArgs>.Empty;

		public event EventHandler<EventArgs> Changed
		{
			// Synchronized locks on this instance, so concurrent subscribe and unsubscribe calls
			// cannot overwrite each other's new handler list.
			[MethodImpl( MethodImplOptions.Synchronized )]
			add => this._Changed = this._Changed.Add( value );
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove => this._Changed = this._Changed.Remove( value );
		}

		#endregion

		#region IWritableSystemVar Members

		public ValueListType ValueListType { get; set; }

		public object[] GetValueList( Element.Element element )
		{
			return this.ValueListHandler?.Invoke( this, element );
		}

		public bool CanWrite( Element.Element element )
		{
			return this.CanWriteHandler == null || this.CanWriteHandler( this, element );
		}

		public void SetRawValue( Element.Element element, object value )
		{
			// If the handler throws, OnChanged is not reached and no Changed event is raised.
			this.SetValueHandler( this, element, value );
			this.OnChanged();
		}

		#endregion

		#region ISystemVar Members

		public SystemVarDataType GetReturnType( CallingContext context, object[] arguments )
		{
			// The result comes entirely from the handler given to the constructor.
			return this._ReturnTypeHandler( this, context, arguments );
		}

		#endregion
	}
}
