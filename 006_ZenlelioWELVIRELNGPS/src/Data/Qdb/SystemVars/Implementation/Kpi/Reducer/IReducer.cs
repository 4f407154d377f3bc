/*
 * Reduces nullable values grouped under int keys into one result of type T.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation.Kpi.Reducer
{
  public interface IReducer<out T>
  {
    T ReduceValues(IMultiDictionary<int, double?> weightedValues);
  }
}
