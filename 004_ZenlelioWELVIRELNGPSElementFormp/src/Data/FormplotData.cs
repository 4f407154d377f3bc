/*
 * Wraps file-format formplots in two levels: a FormplotItem carries one plot with a name, a fresh
 * Guid and optional inspection and measurement identifiers, and a FormplotData wraps one item. The
 * generic subclasses hide the base properties with typed ones. The protected abstract hooks return
 * that same object, so code holding only a base type reaches the same plot and item. An extension
 * method resolves an item's inspection entity through a lookup service.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Data {
  public abstract class FormplotData {
    protected abstract FormplotItem AbstractFormplot { get; }
    public FormplotItem Formplot => AbstractFormplot;
    /// <summary>
    /// Settable and separate from the item's MeasurementTime, which is fixed at construction; the
    /// two are not linked.
    /// </summary>
    public DateTime? MeasurementTime { get; set; }

    public override string ToString() {
      // Returns the wrapped item's name, which is an empty string when none was given.
      return Formplot.Name;
    }
  }

  public abstract class FormplotItem {
    protected FormplotItem( string name = "", Guid? inspectionUuid = null, Guid? measurementUuid = null, DateTime? measurementTime = null ) {
      // Each instance gets its own Guid, so two items over the same plot still differ.
      Guid = Guid.NewGuid();
      Name = name;
      InspectionUuid = inspectionUuid;
      MeasurementUuid = measurementUuid;
      MeasurementTime = measurementTime;
    }

    protected abstract Formplot AbstractData { get; }

    public Formplot Data => AbstractData;

    public string Name { get; set; }
    public Guid Guid { get; }

    public Guid? MeasurementUuid { get; }

    public Guid? InspectionUuid { get; }

    public DateTime? MeasurementTime { get; }
  }

  public class FormplotItem<TPlot, TPoint, TGeometry> : FormplotItem where TPlot : Formplot<TPoint, TGeometry>
                          where TPoint : Point<TPoint, TGeometry>, new()
                          where TGeometry : Geometry, new() {
    public FormplotItem( TPlot data, string name = "", Guid? inspectionUuid = null, Guid? measurementUuid = null,
      DateTime? measurementTime = null ) : base( name, inspectionUuid, measurementUuid, measurementTime ) {
      Data = data;
    }

    protected override Formplot AbstractData => Data;

    public new TPlot Data { get; }
  }

  public static class FormplotItemExtensions {
    public static IInspectionPlanEntity GetEntity( this FormplotItem data, IInspectionPlanLookupService inspectionPlanService ) {
      // Returns null when there is no inspection id or no service. Otherwise it returns whatever
      // the service returns for that id.
      if ( !data.InspectionUuid.HasValue || (inspectionPlanService == null) )
        return null;
      return inspectionPlanService.GetEntity( data.InspectionUuid.Value );
    }
  }

  public class GenericFormplotData<TPlot, TPoint, TGeometry> : FormplotData where TPlot : Formplot<TPoint, TGeometry>
                              where TPoint : Point<TPoint, TGeometry>, new()
                              where TGeometry : Geometry, new() {
    public GenericFormplotData( FormplotItem<TPlot, TPoint, TGeometry> formplot ) {
      // A null item throws, so Formplot and ToString can dereference it directly.
      Formplot = formplot ?? throw new ArgumentNullException( nameof( formplot ) );
    }

    protected override FormplotItem AbstractFormplot => Formplot;
    public new FormplotItem<TPlot, TPoint, TGeometry> Formplot { get; }
  }
}
