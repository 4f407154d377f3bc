/*
 * Contract for a view model that groups special evaluation settings: assembly analysis, Cmm
 * export, audit grades, reference measurement selection and deviation display, together with a
 * grouping view model and the settings object behind them.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using GalaSoft.MvvmLight;
    using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using System.Windows.Input;

    /// <summary>
    /// Extends the MVVM Light ICleanup contract, so owners can call Cleanup once the view model is
    /// no longer used.
    /// </summary>
    public interface ISpecialEvaluationsViewModelBase : ICleanup
    {
        ICommand ClearAssemblyAnalysisCommand { get; }

        ICommand CmmExportCommand { get; }

        ICommand ConfigureAssemblyAnalysisCommand { get; }

        ICommand ConfigureAuditGradesCommand { get; }

        ICommand SelectReferenceMeasurementCommand { get; }

        bool CanOverrideSettings { get; }

        MeasurementGroupingViewModel GroupingViewModel { get; }

        bool HasReferenceMeasurementSelected { get; }

        bool IsAssemblyAnalysisDefined { get; }

        bool IsEnabled { get; }

        bool IsInheritingGrouping { get; }

        bool IsInheritingShowDeviations { get; }

        bool IsMeasurementAsDeviationEnabled { get; set; }

        ShowDeviationsMode SelectedDeviationsMode { get; set; }

        QdbSelectionControlSettings Settings { get; }

        string AssemblyAnalysisDescription { get; }

        bool IsAuditGradesEnabled { get; }
    }
}
