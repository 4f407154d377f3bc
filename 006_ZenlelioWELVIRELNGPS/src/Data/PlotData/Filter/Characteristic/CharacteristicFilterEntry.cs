/*
 * Abstract base for filters that decide, one characteristic at a time, whether that characteristic
 * passes, given a collection of measurement views. Subclasses implement IsValid and GetName, and
 * they call GetMeasurements to narrow the collection according to DataSource, which defaults to
 * all fetched measurements. Equality and hashing combine the runtime type with DataSource.
 * Serialization writes and reads only the DataSource element, and subclasses extend it by calling
 * the base first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Characteristic
{
  public abstract class CharacteristicFilterEntry : IPlotDataFilter
  {
    public abstract bool IsValid(IMeasurementViewCollection measurementViewCollection,
      IInspectionPlanEntity characteristic);

    public abstract string GetName();

    protected CharacteristicFilterEntry()
    {
      this.DataSource = DataSourceType.AllFetchedMeasurements;
    }

    public DataSourceType DataSource { get; set; }

    protected IEnumerable<IMeasurementView> GetMeasurements(IMeasurementViewCollection measurementViewCollection)
    {
      IEnumerable<IMeasurementView> measurements = null;
      // A null or empty collection yields an empty array, so Last() below is never called on an
      // empty collection.
      if (measurementViewCollection == null || measurementViewCollection.Count <= 0)
      {
        return new IMeasurementView[0];
      }

      switch (this.DataSource)
      {
        case DataSourceType.AllFetchedMeasurements:
          measurements = measurementViewCollection;
          break;
        // Only the final element of the collection is used, wrapped in a one-element array.
        case DataSourceType.LastMeasurement:
          measurements = new[] {measurementViewCollection.Last()};
          break;
      }

      // A DataSource value that the switch does not handle leaves measurements null, which falls
      // back to an empty sequence.
      return measurements ?? new IMeasurementView[0];
    }

    public override bool Equals(object obj)
    {
      var other = obj as CharacteristicFilterEntry;
      // Because GetType is compared, two different subclasses with the same DataSource are
      // unequal.
      return other != null && this.GetType() == other.GetType() && other.DataSource == this.DataSource;
    }

    public override int GetHashCode()
    {
      return this.GetType().GetHashCode() ^ this.DataSource.GetHashCode();
    }

    public PlotDataFilterType FilterType
    {
      get { return PlotDataFilterType.Characteristic; }
    }

    public virtual void Serialize(IWritableNode node)
    {
      node.WriteEnumElement("DataSource", this.DataSource);
    }

    public virtual bool Deserialize(IReadableNode node)
    {
      // Returns true only when this node was consumed, so overrides can try the base first and
      // then handle their own element names.
      if (node.Name == "DataSource")
      {
        this.DataSource = node.ReadEnumElement<DataSourceType>();
        return true;
      }

      return false;
    }
  }
}
