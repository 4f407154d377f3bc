/*
 * Recognizes measurement point child names and splits them into a base name and a direction
 * suffix, using two case-insensitive regular expressions. IsMeasurementPoint checks a plan node
 * against these rules. GetDirection turns a child name into the upper-case key that
 * MeasurementPoint and the intersection methods use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint {
    public static class MeasurementPointHelper {
        #region fields

        /// <summary>
        /// A greedy base, a dot, then a trailing alphanumeric suffix, so "a.b.c" splits into "a.b"
        /// and "c".
        /// </summary>
        public static readonly string ValviviaEvlelixNamePattern = @"(.+)\.([a-z0-9]+$)";
        /// <summary>
        /// One letter, optionally followed by one digit, such as x or y2.
        /// </summary>
        public static readonly string SingleCharacterPattern = @"^[a-z][0-9]?$";

        #endregion

        #region methods

        public static bool IsMeasurementPoint(AbstractInspectionPlanModel model, PathInformation path) {
            bool result = false;
            // True only for a characteristic under a feature that has at least one child, where
            // every child matches the child-name pattern. A childless node gives false.
            if(model != null && path != null && path.Type == InspectionPlanEntity.Characteristic && path.ParentPath.Type == InspectionPlanEntity.Feature) {
                var children = model.GetChildren(path, false).ToArray();
                if(children.Length > 0) {
                    result = true;
                    foreach(var child in children) {
                        result &= MatchesMeasurementPointChildNamePattern(child.Name);
                        if(result == false)
                            break;
                    }
                }
            }

            return result;
        }

        public static bool MatchesMeasurementPointChildNamePattern(string name) {
            if(string.IsNullOrEmpty(name))
                return false;

            return new Regex(SingleCharacterPattern, RegexOptions.IgnoreCase).IsMatch(name)
                 | new Regex(ValviviaEvlelixNamePattern, RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(name);
        }

        public static string GetBaseName(string name) {
            if(string.IsNullOrEmpty(name))
                return null;

            string result = null;

            Regex r = new Regex(ValviviaEvlelixNamePattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var match = r.Match(name);
            if(match.Success) {
               // The match always starts at index 0, because the dot-all .+ can begin there, so
               // the first group's length is the base length: Pt1.x gives Pt1.
               result = name.Substring(0, match.Groups[1].Length);
            } 

            return result;
        }

        public static string GetDirection(string name) {
            if(string.IsNullOrEmpty(name))
                return null;

            string result = null;

            // The single-letter form is tried first, so x1 gives X1. Otherwise the suffix after
            // the last dot is used, so Pt1.y gives Y.
            if(new Regex(SingleCharacterPattern, RegexOptions.IgnoreCase).IsMatch(name)) {
                result = name.ToUpper();
            } else {
                Regex r = new Regex(ValviviaEvlelixNamePattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                var match = r.Match(name);
                if(match.Success) {
                    result = name.Substring(match.Groups[2].Index).ToUpper();
                }
            }

            return result;
        }

        public static string[] GetCommonCharacteristicExtensions ( IEnumerable<string> mp1, IEnumerable<string> mp2 ) {
            var first = mp1.Select(GetDirection).Where((ext) => !string.IsNullOrEmpty(ext));
            var second = mp2.Select(GetDirection).Where((ext) => !string.IsNullOrEmpty(ext));

            // Intersect returns each shared direction once, in the order of the first sequence.
            return first.Intersect ( second ).ToArray ();
        }

        public static string[] GetCommonCharacteristicExtensions ( params IEnumerable<string>[] measuringPoints) {
            if(measuringPoints.Length == 0)
                return new string[0];

            var intersection = measuringPoints[0].Select(GetDirection);

            foreach(var mp in measuringPoints) {
                intersection = intersection.Intersect(mp.Select(GetDirection));
            }

           return intersection.Where((ext) => !string.IsNullOrEmpty(ext)).ToArray();
        }

        #endregion
    }
}
