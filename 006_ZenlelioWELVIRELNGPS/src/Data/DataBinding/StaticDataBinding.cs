/*
 * Create takes a snapshot of an element's data binding: its data names, AMS id, plot data filters,
 * measurement comparer and multi-characteristic type. ApplyTo then writes a new DataBinding built
 * from that snapshot onto another element. Plot data filters of the characteristic type are not
 * carried over.
 */
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Comparer.Measurement;
using Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
    public class StaticDataBinding
    {
        readonly AmsID _AmsID;
        readonly IPlotDataFilter[] _PlotDataFilters;
        readonly MeasurementComparer _MeasurementComparer;
        readonly DataName[] _DataNames;
        readonly MultiCharacteristicType _MultiType;

        StaticDataBinding(DataName[] dataNames, AmsID amsID, IPlotDataFilter[] plotDataFilters, MeasurementComparer measurementComparer, MultiCharacteristicType multiType)
        {
            _DataNames = dataNames;
            _AmsID = amsID;
            _PlotDataFilters = plotDataFilters;
            _MeasurementComparer = measurementComparer;
            _MultiType = multiType;
        }

        public static StaticDataBinding Create(IDataBindingSource from, IDataBindingService dataBindingService)
        {
            var dataBindingSource = from.GetResultingDataNameSource();
            var ambientDataBindingSource = from.GetAmbientDataNameSource();
            var amsId = from.DataBinding.AmsID;
            var plotDataFilters = from.GetPlotDataFilters().Where(f => f.FilterType != PlotDataFilterType.Characteristic).ToArray();
            var measurementCOmparer = from.GetMeasurementComparer();

            // If the only ambient source is the resulting source itself, its checked data names
            // and multi type are copied directly. Otherwise the data binding service resolves the
            // entities, each resolved path becomes a data name, and the multi type is
            // SelectedOnly.
            if (ambientDataBindingSource.Count == 1 && ReferenceEquals(dataBindingSource, ambientDataBindingSource.First()))
            {
                return new StaticDataBinding(dataBindingSource.DataBinding.CheckedDataNames.ToArray(), amsId, plotDataFilters, measurementCOmparer, dataBindingSource.DataBinding.MultiType);
            }

            return new StaticDataBinding(dataBindingService.GetEntities(from, false).Select(entity => new DataName(entity.Path)).ToArray(), amsId, plotDataFilters, measurementCOmparer, MultiCharacteristicType.SelectedOnly);
        }

        public void ApplyTo(Zenlelio.WELVIREL.NGPS.Element.Element to)
        {
            // Each call creates a new DataBinding, but all such bindings share the same filter
            // array, data names and comparer instance.
            to.DataBinding = new DataBinding(_DataNames)
            {
                AmsID = _AmsID,
                MultiType = _MultiType,
                PlotDataFilters = _PlotDataFilters,
                MeasurementComparer = _MeasurementComparer
            };
        }
    }
}
