/*
 * Attaches a text label to a line element. The label sits at a fractional anchor along the line's
 * total length and can turn to follow the segment under it. Changing Anchor or Adjust2Line
 * recomputes the rotation. OnChanged moves the label's centre onto the anchor point and then
 * notifies the parent line. Background and border live on the parent line. Serialization writes
 * only non-default values (true, 0.5); BeginDeserialization restores those defaults before
 * reading, and EndDeserialization positions the label once every value has been read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Line
{
	[ToolboxVisible(false)]
	public class LineLabelElement : LabelElement
	{
		/// <summary>
		/// Set while UpdateAnchorLocation writes Transform.Location, so a change raised by that
		/// write does not start another relocation.
		/// </summary>
		private bool _UpdatingLocation;
		/// <summary>
		/// Fraction of the line's total length, kept within 0..1 by the setter; 0.5 is the
		/// midpoint.
		/// </summary>
		private double _Anchor = 0.5;
		private bool _Adjust2Line = true;

		private LineLabelElement( IInspectionPlanService inspectionPlanService,
		                          IDataBindingService dataBindingService,
		                          IElementStyleProvider elementStyleProvider,
		                          ILabelDataConditionResolver labelDataConditionResolver )
			: base( inspectionPlanService, dataBindingService, elementStyleProvider, labelDataConditionResolver )
		{
			this.SupportsHyperRefs = false;
		}

		public double Anchor
		{
			get { return this._Anchor; }
			set
			{
				// Out-of-range values are clamped, e.g. 1.3 becomes 1.0 (line end) and -0.2
				// becomes 0.0 (line start).
				value = Math.Max( 0.0, Math.Min( 1.0, value ) );
				if ( !value.IsEqualTo( this._Anchor ) )
				{
					this._Anchor = value;
					this.CalculateRotationAngle();
					this.OnChanged();
				}
			}
		}

		[I18NName( "Prop.Adjust2Line", typeof( LineLabelElement ) )]
		[I18NDescription( "Adjust2Line", typeof( LineLabelElement ) )]
		[I18NCategory( "Appearance", typeof( WellKnownCategories ) )]
		[EditorProperty]
		public bool Adjust2Line
		{
			get { return this._Adjust2Line; }
			set
			{
				if ( this.Set( ref this._Adjust2Line, value ) )
				{
					this.CalculateRotationAngle();
				}
			}
		}

		/// <summary>
		/// The cast throws unless the parent is a LineElement; Create assigns that parent.
		/// </summary>
		public LineElement Line => (LineElement)this.Parent;

		/// <summary>
		/// These styles are stored on the parent line, so setting them through the label changes
		/// the line itself.
		/// </summary>
		[EditorProperty]
		public override BrushStyle BackgroundBrush
		{
			get { return this.Line.BackgroundBrush; }
			set { this.Line.BackgroundBrush = value; }
		}

		[EditorProperty]
		public override BorderStyle Border
		{
			get { return this.Line.Border; }
			set { this.Line.Border = value; }
		}

		internal static LineLabelElement Create( IInspectionPlanService inspectionPlanService,
		                                         IDataBindingService dataBindingService,
		                                         IElementStyleProvider elementStyleProvider,
		                                         ILabelDataConditionResolver labelDataConditionResolver,
		                                         LineElement line )
		{
			LineLabelElement newInstance = new LineLabelElement( inspectionPlanService, dataBindingService, elementStyleProvider, labelDataConditionResolver );
			newInstance.SetParent( line );
			return newInstance;
		}

		protected override void OnChanged( [CallerMemberName] string propertyName = null )
		{
			// Any change may alter the label's size, so its location is recentred, unless the
			// change comes from UpdateAnchorLocation itself.
			if ( !this._UpdatingLocation )
			{
				this.UpdateAnchorLocation();
			}

			base.OnChanged( propertyName );

			// The parent line is told its text changed only after the label's own notification has
			// run.
			this.Line.OnTextChanged();
		}

		internal void CalculateRotationAngle()
		{
			// With Adjust2Line off, the angle stays 0 and the label stays horizontal.
			double rotationAngle = 0;
			if ( this.Adjust2Line )
			{
				UnitValue relativePosition = this.Line.Length * this.Anchor;
				UnitValue distance = UnitValue.Zero;
				int i;
				// Adds segment lengths until the next one would pass the anchor distance, leaving
				// i on the segment from edge i to edge i+1 that holds the anchor.
				for ( i = 0; i < this.Line.Edges.Count - 1 && distance + this.Line.Edges[i].DistanceToNext < relativePosition; distance += this.Line.Edges[i].DistanceToNext, i++ )
				{
				}

				// Atan2 of the segment's direction, converted from radians to degrees, gives a
				// value in -180..180.
				rotationAngle = 180 * Math.Atan2( this.Line.Edges[i + 1].Location.AsMm.Y - this.Line.Edges[i].Location.AsMm.Y,
				                                  this.Line.Edges[i + 1].Location.AsMm.X - this.Line.Edges[i].Location.AsMm.X ) / Math.PI;
				// Folds the angle into (-90, 90] so text never reads upside down; e.g. 180°
				// becomes 0° and -135° becomes 45°.
				if ( rotationAngle.IsLessThanOrEqualTo( -90 ) )
				{
					rotationAngle += 180;
				}

				if ( rotationAngle.IsGreaterThan( 90 ) )
				{
					rotationAngle += -180;
				}
			}

			this.Transform.RotationAngle = rotationAngle;
		}

		internal void UpdateAnchorLocation()
		{
			// Does nothing during deserialization; EndDeserialization calls it again once reading
			// is complete.
			if ( !this.DeserializationInProgress && !this._UpdatingLocation )
			{
				this._UpdatingLocation = true;
				// Subtracts half the label's size in mm so that the label's centre, not its
				// location corner, lands on the anchor point.
				this.Transform.Location = this.CalculateAnchorLocation( this.Anchor ) - new UnitPoint( (System.Windows.Vector)this.Transform.Size.AsMm / 2, PageUnit.Mm );
				this._UpdatingLocation = false;
			}
		}

		public UnitPoint CalculateAnchorLocation( double anchor )
		{
			// A line of zero length returns its first edge unchanged.
			System.Windows.Point anchorPoint = this.Line.Edges[0].Location.AsMm;
			double lineLength = this.Line.Length.AsMm;
			if ( lineLength.IsGreaterThan( 0 ) )
			{
				anchor = Math.Max( 0, Math.Min( 1, anchor ) );

				double position = lineLength * anchor;

				double distance = 0;
				int i = 0;
				// Example: segments of 10 and 30 mm with anchor 0.5 give position 20. The first
				// edge adds 10; the second reaches 40 ≥ 20 and breaks with i=1 and distance 10.
				foreach ( Edge edge in this.Line.Edges )
				{
					double distanceToNext = edge.DistanceToNext.AsMm;
					if ( ( distance + distanceToNext ).IsGreaterThanOrEqualTo( position ) )
					{
						break;
					}

					distance += distanceToNext;
					i++;
				}

				anchorPoint = this.Line.Edges[i].Location.AsMm;
				System.Windows.Vector direction = this.Line.Edges[i + 1].Location.AsMm - this.Line.Edges[i].Location.AsMm;
				direction.Normalize();

				// Fraction of the total length past the segment start; multiplied back by
				// lineLength it becomes mm along the segment, e.g. (0.5 - 10/40) * 40 = 10 mm
				// beyond edge 1.
				double localPos = anchor - distance / lineLength;
				anchorPoint += direction * localPos * lineLength;
			}

			return new UnitPoint( anchorPoint, PageUnit.Mm );
		}

		/// <summary>
		/// Hides position, anchor, parent, name and visibility properties from the editor, and
		/// moves the text-related ones to the front.
		/// </summary>
		public override void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors )
		{
			base.AdjustProperties( propertyDescriptors );

			propertyDescriptors.Remove( "Transform" );
			propertyDescriptors.Remove( "CanOptimizeConnectionPoint" );
			propertyDescriptors.Remove( "Anchor" );
			propertyDescriptors.Remove( "Line" );
			propertyDescriptors.Remove( "Name" );

			propertyDescriptors["Text"].EditorProperties.Position = 5;
			propertyDescriptors["WordWrap"].EditorProperties.Position = 6;
			propertyDescriptors["Formatter"].EditorProperties.Position = 7;
			propertyDescriptors["ConditionalLabelDataFormatter"].EditorProperties.Position = 8;

			propertyDescriptors.Remove( "SelectionGroup" );
			propertyDescriptors.Remove( "HasGroupConnectionPoints" );
			propertyDescriptors.Remove( "Printable" );
			propertyDescriptors.Remove( "Visible" );
		}

		public override void Serialize( IWritableNode node )
		{
			base.Serialize( node );

			// Defaults are omitted here; BeginDeserialization restores them when the element is
			// missing.
			if ( !this.Adjust2Line )
			{
				node.WriteBooleanElement( "Adjust2Line", false );
			}

			if ( !this.Anchor.IsEqualTo( 0.5 ) )
			{
				node.WriteDoubleElement( "Anchor", this.Anchor );
			}
		}

		public override bool Deserialize( IReadableNode node )
		{
			// The base class consumes its own elements first; only names it does not recognise
			// fall through to this switch.
			if ( base.Deserialize( node ) )
			{
				return true;
			}

			switch ( node.Name )
			{
				case "Anchor":
					// Fields are written directly, bypassing the setters' clamping, rotation
					// update and change notification.
					this._Anchor = node.ReadDoubleElement();
					return true;
				case "Adjust2Line":
					this._Adjust2Line = node.ReadBooleanElement();
					return true;
			}

			return false;
		}

		public override void BeginDeserialization( Version version )
		{
			// Resets the defaults because Serialize leaves default values out of the node.
			this._Anchor = 0.5;
			this._Adjust2Line = true;

			base.BeginDeserialization( version );
		}

		public override void EndDeserialization( Version version )
		{
			base.EndDeserialization( version );

			// Positions the label now, since UpdateAnchorLocation did nothing while
			// deserialization was in progress.
			this.UpdateAnchorLocation();
		}
	}
}
