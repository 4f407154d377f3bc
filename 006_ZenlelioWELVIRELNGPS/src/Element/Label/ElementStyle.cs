using System;
using System.ComponentModel;
using System.Windows.Media;

using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{

	/// <summary>
	/// Style base class
	/// </summary>
	public abstract class ElementStyle : IDisposable
	{
		#region Members

		private bool _IsInitialized;

		#endregion

		#region Constructors

		/// <summary>
		/// Only types in this assembly can derive from this class.
		/// </summary>
		internal ElementStyle()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Definition of styles
		/// </summary>
		protected ElementStyleDefinition StyleDefinition { get; private set; }

		#endregion

		#region Methods

		public event EventHandler<ElementStyleInvalidateEventArgs> Invalidated;

		protected void InvalidateRenderer( ElementStyleInvalidateOptions options )
		{
			Invalidated?.Invoke( this, new ElementStyleInvalidateEventArgs( options ) );
		}

		/// <summary>
		/// Inits ElementStyle with given style definition
		/// </summary>
		/// <param name="styleDefinition">The initial del</param>
		public void Initialize( ElementStyleDefinition styleDefinition )
		{
			if( !_IsInitialized )
			{
				// The flag is set before OnInitialize runs, so any later or re-entrant call is
				// ignored, even if OnInitialize throws.
				_IsInitialized = true;

				OnInitialize( styleDefinition );
			}
		}

		/// <summary>
		/// Inits ElementStyle with given style definition
		/// </summary>
		/// <param name="styleDefinition">The initial del</param>
		protected virtual void OnInitialize( ElementStyleDefinition styleDefinition )
		{
			StyleDefinition = styleDefinition;
			// A null definition throws here after the flag is set, leaving the style unusable. The
			// subscription keeps this style reachable from the definition until Dispose removes
			// it.
			styleDefinition.Changed += OnStyleDefinitionChanged;
		}

		/// <summary>
		/// Gets called whenever a value of design changes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnStyleDefinitionChanged( object sender, PropertyChangedEventArgs e )
		{
			// Any property change requests a redraw.
			InvalidateRenderer( ElementStyleInvalidateOptions.AffectsRender );
		}

		#endregion

		#region Rendering methods

		/// <summary>
		/// Update the color, positions and sizes on the target element
		/// </summary>
		/// <param name="targetElement"></param>
		public abstract void Update( Element targetElement );

		/// <summary>
		/// Draws target element using current design settings
		/// </summary>
		/// <param name="targetElement"></param>
		/// <param name="dc"></param>
		/// <param name="renderOptions"></param>
		public abstract void Render( Element targetElement, DrawingContext dc, ReportRenderOptions renderOptions );

		#endregion

		#region Implementation of IDisposable

		/// <summary>
		/// Cleans up the design.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			// A style that was never initialized, or was already disposed, has a null definition,
			// so this skips the cleanup.
			if( disposing && StyleDefinition != null )
			{
				StyleDefinition.Changed -= OnStyleDefinitionChanged;
				StyleDefinition = null;
			}
		}

		/// <summary>
		/// Cleans up this instance of variables.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			GC.SuppressFinalize( this );
		}

		#endregion

	}

}
