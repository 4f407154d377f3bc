/*
 * Data holder for a named calculation; Newtonsoft.Json maps Name and Template to the JSON keys
 * name and template.
 */
using Newtonsoft.Json;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint {
    public class CalculatedMeasurementPointOperation {

        #region Properties

        [JsonProperty ( "name" )]
        public string Name { get; set; }

        [JsonProperty ( "template" )]
        public string Template { get; set; }

        #endregion
    }
}
