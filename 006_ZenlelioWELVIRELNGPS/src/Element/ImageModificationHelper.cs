using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// Implements ImageElement-specific functionality.
	/// </summary>
	public class ImageModificationHelper : ModificationHelper
	{
		private readonly IMeshModelProvider _MeshModelProvider;

		private readonly ImageElement _ImageElement;

		private readonly ICadDataProvider _CadDataProvider;

		private ImageInplaceEditor _ImageInplaceEditor;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImageModificationHelper"/> class with the instance of the curreny ImageElement.
		/// </summary>
		/// <param name="imageElement"> The <see cref="ImageElement"/>. </param>
		/// <param name="cadDataProvider"> Is used to load cad data for the inplace editor. </param>
		/// <param name="meshModelProvider"> The mesh model provider. </param>
		public ImageModificationHelper( ImageElement imageElement,  ICadDataProvider cadDataProvider, IMeshModelProvider meshModelProvider ) : base( imageElement )
		{
			_ImageElement = imageElement ?? throw new ArgumentNullException( nameof( imageElement ) );
			_CadDataProvider = cadDataProvider ?? throw new ArgumentNullException( nameof( cadDataProvider ) );
			_MeshModelProvider = meshModelProvider ?? throw new ArgumentNullException( nameof( meshModelProvider ) );
		}

		/// <summary>
		/// Gets or sets a value indicating whether [trimming mode].
		/// </summary>
		/// <value><c>true</c> if [trimming mode]; otherwise, <c>false</c>.</value>
		public bool TrimmingMode
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether to show the combined bounding-rectangle of all selected objects.
		/// </summary>
		public override bool BoundingRectVisible
		{
			get
			{
				// Do not draw any outlining rectangles in TrimmingMode
				if ( TrimmingMode )
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Returns lines for snapping diving the modification.
		/// </summary>
		/// <remarks>
		/// The resulting collection contains the element borders and transformation borders.
		/// </remarks>
		public override SnapLine[] SnapLines
		{
			get
			{
				var snapLines = new List<SnapLine>( base.SnapLines );

				// Pinned images move only through their connection point, so measurement-point
				// snap lines would not apply and only the base lines are returned.
				if ( _ImageElement.Pinned )
				{
					return snapLines.ToArray();
				}

				// An element not yet placed on a page has no data binding service, and the base
				// snap lines are returned then.
				IDataBindingService dataBindingService = _ImageElement.Page?.Report.DataProvider.DataBindingService;
				if ( dataBindingService == null )
				{
					return snapLines.ToArray();
				}

				// Get all measurement variables having a cad location and convert them into backplate coordinates
				IEnumerable<UnitPoint?> entityBackplatePositions = dataBindingService.GetEntities( _ImageElement )
					.Where( e => MeasurementPointHelper.MatchesMeasurementPointChildNamePattern( e.Name ) && e.GetCadLocation().HasValue )
					.Select( e => _ImageElement.SelritraTransform( e.GetCadLocation().Value ) );

				// Filter all unknown variables
				IEnumerable<UnitPoint> validEntityBackplatePositions = entityBackplatePositions.Where( pos => pos.HasValue ).Select( pos => pos.Value );

				// Convert to snap lines
				IEnumerable<SnapLine> entitySnapLines = validEntityBackplatePositions
					.Select( pos => SnapLine.CreatePointSnapLine( _ImageElement.Element2Global( pos ).AsMm ) );

				// Every matching entity contributes one point snap line in global millimeters, so
				// measurement-point locations act as snap targets.
				snapLines.AddRange( entitySnapLines );

				return snapLines.ToArray();
			}
		}

		/// <summary>
		/// Returns all available modification points of the element.
		/// </summary>
		public override IEnumerable<ModificationPoint> ModificationPoints
		{
			get
			{
				var result = new List<ModificationPoint>();

				// In trimming mode only the four edge handles are offered, and connection points
				// and transform handles are hidden until the mode is left.
				if ( TrimmingMode )
				{
					result.Add( new ImageTrimmingModificationPoint( _ImageElement, DefaultModificationPointType.Top ) );
					result.Add( new ImageTrimmingModificationPoint( _ImageElement, DefaultModificationPointType.Left ) );
					result.Add( new ImageTrimmingModificationPoint( _ImageElement, DefaultModificationPointType.Bottom ) );
					result.Add( new ImageTrimmingModificationPoint( _ImageElement, DefaultModificationPointType.Right ) );
				}
				else
				{
					// Pinned images must only be moved by moving their connection point,
					// so they lose their layer association.
					if ( !_ImageElement.Pinned )
					{
						// Add default modification points (Transform-Tab)
						result.AddRange( base.ModificationPoints );
					}

					// Add connection points
					result.AddRange( _ImageElement.ConnectionPoints
						.OfType<ImageConnectionPoint>()
						.Where( IsVisible )
						.Select( pt => new ImageModificationPoint( _ImageElement, pt ) ) );
				}

				return result;
			}
		}

		/// <summary>
		/// Gets a collecion of element selection criterias.
		/// </summary>
		public override IEnumerable<ElementSelectionValue> ElementSelectionCriterias
		{
			get
			{
				ElementSelectionValue allConnectedElementsCriteria = SelritraHelper.CreateAllConnectedElementsSelectionCriteria( _ImageElement );
				if ( allConnectedElementsCriteria == null )
				{
					return base.ElementSelectionCriterias;
				}
				else
				{
					// Add "all elements connected by SELRITRA"-selection criteria
					return base.ElementSelectionCriterias.Concat( new[] { allConnectedElementsCriteria } );
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the aspect ratio of the element should be preserved.
		/// </summary>
		public override bool PreserveAspectRatio => _ImageElement.Image != null;

		/// <inheritdoc/>
		public override InplaceEditor InplaceEditor
		{
			get
			{
				// The cached editor is dropped once the CAD data is gone, so it is rebuilt when
				// CAD data returns.
				if ( !_ImageElement.CadData.HasCadData )
				{
					_ImageInplaceEditor = null;
					return null;
				}

				// If no render service is available yet, null is returned and creation is tried
				// again on the next access.
				if ( _ImageInplaceEditor == null && RenderServiceProvider.Provider.RenderService != null )
				{
					_ImageInplaceEditor = new ImageInplaceEditor( RenderServiceProvider.Provider.RenderService, _CadDataProvider, _MeshModelProvider );
				}
				return _ImageInplaceEditor;
			}
		}

		/// <summary>
		/// Returns a value indicating whether the given image connection point
		/// lies inside the current trimming rectangle.
		/// </summary>
		/// <param name="imageConPt">A connection point of the current image element.</param>
		/// <returns>True if the point is visible; otherwise false.</returns>
		private bool IsVisible( ImageConnectionPoint imageConPt )
		{
			// The comparison uses relative coordinates, so RelativeLocation and TrimmingRect must
			// both be fractions of the untrimmed image. The bounds are inclusive, so a point
			// exactly on an edge still counts as visible.
			return imageConPt.RelativeLocation.X.IsGreaterThanOrEqualTo( _ImageElement.TrimmingRect.X )
				&& imageConPt.RelativeLocation.Y.IsGreaterThanOrEqualTo( _ImageElement.TrimmingRect.Y )
				&& imageConPt.RelativeLocation.X.IsLessThanOrEqualTo( _ImageElement.TrimmingRect.Right )
				&& imageConPt.RelativeLocation.Y.IsLessThanOrEqualTo( _ImageElement.TrimmingRect.Bottom );
		}

		/// <summary>
		/// Calculates the transformation that would result from a Modification to a given
		/// <see cref="ElementTransform"/> according to the Modification.
		/// </summary>
		/// <param name="modification">Modification that would apply.</param>
		/// <returns>Transformation of the element if the modification would apply.</returns>
		public override ElementTransform CalculateModifiedElementTransform( Modification modification )
		{
			// Trimming changes the transform only for an unpinned element that is part of the
			// modification context. Every other case goes to the base calculation.
			if ( Element.Pinned == false &&
				 modification.Context.Contains( Element ) )
			{
				var trimmingModification = modification as ImageTrimmingModification;
				if ( trimmingModification != null &&
					 trimmingModification.Source.ID == Element.ID )
				{
					// Calculate image rectangle untrimmed. Transform values like size aren't changing when editing the trimming rect, only the trimming rect changes.
					Rect imageRect = ImageElement.UntrimRectangle( new Rect( _ImageElement.Transform.Location.AsMm, (Vector)_ImageElement.Transform.Size.AsMm ), _ImageElement.TrimmingRect, false, false );

					Vector sizeDelta = default( Vector );

					switch ( ( (ImageTrimmingModificationPoint)trimmingModification.ModificationPoint ).Type )
					{
						case DefaultModificationPointType.Top:
							// The clamps stop the edge at the untrimmed image border. For example,
							// with Top = 0.2 and a height of 50 mm, the edge can move up by at
							// most 10 mm.
							sizeDelta = new Vector( 0, Math.Max( trimmingModification.LocationDelta.Y, -_ImageElement.TrimmingRect.Top * imageRect.Size.Height ) );
							break;
						case DefaultModificationPointType.Bottom:
							sizeDelta = new Vector( 0, Math.Min( trimmingModification.LocationDelta.Y, ( 1 - _ImageElement.TrimmingRect.Bottom ) * imageRect.Size.Height ) );
							break;
						case DefaultModificationPointType.Left:
							sizeDelta = new Vector( Math.Max( trimmingModification.LocationDelta.X, -_ImageElement.TrimmingRect.Left * imageRect.Size.Width ), 0 );
							break;
						case DefaultModificationPointType.Right:
							sizeDelta = new Vector( Math.Min( trimmingModification.LocationDelta.X, ( 1 - _ImageElement.TrimmingRect.Right ) * imageRect.Size.Width ), 0 );
							break;
					}

					// The clamped delta is passed through as a plain size modification, so grid
					// and aspect rules of the base class still apply.
					SimpleModification mod = CalculateModification( new DefaultModification( trimmingModification.ModificationPoint, trimmingModification.Context, DefaultModificationType.Size, sizeDelta ) );

					var result = new ElementTransform( Element.Transform );
					if ( Element.Transform.IsTransformEnabled( AllowedTransformation.Size ) )
					{
						result.Size = new UnitSize( (Vector)result.Size.AsMm + mod.SizeDelta, PageUnit.Mm );
					}
					// A locked location leaves the position unchanged even when a top or left edge
					// moves.
					result.Location += Element.Transform.IsTransformEnabled( AllowedTransformation.Location ) ? new UnitPoint( mod.LocationDelta, PageUnit.Mm ) : UnitPoint.Zero;
					return result;
				}
			}

			return base.CalculateModifiedElementTransform( modification );
		}

		/// <summary>
		/// Draws the modification preview.
		/// </summary>
		/// <param name="dc">Drawing context. Not nullable.</param>
		/// <param name="modification">Modification. Not nullable.</param>
		/// <param name="zoom">Zoom.</param>
		/// <param name="snapToGrid">Snap modification to grid.</param>
		public override void PreviewModification( DrawingContext dc, Modification modification, double zoom, Boolean snapToGrid )
		{
			var trimmingModification = modification as ImageTrimmingModification;
			if ( trimmingModification != null &&
				 trimmingModification.Source.ID == Element.ID )
			{
				// Calculate image rectangle untrimmed
				Rect imageRect = ImageElement.UntrimRectangle( new Rect( _ImageElement.Transform.Location.AsMm, (Vector)_ImageElement.Transform.Size.AsMm ), _ImageElement.TrimmingRect, false, false );

				Vector sizeDelta = default( Vector );

				switch ( ( (ImageTrimmingModificationPoint)trimmingModification.ModificationPoint ).Type )
				{
					case DefaultModificationPointType.Top:
						sizeDelta = new Vector( 0, Math.Max( trimmingModification.LocationDelta.Y, -_ImageElement.TrimmingRect.Top * imageRect.Size.Height ) );
						break;
					case DefaultModificationPointType.Bottom:
						sizeDelta = new Vector( 0, Math.Min( trimmingModification.LocationDelta.Y, ( 1 - _ImageElement.TrimmingRect.Bottom ) * imageRect.Size.Height ) );
						break;
					case DefaultModificationPointType.Left:
						sizeDelta = new Vector( Math.Max( trimmingModification.LocationDelta.X, -_ImageElement.TrimmingRect.Left * imageRect.Size.Width ), 0 );
						break;
					case DefaultModificationPointType.Right:
						sizeDelta = new Vector( Math.Min( trimmingModification.LocationDelta.X, ( 1 - _ImageElement.TrimmingRect.Right ) * imageRect.Size.Width ), 0 );
						break;
				}

				SimpleModification mod = CalculateModification( new DefaultModification( trimmingModification.ModificationPoint, trimmingModification.Context, DefaultModificationType.Size, sizeDelta ) );

				// Dividing by zoom keeps the pen width constant on screen at every zoom level.
				var pen = new Pen( ModificationHelper.ModificationPreviewPen.Brush, ModificationHelper.ModificationPreviewPen.Thickness / zoom );
				// 150/255 is about 59 % opacity, so the image stays partly visible under the
				// preview.
				var brush = new SolidColorBrush( Colors.White ) { Opacity = 150 / 255.0 };

				ElementTransform trans = new ElementTransform( Element.Transform );
				if ( Element.Transform.IsTransformEnabled( AllowedTransformation.Size ) )
				{
					trans.Size = new UnitSize( (Vector)trans.Size.AsMm + mod.SizeDelta, PageUnit.Mm );
				}
				trans.Location += Element.Transform.IsTransformEnabled( AllowedTransformation.Location ) ? new UnitPoint( mod.LocationDelta, PageUnit.Mm ) : UnitPoint.Zero;

				var unRot = new TransformGroup();
				// The preview is drawn with the same transform CalculateModifiedElementTransform
				// would produce, so the preview matches the result.
				unRot.Children.Add( trans.ToMatrix( Element.GetCenterPoint( trans.Size ).AsMm, true ) );
				if ( Element.Parent != null )
				{
					unRot.Children.Add( Element.Parent.GlobalRenderTransform );
				}

				// Draw with temporary transformation added
				dc.PushTransform( unRot );
				dc.DrawGeometry( brush, pen, Element.CalculateElementPath( trans.Size ) );
				dc.Pop();
			}
			else
			{
				var imageModification = modification as ImageModification;
				if ( imageModification != null &&
				     Equals( _ImageElement, imageModification.Source ) )
				{
					// Draw relocated connection point with an ellipsis pseudo-point

					// Calculate image rectangle
					var imageRect = new Rect( _ImageElement.Transform.Size.AsMm );

					Point movedPoint = imageModification.ModificationPoint.Location.AsMm + imageModification.LocationDelta;

					// We don't want the connection point to leave the image
					movedPoint.X = Math.Min( Math.Max( movedPoint.X, imageRect.Left ), imageRect.Right );
					movedPoint.Y = Math.Min( Math.Max( movedPoint.Y, imageRect.Top ), imageRect.Bottom );

					// Transform into global location
					UnitPoint unitPointGlob = _ImageElement.Element2Global( new UnitPoint( movedPoint, PageUnit.Mm ), false );
					System.Windows.Point globalLocationInMm = unitPointGlob.AsMm;
					// The grip size is halved because DrawEllipse expects radii, and divided by
					// zoom so the marker keeps its size on screen.
					Size halfSize = (Size)( (Vector)imageModification.ModificationPoint.ModifyPointGripSize.AsMm / zoom / 2.0 );
					dc.DrawEllipse( Brushes.Lime, null, globalLocationInMm, halfSize.Width, halfSize.Height );
				}
				else
				{
					base.PreviewModification( dc, modification, zoom, snapToGrid );
				}
			}
		}

		/// <summary>
		/// Applies a <see cref="Modification"/> to be transformed.
		/// </summary>
		/// <param name="modification">Modification. Not nullable.</param>
		/// <param name="snapToGrid">A value that specifies whether the modification position should snap to grid at the end of the modification; otherwise false.</param>
		public override void PerformModification( Modification modification, bool snapToGrid )
		{
			var trimmingModification = modification as ImageTrimmingModification;
			if ( trimmingModification != null )
			{
				// A trimming modification is never passed to the base class.
				// ApplyTrimmingModification itself ignores it when it comes from another element.
				ApplyTrimmingModification( trimmingModification );
			}
			else
			{
				var imageModification = modification as ImageModification;
				if ( imageModification != null &&
				     Equals( _ImageElement, imageModification.Source ) )
				{
					ApplyImageModification( imageModification );
				}
				else
				{
					base.PerformModification( modification, snapToGrid );
				}
			}
		}

		/// <summary>
		/// Applies the image modification.
		/// </summary>
		/// <param name="imageModification">The image modification.</param>
		private void ApplyImageModification( ImageModification imageModification )
		{
			var connetcionPoint = (ImageModificationPoint)imageModification.ModificationPoint;

			// Calculate image rectangle
			var imageRect = new Rect( _ImageElement.Transform.Size.AsMm );

			Point movedPoint = imageModification.ModificationPoint.Location.AsMm + imageModification.LocationDelta;

			// We don't want the connection point to leave the image
			movedPoint.X = Math.Min( Math.Max( movedPoint.X, imageRect.Left ), imageRect.Right );
			movedPoint.Y = Math.Min( Math.Max( movedPoint.Y, imageRect.Top ), imageRect.Bottom );

			// Substract connection point offset
			movedPoint -= (Vector)( _ImageElement.SelritraLocation - _ImageElement.Transform.Location ).AsMm;

			// Transform into image coordinates
			movedPoint = new Point( movedPoint.X / _ImageElement.SelritraSize.Width.AsMm, movedPoint.Y / _ImageElement.SelritraSize.Height.AsMm );

			// Move connection point
			_ImageElement.ConnectionPoints.Add( new ImageConnectionPoint( movedPoint, connetcionPoint.ConnectionPointID ) );
		}

		/// <summary>
		/// Applies the trimming modification.
		/// </summary>
		/// <param name="trimmingModification"> The trimming modification. </param>
		private void ApplyTrimmingModification( ImageTrimmingModification trimmingModification )
		{
			if ( trimmingModification.Source.ID != Element.ID )
			{
				return;
			}

			// Calculate image rectangle untrimmed
			var imageRectTrimmed = new Rect( _ImageElement.Transform.Location.AsMm, (Vector)_ImageElement.Transform.Size.AsMm );
			var imageRect = ImageElement.UntrimRectangle( imageRectTrimmed, _ImageElement.TrimmingRect, false, false );

			// Limit to image bounds
			Vector sizeDelta = default( Vector );

			switch ( ( (ImageTrimmingModificationPoint)trimmingModification.ModificationPoint ).Type )
			{
				case DefaultModificationPointType.Top:
					sizeDelta = new Vector( 0, Math.Max( trimmingModification.LocationDelta.Y, -_ImageElement.TrimmingRect.Top * imageRect.Size.Height ) );
					break;
				case DefaultModificationPointType.Bottom:
					sizeDelta = new Vector( 0, Math.Min( trimmingModification.LocationDelta.Y, ( 1 - _ImageElement.TrimmingRect.Bottom ) * imageRect.Size.Height ) );
					break;
				case DefaultModificationPointType.Left:
					sizeDelta = new Vector( Math.Max( trimmingModification.LocationDelta.X, -_ImageElement.TrimmingRect.Left * imageRect.Size.Width ), 0 );
					break;
				case DefaultModificationPointType.Right:
					sizeDelta = new Vector( Math.Min( trimmingModification.LocationDelta.X, ( 1 - _ImageElement.TrimmingRect.Right ) * imageRect.Size.Width ), 0 );
					break;
			}

			SimpleModification mod = CalculateModification( new DefaultModification( trimmingModification.ModificationPoint, trimmingModification.Context, DefaultModificationType.Size, sizeDelta ) );

			// Calculate new size limited to the original image's border lines
			Rect newRectUntrimmed = imageRectTrimmed;

			switch ( ( (ImageTrimmingModificationPoint)trimmingModification.ModificationPoint ).Type )
			{
				case DefaultModificationPointType.Top:
				case DefaultModificationPointType.Left:
					// For a top or left edge the origin moves opposite to the size change, so the
					// bottom or right edge stays fixed.
					newRectUntrimmed = new Rect( _ImageElement.Transform.Location.AsMm - mod.SizeDelta, (Vector)_ImageElement.Transform.Size.AsMm + mod.SizeDelta );
					break;
				case DefaultModificationPointType.Bottom:
				case DefaultModificationPointType.Right:
					newRectUntrimmed = new Rect( _ImageElement.Transform.Location.AsMm, (Vector)_ImageElement.Transform.Size.AsMm + mod.SizeDelta );
					break;
			}

			// The new trimming rect is stored as a fraction of the untrimmed image. For example, a
			// 10 mm offset in a 100 mm image gives X = 0.1.
			var newTrimmingRect = new Rect( ( newRectUntrimmed.X - imageRect.X ) / imageRect.Width,
				( newRectUntrimmed.Y - imageRect.Y ) / imageRect.Height,
				newRectUntrimmed.Width / imageRect.Width,
				newRectUntrimmed.Height / imageRect.Height );

			// Limit such that the trimming rectangle remains completely inside the underlying image
			newTrimmingRect = ImageElement.ValidateTrimmingRect( newTrimmingRect );

			// The trimming rect is set before the transform, so both describe the same visible
			// area once the resize below is applied.
			_ImageElement.TrimmingRect = newTrimmingRect;

			// Resize the element
			var size = new UnitSize( (Vector)Element.Transform.Size.AsMm + mod.SizeDelta, PageUnit.Mm );
			var location = Element.Transform.Location + new UnitPoint( mod.LocationDelta, PageUnit.Mm );

			Element.Transform.Size = size;
			Element.Transform.Location = location;
		}

		/// <summary>
		/// Returns a new instance of <see cref="Modification"/> that
		/// modifies the element by the given modification point and amount.
		/// </summary>
		/// <remarks>
		/// Implement this method to create a custom-typed modification.
		/// </remarks>
		/// <param name="point">Modification point. Not nullable.</param>
		/// <param name="context">All elements that are modified with the new modification instance. Not nullable.</param>
		/// <param name="locationDelta">Location delta.</param>
		/// <param name="zoom"> Current zoom </param>
		public override Modification CreateModification( ModificationPoint point, Element[] context, Vector locationDelta, double zoom )
		{
			// Check type
			var imageModificationPoint = point as ImageModificationPoint;
			if ( imageModificationPoint != null )
			{
				// Connection points have their own modification type
				return new ImageModification( imageModificationPoint, context, locationDelta );
			}

			var imageTrimmingModificationPoint = point as ImageTrimmingModificationPoint;
			if ( imageTrimmingModificationPoint != null )
			{
				return imageTrimmingModificationPoint.CreateModification( locationDelta, context );
			}

			return base.CreateModification( point, context, locationDelta, zoom );
		}
	}
}
