using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// A page created at run time by elements of another page, e.g. for data that does not fit on
	/// it. Its content is filled by the generate handlers of those elements the first time it is
	/// needed; it is never saved with the report.
	/// </summary>
	public class GeneratedPage : Page
	{
		#region Fields

		private readonly ISystemVarMonitor _SystemVarMonitor;
		private readonly List<Action<GeneratedPage>> _GenerateHandlers = new List<Action<GeneratedPage>>();
		private readonly List<Func<IDataBindingSource[]>> _DataBindingHandlers = new List<Func<IDataBindingSource[]>>();

		#endregion

		#region Constructors

		/// <summary>
		/// <paramref name="pageToEdit"/> is the page the settings come from: the parent page, or
		/// an existing following page, whose content then counts as generated already.
		/// </summary>
		public GeneratedPage( Page parentPage, Page pageToEdit, ILayoutProvider layoutProvider, IInstanceResolver instanceResolver, ISystemVarMonitor systemVarMonitor,
			Action<GeneratedPage> generateHandler, Func<IDataBindingSource[]> dataBindingHandler, bool pageIsAlreadyGenerated )
			: base( layoutProvider, instanceResolver.Resolve<IDataBindingRepairer>() )
		{
			ParentPage = parentPage ?? throw new ArgumentNullException( nameof( parentPage ) );
			PageToEdit = pageToEdit ?? parentPage;
			// The settings are taken over before a handler of an already generated page adds content.
			AssignValues( PageToEdit, false, instanceResolver );
			ContentIsGenerated = pageIsAlreadyGenerated;

			Add( generateHandler, dataBindingHandler );

			// Generated content may show system variables, so a changed variable redraws the page.
			_SystemVarMonitor = systemVarMonitor;
			if ( _SystemVarMonitor != null )
			{
				_SystemVarMonitor.SystemVarChanged += SystemVarMonitor_SystemVarChanged;
				Disposed += ( sender, e ) => _SystemVarMonitor.SystemVarChanged -= SystemVarMonitor_SystemVarChanged;
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// The page whose elements generated this page.
		/// </summary>
		public Page ParentPage { get; }

		public Page PageToEdit { get; }

		/// <summary>
		/// True once the generate handlers have filled the content.
		/// </summary>
		public bool ContentIsGenerated { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Adds the handlers of one more element that generates into this page.
		/// </summary>
		public void Add( Action<GeneratedPage> generateHandler, Func<IDataBindingSource[]> dataBindingHandler )
		{
			if ( generateHandler != null )
				_GenerateHandlers.Add( generateHandler );

			if ( dataBindingHandler != null )
				_DataBindingHandlers.Add( dataBindingHandler );

			// A handler added after the content was generated runs at once.
			if ( ContentIsGenerated && generateHandler != null && !IsDisposed )
				generateHandler( this );
		}

		/// <summary>
		/// Runs the generate handlers once and marks the page as loaded.
		/// </summary>
		public void GenerateContent()
		{
			if ( ContentIsGenerated || IsDisposed )
				return;

			ContentIsGenerated = true;
			SuspendEvents();
			try
			{
				foreach ( var handler in _GenerateHandlers.ToArray() )
					handler( this );
			}
			finally
			{
				ResumeEvents( false );
			}

			SetLoaded( PageCollection != null );
			Invalidate();
		}

		/// <summary>
		/// The data binding sources the generating elements request for this page.
		/// </summary>
		public IEnumerable<IDataBindingSource> GetDataBindingSources()
		{
			return _DataBindingHandlers.SelectMany( handler => handler() ?? new IDataBindingSource[0] ).Where( source => source != null );
		}

		private void SystemVarMonitor_SystemVarChanged( object sender, SystemVarChangedEventArgs e )
		{
			if ( !IsDisposed && ContentIsGenerated )
				Invalidate();
		}

		#endregion
	}
}
