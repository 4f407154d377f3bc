/*
 * Builds tooltip entries that describe one defect: its position and size, and its own named
 * properties. Position and size can be shown either as a group of two lines or as a table with X,
 * Y and Z columns. Both forms take the three coordinates from CreateNumericValueList, so a line
 * and a table row carry the same labelled values. The string constants serve as entry keys, and
 * callers can use them to find these entries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Tooltips;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
	public static class DefectTooltipFactory
	{
		public const string DefectImage = "DefectImage";

		/// <summary>
		/// The bounds key identifies both the group and the table, so a caller gets one bounds
		/// entry whichever form it picks.
		/// </summary>
		public const string DefectBounds = "DefectBounds";
		public const string DefectPosition = "DefectPosition";
		public const string DefectSize = "DefectSize";

		public const string DefectProperties = "DefectProperties";

		/// <summary>
		/// The position line always comes before the size line. The decimals and formatter given
		/// here are passed on to both lines.
		/// </summary>
		public static ITooltipEntry CreateDefectBoundsGroup( DefectItem defect, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null )
		{
			return new TooltipGroup( DefectBounds, new[] { CreatePositionLine( defect, decimals, valueFormatter ), CreateSizeLine( defect, decimals, valueFormatter ) } );
		}

		/// <summary>
		/// The column names "X", "Y" and "Z" must match the value labels from
		/// CreateNumericValueList, because each row stores its cells under those labels.
		/// </summary>
		public static ITooltipEntry CreateDefectBoundsTable( DefectItem defect, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null )
		{
			var result = new TooltipTable( DefectBounds );
			result.AddColumn( new TooltipTableColumn( "X", "" ) );
			result.AddColumn( new TooltipTableColumn( "Y", "" ) );
			result.AddColumn( new TooltipTableColumn( "Z", "" ) );

			// Each row header comes from a resource lookup under "Position" or "Size", while the
			// row key is the constant.
			var positionRow = CreateRow( DefectPosition, ResourceHelper.Get( typeof( DefectTooltipFactory ), "Position" ), defect.Defect.Position, decimals, valueFormatter );
			var sizeRow = CreateRow( DefectSize, ResourceHelper.Get( typeof( DefectTooltipFactory ), "Size" ), defect.Defect.Size, decimals, valueFormatter );

			result.AddRow( positionRow );
			result.AddRow( sizeRow );

			return result;
		}

		public static TooltipLine CreatePositionLine( DefectItem defect, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null )
		{
			return CreateLine( DefectPosition, ResourceHelper.Get( typeof( DefectTooltipFactory ), "Position" ), defect.Defect.Position, decimals, valueFormatter );
		}

		public static TooltipLine CreateSizeLine( DefectItem defect, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null )
		{
			return CreateLine( DefectSize, ResourceHelper.Get( typeof( DefectTooltipFactory ), "Size" ), defect.Defect.Size, decimals, valueFormatter );
		}

		private static TooltipTableRow CreateRow( string key, string header, Vector vector, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null )
		{
			var result = new TooltipTableRow( key, header );
			// Each cell is stored under its value's label, so the X coordinate sits in the "X"
			// column.
			CreateNumericValueList( vector, decimals, valueFormatter ).ForEach( value => result.Add( value.Label, value ) );
			return result;
		}

		private static TooltipLine CreateLine( string key, string label, Vector vector, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null )
		{
			// The three coordinates are joined with a two-space separator, for example X, Y and Z
			// appear in one line.
			return new TooltipLine( key, label, CreateNumericValueList( vector, decimals, valueFormatter ) ) { Separator = "  " };
		}

		/// <summary>
		/// The list is filled right away. When no formatter is given, each of the three values gets
		/// its own new ExtendedNumericTooltipValueFormatter, and decimals is passed on unchanged.
		/// </summary>
		private static IEnumerable<NumericTooltipValue> CreateNumericValueList( Vector vector, int? decimals, ITooltipValueFormatter<NumericTooltipValue> valueFormatter = null )
		{
			return new List<NumericTooltipValue>
			{
				new NumericTooltipValue( "X", vector.X, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter() ),
				new NumericTooltipValue( "Y", vector.Y, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter() ),
				new NumericTooltipValue( "Z", vector.Z, decimals, valueFormatter ?? new ExtendedNumericTooltipValueFormatter() ),
			};
		}

		public static ITooltipEntry CreatePropertyGroup( DefectItem defect )
		{
			// Sorting by name gives a fixed line order. If any property has an unsupported value
			// type, CreatePropertyLine throws and no group is built.
			var tooltipLines = defect.Defect.Properties.OrderBy( p => p.Name )
				.Select( CreatePropertyLine )
				.ToList();

			return new TooltipGroup( DefectProperties, ResourceHelper.Get( typeof( DefectTooltipFactory ), "Properties" ), tooltipLines );
		}

		/// <summary>
		/// The property name is both the key and the label. Double and long values become numeric
		/// values with the extended formatter. A TimeSpan becomes literal text through ToString. A
		/// null value or any other type matches no case and throws NotSupportedException.
		/// </summary>
		private static TooltipLine CreatePropertyLine( PiWeb.Formplot.FileFormat.Property property )
		{
			switch ( property.Value )
			{
				case double doubleValue:
					return new TooltipLine( property.Name, property.Name, new NumericTooltipValue( doubleValue, new ExtendedNumericTooltipValueFormatter() ) );
				case long longValue:
					return new TooltipLine( property.Name, property.Name, new NumericTooltipValue( longValue, new ExtendedNumericTooltipValueFormatter() ) );
				case string stringValue:
					return new TooltipLine( property.Name, property.Name, new LiteralTooltipValue( stringValue ) );
				case DateTime dateTimeValue:
					return new TooltipLine( property.Name, property.Name, new DateTimeTooltipValue( dateTimeValue ) );
				case TimeSpan timeSpanValue:
					return new TooltipLine( property.Name, property.Name, new LiteralTooltipValue( timeSpanValue.ToString() ) );
				default:
					throw new NotSupportedException();
			}
		}
	}
}
