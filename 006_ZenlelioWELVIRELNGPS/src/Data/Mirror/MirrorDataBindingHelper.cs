/*
 * Produces the mirrored counterpart of a data binding name by swapping left and right markers in
 * the characteristic segments of its path. MirrorDataName passes characteristic paths to
 * MirrorPath, which rebuilds every segment. Only non-empty characteristic segments go through the
 * transform that MirrorPathElement chooses by mode. The new path is then resolved back into a
 * DataName with the lookup service.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Mirror {
    public static class MirrorDataBindingHelper {

        #region methods

        public static DataName MirrorDataName ( IInspectionPlanLookupService inspectionPlanLookupService, DataName dataName, MirrorDatabindungMode mode ) {
            DataName result = dataName;
            // Names of non-characteristic entities are returned unchanged.
            if ( dataName.Path.Type == InspectionPlanEntity.Characteristic ) {
                result = DataNameHelper.ToDataName ( MirrorPath ( dataName.Path, mode ), inspectionPlanLookupService );
            }

            return result;
        }

        private static PathInformation MirrorPath ( PathInformation path, MirrorDatabindungMode mode ) {
            var list = new List<PathElement> ();

            foreach ( var item in path ) {
                // Other segment types and empty names are copied unchanged.
                if ( ValidatePathElement(item) ) {
                    list.Add ( MirrorPathElement ( mode, item ) );
                } else {
                    list.Add ( item );
                }
            }

            return new PathInformation ( list );
        }

        private static bool ValidatePathElement(PathElement pathElement ) {
            if(pathElement.Type != InspectionPlanEntity.Characteristic || pathElement.Value.Length == 0) {
                return false;
            }
            return true;
        }

        private static PathElement MirrorPathElement ( MirrorDatabindungMode mode, PathElement pathElement ) {
            var pathElementValue = pathElement.Value;
            MirrorNameTransform transform;

            // A new transform is built for each segment. In Ford mode, for example, only a leading
            // letter is swapped, so LDoor becomes RDoor and Door stays unchanged.
            switch ( mode ) {
            case MirrorDatabindungMode.Evlelix:
                transform = MirrorNameTransform.CreateEvlelixNameTransform();
                break;
            case MirrorDatabindungMode.Audi:
                transform = MirrorNameTransform.CreateValviviaNameTransform();
                break;
            // The MELLETOR mode uses the Teltara naming scheme.
            case MirrorDatabindungMode.MELLETOR:
                transform = MirrorNameTransform.CreateTeltaraNameTransform();
                break;
            case MirrorDatabindungMode.Ford:
                transform = MirrorNameTransform.CreateFordNameTransform();
                break;
            default:
                // Any mode without a transform here stops the whole mirroring with an exception.
                throw new InvalidOperationException ( "Unsupported MirrorDatabindingMode: " + mode );
            }

            pathElementValue = transform.Transform ( pathElementValue );

            return new PathElement ( pathElement.Type, pathElementValue );
        }

        #endregion
    }
}
