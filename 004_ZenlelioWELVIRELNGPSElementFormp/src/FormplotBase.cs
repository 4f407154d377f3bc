using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Scale;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using PageUnit = Zenlelio.WELVIREL.Globals.PageUnit;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
	/// <summary>
	/// Basisklasse aller Element-Typen, welche ein Formplot darstellen.
	/// </summary>
	public abstract class FormplotBase : Element
	{
		/// <summary>
		/// The default size of an peak graphic.
		/// </summary>
		protected static readonly Peak DefaultExtremePointPeak = new Peak( PeakType.Simple, new UnitValue( 2, PageUnit.Mm ), false );

		/// <summary>
		/// The default pen of an peak graphic.
		/// </summary>
		protected static readonly PenStyle DefaultExtremePointPeakPen = new PenStyle( Brushes.Red, 0.3 );

		/// <summary>
		/// Contains a mapping between segments and plot-items.
		/// </summary>
		protected readonly Dictionary<Segment, FormplotItem> SegmentCharacteristicMap = new Dictionary<Segment, FormplotItem>( new ReferenceEqualityComparer<Segment>() );

		// properties
		private int _Filter;
		/// <summary>
		/// Starts as a live instance so the constructor can subscribe to it; the setter rejects
		/// null, so ErrorScaling is never null.
		/// </summary>
		private AutoValue _ErrorScaling = new AutoValue();
		private bool _ConnectSegments;
		private SegmentSelection _SegmentSelection = SegmentSelection.All;
		/// <summary>
		/// Starts with an empty description so Serialize and Deserialize always have an instance to
		/// write and fill.
		/// </summary>
		private PlotDescription _PlotDescription = new PlotDescription( "" );

		// fieldmembers
		/// <summary>
		/// The rotation of the plot in degrees.
		/// </summary>
		protected Vector3D _Rotation;

		/// <summary>
		/// Initializes a new instance of the FormplotBase class.
		/// </summary>
		protected FormplotBase() : base( new UnitSize( 180, 144, PageUnit.Mm ), AllowedTransformation.Location | AllowedTransformation.Size )
		{
			// Edits made inside the AutoValue raise Changed on it, not on this element; this
			// subscription forwards them as an ErrorScaling change.
			_ErrorScaling.Changed += ErrorScalingChanged;
		}

		/// <summary>
		/// Gets the base class abstraction of the real multi-plot-data of this element.<br />
		/// If the current instance is scalar, the data contains just one plot.<br />
		/// The instance is either <see cref="FormplotData"/> or <see cref="MultiFormplotData"/>.<br />
		/// It is either empty or contains the references to the plots which were provided to set this element's content.
		/// </summary>
		protected abstract MultiFormplotData AbstractData { get; }

		/// <summary>
		/// Gets or sets the value representation formatter for deviations.
		/// </summary>
		[Browsable( false )]
		protected internal ValueRepresentationFormatter DeviationValueFormatter { get; set; }

		/// <summary>
		/// Gets or sets access to plot description.
		/// </summary>
		[I18NName( "Prop.PlotDescription", typeof( FormplotBase ) )]
		[I18NDescription( "PlotDescription", typeof( FormplotBase ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[Style( true )]
		public PlotDescription PlotDescription
		{
			get => _PlotDescription;
			set => Set( ref _PlotDescription, value );
		}

		/// <summary>
		/// Gets or sets the rotation angle.
		/// </summary>
		[I18NName( "Prop.Rotation", typeof( FormplotBase ) )]
		[I18NDescription( "Rotation", typeof( FormplotBase ) )]
		[Editor( typeof( RotationEditor ), typeof( UITypeEditor ) )]
		[TypeConverter( typeof( RotationConverter ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public virtual Vector3D Rotation
		{
			get => _Rotation;
			set
			{
				// Each axis is normalized before comparing, so two inputs that normalize to the
				// same angles count as no change and raise no notification.
				var rotation = new Vector3D( VectorTools.AdjustAngle( value.X ), VectorTools.AdjustAngle( value.Y ), VectorTools.AdjustAngle( value.Z ) );

				if ( rotation == _Rotation )
					return;

				_Rotation = rotation;
				// Links are re-optimized only after the new rotation is stored, because link
				// placement depends on it.
				OnChanged( "Rotation" );
				OptimizeLinks();
			}
		}

		/// <summary>
		/// Indicates whether the plot should show straight lines between values of different groups.
		/// </summary>
		[I18NName( "Prop.ConnectSegments", typeof( FormplotBase ) )]
		[I18NDescription( "ConnectSegments", typeof( FormplotBase ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		[PropertyMetadata( Default = false )]
		[Style( false )]
		public virtual bool ConnectSegments
		{
			get => _ConnectSegments;
			set => Set( ref _ConnectSegments, value );
		}

		/// <summary>
		/// Gets or sets the factor that is applied to the absolute max deviation.
		/// </summary>
		[I18NName( "Prop.ErrorScaling", typeof( FormplotBase ) )]
		[I18NDescription( "ErrorScaling", typeof( FormplotBase ) )]
		[NumericPropertyMetadata( Default = "Auto", Format = "0.###", MinValue = 0, Step = 1 )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( RefreshEditorOnChange = true )]
		public AutoValue ErrorScaling
		{
			// Never null: the field initializer creates an instance and the setter ignores null.
			get => _ErrorScaling;
			set
			{
				// null ist nicht erlaubt
				if ( value == null )
					return;

				// The handler is detached from the old instance so its later edits no longer mark
				// this element as changed.
				if ( _ErrorScaling != null )
					_ErrorScaling.Changed -= ErrorScalingChanged;

				_ErrorScaling = value;
				// The new instance is subscribed before the notification so listeners already see
				// a fully wired value.
				_ErrorScaling.Changed += ErrorScalingChanged;

				OnChanged( "ErrorScaling" );
			}
		}

		/// <summary>
		/// Gets or sets the filter.
		/// </summary>
		[I18NName( "Prop.Filter", typeof( FormplotBase ) ), I18NDescription( "Filter", typeof( FormplotBase ) )]
		[PropertyMetadata( Default = 0 )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty( PresenterType = typeof( PlotPointFilterPropertyViewModel ) )]
		public int Filter
		{
			get => _Filter;
			set => Set( ref _Filter, value );
		}

		/// <summary>
		/// Gets or sets the segment selection.
		/// </summary>
		[I18NName( "Prop.SegmentSelection", typeof( FormplotBase ) )]
		[I18NDescription( "SegmentSelection", typeof( FormplotBase ) )]
		[I18NCategory( "General", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public SegmentSelection SegmentSelection
		{
			// When the segment selection is not supported, always create the full formplot.
			get => SupportsSegmentSelection ? _SegmentSelection : SegmentSelection.All;
			// The stored value is kept even when selection is unsupported; only the getter hides
			// it behind All.
			set => Set( ref _SegmentSelection, value );
		}

		/// <summary>
		/// Gets the wrapped data.
		/// </summary>
		[Browsable( false )]
		public MultiFormplotData Data => AbstractData;

		/// <summary>
		/// Gets a value indicating whether this instance supports multi plots.
		/// </summary>
		[Browsable( false )]
		public virtual bool SupportsMultiPlots => false;

		/// <summary>
		/// Gets a value indicating whether this instance supports segment selection.
		/// </summary>
		[Browsable( false )]
		public virtual bool SupportsSegmentSelection => true;

		/// <summary>
		/// Gets a value indicating whether this instance supports segment connection.
		/// </summary>
		[Browsable( false )]
		public virtual bool SupportsSegmentConnection => true;

		/// <summary>
		/// Creates the formplot detail model.
		/// </summary>
		/// <returns></returns>
		public abstract FormplotDetailModel CreateDetailModel();

		/// <summary>
		/// Returns the characteristic belonging to the given segment.
		/// </summary>
		/// <param name="segment">The segment for which the characteristic is requested</param>
		/// <returns>The characteristic belonging to the given segment. Null in case of a problem.</returns>
		internal FormplotItem GetPlot( Segment segment )
		{
			// An unknown segment, including one that is equal but not the same instance, yields
			// null because the map compares by reference.
			if ( !SegmentCharacteristicMap.TryGetValue( segment, out var formplotItem ) )
				return null;

			return formplotItem;
		}

		/// <summary>
		/// Handles the Changed event of the ErrorScaling control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected void ErrorScalingChanged( object sender, EventArgs e )
		{
			OnChanged( "ErrorScaling" );
		}

		/// <summary>
		/// Initiallizes the value formatter for this formplot.
		/// </summary>
		protected virtual void InitializeValueFormatter()
		{
			// A new formatter is built on every call, so later unit-setting changes apply only
			// after this method runs again.
			DeviationValueFormatter = ValueRepresentationFormatter.CreateConverterForMillimeterValues( true );

			// Metric settings give millimetres; inch settings give micro-inches.
			DeviationValueFormatter.DestinationMeasuringUnit =
				GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm ? MeasuringUnit.Meter : MeasuringUnit.Inch;

			DeviationValueFormatter.DestinationPrefix =
				GlobalSettings.Settings.UnitOfLengths == TypeOfMeasureUnit.LengthAsMm ? UnitPrefix.Milli : UnitPrefix.Micro;
		}

		/// <summary>
		/// Serialisiert das Element in Xml
		/// </summary>
		/// <param name="node">Instanz des Knoten, an welchem Kindelemente hinzugefügt werden.</param>
		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );

			// The invariant culture keeps the decimal separator stable, so ParseVector3D can read
			// the file on any locale.
			node.WriteStringElement( "Rotation", Rotation.ToString( CultureInfo.InvariantCulture ) );

			// Serialize plot description
			node.PushNode( "Description" );
			PlotDescription.Serialize( node );
			node.PopNode();

			node.WriteBooleanElement( "ConnectSegments", ConnectSegments );
			node.WriteIntegerElement( "Filter", Filter );

			node.PushNode( "ErrorScaling" );
			ErrorScaling.Serialize( node );
			node.PopNode();

			node.PushNode( "SegmentSelection" );
			// The getter is used here, so when selection is unsupported All is written rather than
			// the stored value.
			SegmentSelection.Serialize( node );
			node.PopNode();
		}

		/// <summary>
		/// Liest die Attribute des Spaltenknoten aus.
		/// </summary>
		/// <param name="node">Instanz des Knoten dessen Attribute gelesen werden sollen</param>
		/// <returns>true wenn der Wert verarbeitet wurde, ansonsten false</returns>
		public override bool Deserialize( IReadableNode node )
		{
			// Base-class nodes take precedence; only names the base did not handle reach this
			// switch.
			if ( base.Deserialize( node ) )
				return true;

			switch ( node.Name )
			{
				case "Description":
					// Read into the existing instance, so the object reference stays the same.
					node.Deserialize( _PlotDescription );
					return true;
				case "Rotation":
					// Writes the field directly, skipping angle normalization, change notification
					// and link optimization.
					_Rotation = WpfTools.ParseVector3D( node.ReadStringElement() );
					return true;
				case "ConnectSegments":
					_ConnectSegments = node.ReadBooleanElement();
					return true;
				case "Filter":
					_Filter = node.ReadIntegerElement();
					return true;
				case "ErrorScaling":
					// Filled in place, which keeps the Changed subscription made in the
					// constructor valid.
					node.Deserialize( _ErrorScaling );
					return true;
				case "SegmentSelection":
					_SegmentSelection = NGPS.Element.Formplots.SegmentSelection.Deserialize( node );
					return true;
				default:
					// Unknown node names return false so the caller can handle or skip them.
					return false;
			}
		}
	}
}
