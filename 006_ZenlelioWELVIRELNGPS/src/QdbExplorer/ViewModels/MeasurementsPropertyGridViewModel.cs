/*
 * Property-grid view model for measurements that passes the inspection plan model and measurement
 * editor view model to its base class and adds no behaviour of its own.
 */
using System.Collections.Generic;

using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;


namespace Zenlelio.WELVIREL.NGPS.QdbExplorer.ViewModels
{
  public class MeasurementsPropertyGridViewModel : AttributePropertyGridViewModelBase
  {
    public MeasurementsPropertyGridViewModel( AbstractInspectionPlanModel model, MeasurementEditorViewModel itemsViewModel )
      : base( model, itemsViewModel )
    {
    }

    private static Dictionary<ushort, PropertyCategory> CreateCategories( )
    {
      // Each call builds a new, empty map from ushort key to category, so no categories are
      // defined and no instance is shared between calls.
      return new Dictionary<ushort, PropertyCategory>();
    }
  }
}
