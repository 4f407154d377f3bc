/*
 * Groups the child characteristics of one measurement point by their upper-case direction, such as
 * X, Y or Z. Both public constructors drop null entities and names that fail the helper's
 * child-name pattern. They wrap the rest as MeasurementPointCharacteristic and pass them to the
 * private constructor, which fills the lookup that the indexer and GetXYZDesiredValues read.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint {
    public class MeasurementPoint {
        #region Members

        private readonly Dictionary<string, MeasurementPointCharacteristic> _Children = new Dictionary<string, MeasurementPointCharacteristic>();

        #endregion

        #region Constructors

        public MeasurementPoint(IEnumerable<IInspectionPlanEntity> entities) : this( entities.Where( e => e != null && MeasurementPointHelper.MatchesMeasurementPointChildNamePattern(e.Path.Name)).Select( e => new MeasurementPointCharacteristic(e) ) ) {
        }

        public MeasurementPoint(IEnumerable<InspectionPlanBase> entities) : this(entities.Where( e => (object)e != null && MeasurementPointHelper.MatchesMeasurementPointChildNamePattern(e.Path.Name)).Select( e => new MeasurementPointCharacteristic(e) ) ) {
        }

        private MeasurementPoint(IEnumerable<MeasurementPointCharacteristic> entities) {
            // Children with no derivable direction are skipped. Two children with the same
            // direction make Add throw an ArgumentException.
            foreach(MeasurementPointCharacteristic entity in entities.Where(e => string.IsNullOrEmpty(e.Direction) == false)) {
                _Children.Add(entity.Direction, entity);
            }
        }

        #endregion

        #region Properties

        public MeasurementPointCharacteristic this[string extension] {
            get {
                // Keys are upper case and compared case-sensitively, so "x" finds nothing. An
                // unknown direction yields null.
                _Children.TryGetValue(extension, out var result);
                return result;
            }
        }

        #endregion

        #region fields

        private static readonly string[] AllDirections = {"X", "Y", "Z"}; 
        #endregion

        public double?[] GetXYZDesiredValues () {
            // For example, children named Pt1.x and Pt1.y give [desired X, desired Y, null], with
            // one slot per direction in X, Y, Z order.
            List<double?> result = new List<double?>(AllDirections.Length);

            foreach ( string direction in AllDirections ) {
                result.Add ( this[direction]?.Desired );
            }
            return result.ToArray ();
        }
    }
}
