/*
 * Edits a BrushStyle property, possibly across several selected objects at once, inside a property
 * grid. The constructor builds four sub-editors (two colors, rotation, origin), each wired to a
 * connector that reads from Model.Values and writes back through UpdateBrushStyle, which rebuilds
 * every style in the selection. Colors are shown with the style's opacity folded into their alpha
 * channel, and gradient styles written back carry opacity 1.0. RefreshRequested rebuilds the
 * preview, CommandsRequested adds clipboard copy and paste, and FilteringRequested matches only
 * the editors that apply to the current brush type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	#region BrushStylePropertyViewModel

	public class BrushStylePropertyViewModel : PropertyViewModelBase<BrushStyle>, IPreviewable
	{
		public BrushStylePropertyViewModel( IPropertyConnector<BrushStyle> model, IPropertyMetadata metadata = null )
			: base( model, metadata )
		{
			// Reading merges opacity into alpha, so the editor shows one effective color per
			// style; writing sends only the first color, leaving every other part of each style as
			// it is.
			ColorPropertyViewModel firstColorModel = new ColorPropertyViewModel( new UniversalPropertyConnector<Color, BrushStyle>( _ => Model.Values.Select( brushStyle => MergeOpacity( brushStyle.FirstColor, brushStyle.Opacity ) ), ( _, value ) => UpdateBrushStyle( firstColor: value ), Model ) );

			ColorPropertyViewModel secondColorModel = new ColorPropertyViewModel( new UniversalPropertyConnector<Color, BrushStyle>( _ => Model.Values.Select( brushStyle => MergeOpacity( brushStyle.SecondColor, brushStyle.Opacity ) ), ( _, value ) => UpdateBrushStyle( secondColor: value ), Model ) );

			// The connector exposes two named values, and any name other than "X" reads the Y
			// coordinate. A write passes just the named coordinate and leaves the other null, so
			// UpdateBrushStyle keeps each style's existing value for it.
			NumericValueListPropertyViewModel originModel = new NumericValueListPropertyViewModel( new SpecializedPropertyConnector<BrushStyle, double>( Model, new[] { "X", "Y" }, ( connector, name ) => name != "X" ? Model.Values.Select( brushStyle => brushStyle.Origin.Y ) : Model.Values.Select( brushStyle => brushStyle.Origin.X ), ( connector, name, value ) => UpdateBrushStyle( originX: name == "X" ? value : null, originY: name == "Y" ? value : null ) ), OriginPropertyMetadata );

			NumericValuePropertyViewModel rotationModel = new NumericValuePropertyViewModel( new UniversalPropertyConnector<double, BrushStyle>( _ => Model.Values.Select( brushStyle => brushStyle.Rotation ), ( _, value ) => UpdateBrushStyle( rotation: value ), Model ), AnglePropertyMetadata );

			FirstColorEditor = new EditorViewModel( firstColorModel, ResourceHelper.Get<BrushStyle>( "Prop.FirstColor" ), ResourceHelper.Get<BrushStyle>( "FirstColor" ) );

			SecondColorEditor = new EditorViewModel( secondColorModel, ResourceHelper.Get<BrushStyle>( "Prop.SecondColor" ), ResourceHelper.Get<BrushStyle>( "SecondColor" ) );

			RotationEditor = new EditorViewModel( rotationModel, ResourceHelper.Get<BrushStyle>( "Prop.Rotation" ), ResourceHelper.Get<BrushStyle>( "Rotation" ) );

			OriginEditor = new EditorViewModel( originModel, ResourceHelper.Get<BrushStyle>( "Prop.Origin" ), ResourceHelper.Get<BrushStyle>( "Origin" ) );

			Refresh();
		}

		public BrushType BrushType
		{
			get => Model.Value.Type;
			set
			{
				// Returning early on an unchanged type avoids rebuilding every value and raising a
				// needless change notification.
				if ( BrushType == value )
				{
					return;
				}

				// Changing the type rebuilds each style through the matching branch of
				// UpdateBrushStyle, e.g. switching to Solid keeps only the first color.
				UpdateBrushStyle( type: value );
				RaisePropertyChanged();
			}
		}

		public EditorViewModel FirstColorEditor { get; }

		public EditorViewModel RotationEditor { get; }

		public EditorViewModel OriginEditor { get; }

		public EditorViewModel SecondColorEditor { get; }

		#region Overrides

		protected override void RefreshRequested()
		{
			// HasDifferentValues is true when the selection holds more than one distinct style;
			// the preview then shows a placeholder instead of a brush.
			HasDifferentValues = !CompareHelper.HasOneDistinctValue( Model.Values, out BrushStyle value );

			Preview = HasDifferentValues
				? ( IPreviewModel ) new DifferentValuesPreviewModel()
				: new BrushStylePreviewModel( value );

			RaisePropertyChanged( nameof( Preview ) );
		}

		private bool CanCopy( bool performExecute )
		{
			// Copying is offered only when all selected values agree, so Model.Value stands for
			// the whole selection.
			bool isAllowed = !HasDifferentValues;
			if ( isAllowed && performExecute )
			{
				SerializableClipboardHelper.Store( Model.Value );
			}

			return isAllowed;
		}

		private bool CanPaste( bool performExecute )
		{
			// Paste accepts either a full brush style or a bare color. A stored brush style
			// replaces the value outright; a color alone becomes a solid brush. The method returns
			// true even when neither could be read.
			bool isAllowed = SerializableClipboardHelper.HasDataForFormats( SerializableClipboardHelper.Formats.Color, SerializableClipboardHelper.Formats.BrushStyle );
			if ( !isAllowed || !performExecute )
			{
				return isAllowed;
			}

			BrushStyle brushStyle = SerializableClipboardHelper.GetBrushStyle();
			if ( brushStyle != null )
			{
				Model.Value = brushStyle;
			}
			else
			{
				Color? color = SerializableClipboardHelper.GetColor();
				if ( color.HasValue )
				{
					UpdateBrushStyle( type: BrushType.Solid, firstColor: color );
				}
			}

			return true;
		}

		protected override void CommandsRequested( IList<CommandInfo> commands )
		{
			commands.Add( new CommandInfo( CommandInfo.Rules.Copy, CanCopy ) );
			commands.Add( new CommandInfo( CommandInfo.Rules.Paste, CanPaste ) );
		}

		protected override bool FilteringRequested( string filter )
		{
			// Rotation counts only for linear gradients and origin only for radial ones, matching
			// which editors apply to each type.
			return CheckForFilter( filter, FirstColorEditor, SecondColorEditor, Preview ) ||
				( BrushType == BrushType.LinearGradient && CheckForFilter( filter, RotationEditor ) ) ||
				( BrushType == BrushType.RadialGradient && CheckForFilter( filter, OriginEditor ) );
		}

		#endregion

		#region Helpers

		private static Color MergeOpacity( Color color, double opacity )
		{
			// Alpha is scaled and truncated, e.g. A = 255 with opacity 0.3 gives 76.5, stored as
			// 76.
			color.A = ( byte )( color.A * opacity );

			return color;
		}

		private void UpdateBrushStyle( BrushType? type = null, Color? firstColor = null, Color? secondColor = null, double? originX = null, double? originY = null, double? rotation = null )
		{
			// Null arguments keep each style's own current value. Gradient branches bake opacity
			// into both colors and pass 1.0, so opacity is not applied twice on later reads. Any
			// other type builds a style from the first color alone.
			Model.Values = Model.Values.Select( brushStyle =>
			{
				switch ( type ?? brushStyle.Type )
				{
					case BrushType.LinearGradient:
						return new BrushStyle( firstColor ?? MergeOpacity( brushStyle.FirstColor, brushStyle.Opacity ), secondColor ?? MergeOpacity( brushStyle.SecondColor, brushStyle.Opacity ), rotation ?? brushStyle.Rotation, 1.0 );

					case BrushType.RadialGradient:
						return new BrushStyle( firstColor ?? MergeOpacity( brushStyle.FirstColor, brushStyle.Opacity ), secondColor ?? MergeOpacity( brushStyle.SecondColor, brushStyle.Opacity ), new Point( originX ?? brushStyle.Origin.X, originY ?? brushStyle.Origin.Y ), 1.0 );

					default:
						return new BrushStyle( firstColor ?? brushStyle.FirstColor );
				}
			} );
		}

		#endregion

		/// <summary>
		/// Set only in RefreshRequested, which raises the change notification for it.
		/// </summary>
		public IPreviewModel Preview { get; private set; }

		#region Static members

		/// <summary>
		/// Origin is stored as a fraction from 0 to 1 and shown scaled by 100, so 0.25 displays as
		/// 25 %.
		/// </summary>
		private static readonly NumericPropertyMetadataAttribute OriginPropertyMetadata = new NumericPropertyMetadataAttribute { Format = @"0 \%", Factor = 100, Step = 0.1, MinValue = 0, MaxValue = 1, ColumnCount = 2, ResourceType = typeof( BrushStyle ) };
		/// <summary>
		/// Rotation is edited in degrees from 0 to 359, in steps of 10.
		/// </summary>
		private static readonly NumericPropertyMetadataAttribute AnglePropertyMetadata = new NumericPropertyMetadataAttribute { Format = @"0 \°", Step = 10, MinValue = 0, MaxValue = 359, ResourceType = typeof( BrushStyle ) };

		#endregion
	}

	#endregion
}
