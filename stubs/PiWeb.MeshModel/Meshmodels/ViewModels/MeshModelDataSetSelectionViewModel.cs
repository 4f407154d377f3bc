// Stand-in for the outside view models of the data set selection and statistics tooltip of a CAD deviation view
// (Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zenlelio.DortaRa.SimpleX.Extensions;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels
{
	public class MeshModelDataSetViewModel : ViewModelBase<MeshModelDataSet>
	{
		public MeshModelDataSetViewModel( MeshModelDataSet model ) : base( model )
		{
		}

		public string DisplayName => string.IsNullOrEmpty( Model.Name ) ? WellKnownDataTypes.GetDescription( Model.DataType ) : Model.Name;
	}

	public class MeshModelDataSetSelectionViewModel : ViewModelBase
	{
		private readonly DataSetSelection _Selection;
		private readonly ICadStatisticsCalculator _Calculator;
		private MeshModelDataSetViewModel _SelectedDataSetViewModel;
		private double _StatisticsTolerance;
		private bool _IsTooltipActive;

		public MeshModelDataSetSelectionViewModel( DataSetSelection selection, ICadStatisticsCalculator calculator, MeshModelRepository repository, SceneViewModel sceneViewModel, double statisticsTolerance, IMessenger messenger ) : base( messenger )
		{
			_Selection = selection ?? throw new ArgumentNullException( nameof( selection ) );
			_Calculator = calculator;
			Repository = repository;
			SceneViewModel = sceneViewModel;
			_StatisticsTolerance = statisticsTolerance;
			DataSetViewModels = selection.DataSets.Select( d => new MeshModelDataSetViewModel( d ) ).ToArray();
			_SelectedDataSetViewModel = DataSetViewModels.FirstOrDefault( v => ReferenceEquals( v.Model, selection.SelectedDataSet ) );
			_Selection.SelectionChanged += SelectionOnSelectionChanged;
		}

		public MeshModelRepository Repository { get; }

		public SceneViewModel SceneViewModel { get; }

		public IReadOnlyList<MeshModelDataSetViewModel> DataSetViewModels { get; }

		public MeshModelDataSetViewModel SelectedDataSetViewModel
		{
			get => _SelectedDataSetViewModel;
			set
			{
				if( Set( ref _SelectedDataSetViewModel, value ) && value != null )
					_Selection.SelectedDataSet = value.Model;
			}
		}

		/// <summary>
		/// The tolerance the statistics (Cm, Cmk) are calculated for.
		/// </summary>
		public double StatisticsTolerance
		{
			get => _StatisticsTolerance;
			set => Set( ref _StatisticsTolerance, value );
		}

		public bool IsTooltipActive
		{
			get => _IsTooltipActive;
			set => Set( ref _IsTooltipActive, value );
		}

		public void SelectDataSet( MeshModelDataSet dataSet )
		{
			SelectedDataSetViewModel = DataSetViewModels.FirstOrDefault( v => ReferenceEquals( v.Model, dataSet ) );
		}

		/// <summary>
		/// Calculates the statistics data sets for the current tolerance.
		/// </summary>
		public Task CalculateStatisticsAsync() => _Calculator?.CalculateAsync( StatisticsTolerance ) ?? Task.FromResult( 0 );

		private void SelectionOnSelectionChanged( object sender, EventArgs e )
		{
			var selected = DataSetViewModels.FirstOrDefault( v => ReferenceEquals( v.Model, _Selection.SelectedDataSet ) );
			Set( ref _SelectedDataSetViewModel, selected, nameof( SelectedDataSetViewModel ) );
		}

		public override void Cleanup()
		{
			_Selection.SelectionChanged -= SelectionOnSelectionChanged;
			base.Cleanup();
		}
	}

	/// <summary>
	/// Shows the value of the selected data set at the mouse position. Plain stand-in: without a renderer there is no
	/// picking; it keeps its settings.
	/// </summary>
	public class MeshModelStatisticsTooltipViewModel : ViewModelBase, IDisposable
	{
		private bool _IsActive;

		public MeshModelStatisticsTooltipViewModel( DataSetSelection selection, MeshModelRepository repository, SceneViewModel sceneViewModel, Func<double, string, (double, string)> displayValueHandler )
		{
			Selection = selection ?? throw new ArgumentNullException( nameof( selection ) );
			Repository = repository;
			SceneViewModel = sceneViewModel;
			DisplayValueHandler = displayValueHandler;
		}

		public DataSetSelection Selection { get; }

		public MeshModelRepository Repository { get; }

		public SceneViewModel SceneViewModel { get; }

		/// <summary>
		/// Turns a value and its unit into the displayed value and unit.
		/// </summary>
		public Func<double, string, (double, string)> DisplayValueHandler { get; }

		public bool IsActive
		{
			get => _IsActive;
			set => Set( ref _IsActive, value );
		}

		public void Dispose()
		{
			IsActive = false;
		}
	}
}
