// Stand-in for the outside converter Zenlelio.WELVIREL.PiWeb.Formplot.Legacy.FileFormat.Converter: turns legacy form
// plot data into the current form plot model.
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.PiWeb.Formplot.Legacy.FileFormat
{
	public static class Converter
	{
		public static Formplot.FileFormat.Formplot InternalToFile( Characteristic characteristic )
		{
			if( characteristic == null )
				throw new ArgumentNullException( nameof( characteristic ) );

			var plot = Formplot.FileFormat.Formplot.Create( characteristic.FormplotType );
			plot.DefaultErrorScaling = characteristic.DefaultErrorScaling;
			plot.Properties.Set( ( characteristic.Properties ?? new CharacteristicPropertyList() ).Where( p => p?.Name != null ).Select( p => Formplot.FileFormat.Property.Create( p.Name, p.Value ?? "", p.Description ) ) );
			if( characteristic.LowerTolerance.HasValue || characteristic.UpperTolerance.HasValue )
				plot.Tolerance = new Tolerance( characteristic.LowerTolerance, characteristic.UpperTolerance );

			foreach( var segment in characteristic.Segments ?? new System.Collections.Generic.List<CharacteristicSegment>() )
			{
				var target = plot.AddNewSegment( segment.Name ?? "", segment.Type );
				foreach( var point in segment.Points ?? new System.Collections.Generic.List<CharacteristicPoint>() )
				{
					var newPoint = target.AddNewPoint();
					newPoint.State = (PointState)point.State;
					newPoint.SetValues( FormplotFile.ParseValues( point.Values ) );
				}
			}

			return plot;
		}
	}
}
