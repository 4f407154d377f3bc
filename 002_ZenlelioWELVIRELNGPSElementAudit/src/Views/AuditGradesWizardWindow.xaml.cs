using System;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.Views
{
	/// <summary>
	/// The audit grades wizard: fetches the measurements when shown, and hands the rows the user
	/// selects to the selection view model, which passes them on to the export and the report.
	/// </summary>
	public partial class AuditGradesWizardWindow : Window
	{
		public AuditGradesWizardWindow()
		{
			InitializeComponent();
			ModeComboBox.ItemsSource = Enum.GetValues(typeof(AuditGradesExcelExportType));
		}

		private void AuditGradesWizardWindow_OnLoaded(object sender, RoutedEventArgs e)
		{
			(DataContext as AuditGradesWizardViewModel)?.AuditMeasurementSelectionViewModel.InitializeCommand.Execute(null);
		}

		private void MeasurementsGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var selected = (DataContext as AuditGradesWizardViewModel)?.AuditMeasurementSelectionViewModel.SelectedMeasurements;
			if (selected == null)
			{
				return;
			}

			foreach (MeasurementViewModel measurement in e.RemovedItems)
			{
				selected.Remove(measurement);
			}

			foreach (MeasurementViewModel measurement in e.AddedItems)
			{
				selected.Add(measurement);
			}
		}
	}
}
