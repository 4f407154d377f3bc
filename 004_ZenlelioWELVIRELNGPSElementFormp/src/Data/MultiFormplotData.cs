/*
 * Holds an ordered list of formplot data with a selectable current entry. The generic subclass
 * stores a typed array, which base-type callers see as an IReadOnlyList. It resolves CurrentData
 * from CurrentDataIndex and returns null instead of throwing when the index is out of range.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.Data {
  public abstract class MultiFormplotData {
    protected abstract IReadOnlyList<FormplotData> AbstractData { get; }
    protected abstract FormplotData AbstractCurrentData { get; }

    public int Count => Data.Count;
    public IReadOnlyList<FormplotData> Data => AbstractData;

    /// <summary>
    /// Not checked when set. The default 0 selects the first entry, and there is no entry when the
    /// list is empty.
    /// </summary>
    public int CurrentDataIndex { get; set; }
    public FormplotData CurrentData => AbstractCurrentData;
  }

  public class GenericMultiFormplotData<TPlot, TPoint, TGeometry> : MultiFormplotData
                                  where TPlot : Formplot<TPoint, TGeometry>
                                  where TPoint : Point<TPoint, TGeometry>, new()
                                  where TGeometry : Geometry, new() {
    public GenericMultiFormplotData( GenericFormplotData<TPlot, TPoint, TGeometry> data ) {
      // A null argument leaves an empty list, not a list holding a null entry.
      Data = new GenericFormplotData<TPlot, TPoint, TGeometry>[0];
      if ( data != null )
        Data = new[] { data };
    }

    public GenericMultiFormplotData( GenericFormplotData<TPlot, TPoint, TGeometry>[] data ) {
      Data = new GenericFormplotData<TPlot, TPoint, TGeometry>[0];

      if ( data is null )
        return;
      // The array is kept as passed, so later writes to the caller's array show through Data and
      // Count.
      Data = data;
    }

    private GenericFormplotData<TPlot, TPoint, TGeometry> this[int index] => Data[index];

    protected override IReadOnlyList<FormplotData> AbstractData => Data;

    protected override FormplotData AbstractCurrentData => CurrentData;

    public new GenericFormplotData<TPlot, TPoint, TGeometry>[] Data { get; }

    public new GenericFormplotData<TPlot, TPoint, TGeometry> CurrentData {
      get {
        GenericFormplotData<TPlot, TPoint, TGeometry> currentData = null;
        // Example: with Count 3, index 2 returns the third entry, while index 3 or -1 returns
        // null.
        if ( (CurrentDataIndex >= 0) && (CurrentDataIndex < Count) )
          currentData = this[CurrentDataIndex];

        return currentData;
      }
    }
  }
}
