// Stand-in for the outside data set types of the mesh model library: the value lists of a CAD model part as selectable
// data sets with statistics and colour scales (MeshModelDataSet, DataSetSelection) and the interfaces that supply
// colour scales, names and statistics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.MeshModel;

namespace Zenlelio.WELVIREL.PiWeb.MeshModel
{
	public interface IColorScaleProvider
	{
		bool CanProvide( MeshModelDataSet dataSet );

		ColorScale Provide( MeshModelDataSet dataSet );
	}

	public interface INameProvider
	{
		string GetNameForValueList( MeshValueList valueList );
	}

	/// <summary>
	/// Count, mean, standard deviation (Sigma), minimum and maximum of the valid values of a value list.
	/// </summary>
	public sealed class MeshValueStatistics
	{
		public MeshValueStatistics( IEnumerable<float> values )
		{
			var list = ( values ?? Enumerable.Empty<float>() ).Where( v => !float.IsNaN( v ) ).ToArray();
			Count = list.Length;
			if( Count == 0 )
				return;
			Mean = list.Average();
			Minimum = list.Min();
			Maximum = list.Max();
			Sigma = Count > 1 ? Math.Sqrt( list.Sum( v => ( v - Mean ) * ( v - Mean ) ) / ( Count - 1 ) ) : 0;
		}

		public int Count { get; }
		public double Mean { get; }
		public double Sigma { get; }
		public double Minimum { get; }
		public double Maximum { get; }
	}

	/// <summary>
	/// One value list of a part, with its position among the lists of its data type.
	/// </summary>
	public sealed class MeshModelDataSet
	{
		private MeshValueStatistics _Statistics;

		public MeshModelDataSet( MeshValueList data, int index, string name, ColorScale colorScale )
		{
			Data = data ?? throw new ArgumentNullException( nameof( data ) );
			Index = index;
			Name = name ?? "";
			ColorScale = colorScale ?? data.Entry.ColorScale;
		}

		public MeshValueList Data { get; }

		public string DataType => Data.Entry.DataType;

		public int Index { get; }

		public string Name { get; }

		public ColorScale ColorScale { get; internal set; }

		public MeshValueStatistics Statistics => _Statistics ?? ( _Statistics = new MeshValueStatistics( Data.ValidValues ) );
	}

	/// <summary>
	/// Descriptions of the well-known value data types.
	/// </summary>
	public static class WellKnownDataTypes
	{
		/// <summary>
		/// The description of a data type; no translations ship with this stand-in, so it is the data type itself.
		/// </summary>
		public static string GetDescription( string dataType ) => dataType ?? "";
	}
}

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public interface ICadStatisticsCalculator
	{
		Task CalculateAsync( double tolerance = 1.0, params string[] dataTypes );
	}

	/// <summary>
	/// The data sets of a part and the one that is selected.
	/// </summary>
	public class DataSetSelection
	{
		private readonly List<MeshModelDataSet> _DataSets = new List<MeshModelDataSet>();
		private MeshModelDataSet _SelectedDataSet;

		public DataSetSelection( MeshModelPart part, IColorScaleProvider colorScaleProvider, INameProvider nameProvider, int selectedIndex = 0 )
		{
			Part = part ?? throw new ArgumentNullException( nameof( part ) );
			foreach( var group in part.MeshValues.GroupBy( v => v.Entry.DataType ) )
			{
				var index = 0;
				foreach( var list in group )
				{
					var dataSet = new MeshModelDataSet( list, index++, nameProvider?.GetNameForValueList( list ), null );
					if( colorScaleProvider != null && colorScaleProvider.CanProvide( dataSet ) )
						dataSet.ColorScale = colorScaleProvider.Provide( dataSet );
					_DataSets.Add( dataSet );
				}
			}

			SelectedIndex = selectedIndex;
		}

		public event EventHandler SelectionChanged;

		public MeshModelPart Part { get; }

		public IReadOnlyList<MeshModelDataSet> DataSets => _DataSets;

		/// <summary>
		/// The index within the data type used when the type is selected.
		/// </summary>
		public int SelectedIndex { get; set; }

		public MeshModelDataSet SelectedDataSet
		{
			get => _SelectedDataSet;
			set
			{
				if( ReferenceEquals( _SelectedDataSet, value ) )
					return;
				_SelectedDataSet = value;
				SelectionChanged?.Invoke( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// The data type of the selected data set; setting it selects the data set of that type at SelectedIndex (or the
		/// first one).
		/// </summary>
		public string SelectedDataType
		{
			get => SelectedDataSet?.DataType;
			set
			{
				var ofType = _DataSets.Where( d => string.Equals( d.DataType, value, StringComparison.OrdinalIgnoreCase ) ).ToArray();
				SelectedDataSet = ofType.FirstOrDefault( d => d.Index == SelectedIndex ) ?? ofType.FirstOrDefault();
			}
		}

		public bool HasDataType( string dataType ) => _DataSets.Any( d => string.Equals( d.DataType, dataType, StringComparison.OrdinalIgnoreCase ) );

		public bool HasAnyDeviation => HasDataType( MeshValueEntry.DeviationDataType );

		public MeshModelDataSet GetDataSet( string dataType ) => _DataSets.FirstOrDefault( d => string.Equals( d.DataType, dataType, StringComparison.OrdinalIgnoreCase ) && d.Index == SelectedIndex ) ?? _DataSets.FirstOrDefault( d => string.Equals( d.DataType, dataType, StringComparison.OrdinalIgnoreCase ) );
	}
}
