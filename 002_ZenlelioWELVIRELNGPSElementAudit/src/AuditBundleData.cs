/*
 * Combines one audit bundle and its build phase with a sorted list of value collections, and
 * answers queries over those collections. Most queries first narrow the collections to one part;
 * when a part is given, collections are matched with ==. Any invalid value for the requested
 * functions in that scope vetoes the whole result. Otherwise the per-collection values are
 * averaged with AverageAuditValue.CreateFrom, and the result's status is set from the build phase.
 * GetFunctionGroupAverages uses the grouped queries to build one summary collection, optionally
 * filling gaps from a previous bundle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
	[System.Diagnostics.DebuggerDisplay("{Name} (Values: {Values.Count}, Measurements: {NumberOfMeasurements})")]
	public class AuditBundleData
	{
		private string _Name;

		public AuditBundleData(AuditBuildPhase phase, AuditBundle bundle, SortedList<AuditValueCollection> values)
		{
			BuildPhase = phase;
			Bundle = bundle;

			// A null list becomes an empty one, so the queries below can use Values without a null
			// check.
			Values = values ?? new SortedList<AuditValueCollection>();
		}

		public string Name
		{
			get
			{
				// A null or empty own name falls back to the bundle's name, so Bundle must be set
				// whenever no name has been assigned.
				if (String.IsNullOrEmpty(_Name))
				{
					return Bundle.Name;
				}

				return _Name;
			}

			set => _Name = value;
		}

		public AuditBuildPhase BuildPhase { get; private set; }
		public AuditBundle Bundle { get; private set; }

		public SortedList<AuditValueCollection> Values { get; private set; }
		public int NumberOfValues
		{
			get
			{
				if (Values == null)
				{
					return 0;
				}

				return Values.Sum(coll => coll.Values.Length);
			}
		}

		/// <summary>
		/// Rebuilt on every read, so NumberOfMeasurements and MeasurementAttributes enumerate
		/// Values again each time; collections without a measurement are skipped.
		/// </summary>
		public GroupedMeasurement[] Measurements =>
				Values.Select(val => val.Measurement)
					  .FilterNull()
					  .ToArray();
		public int NumberOfMeasurements => Measurements.Length;
		public IEnumerable<AttributeValue> MeasurementAttributes => Measurements.SelectMany(m => m.Attributes);
		/// <summary>
		/// Only the first collection is checked.
		/// </summary>
		public bool IsMonthlyAverageBundle => Values.Count > 0 && Values[0].IsMonthlyAverage;
		/// <summary>
		/// Distinct runs before FilterNull, so all null parts collapse into one entry, which is
		/// then removed.
		/// </summary>
		public PathInformation[] Parts => Values.Select(val => val.Part).Distinct().FilterNull().ToArray();


		public GroupedMeasurement[] GetMeasurementsFor(string auditFunction, PathInformation part = null)
		{
			return GetMeasurementsFor(new string[] { auditFunction }, part);
		}
		public GroupedMeasurement[] GetMeasurementsFor(string[] auditFunctions, PathInformation part = null)
		{
			auditFunctions = auditFunctions ?? new string[] { };

			// A collection qualifies only if it has a measurement, matches the part, has valid
			// data and has a value for at least one of the functions; an empty or null function
			// list matches nothing.
			return Values.Where(audit => audit.Measurement != null &&
										 (part == null || audit.Part == part) &&
										 audit.HasValidData &&
										 auditFunctions.Any(func => audit.HasAuditValueFor(func)))
						 .Select(audit => audit.Measurement)
						 .ToArray();
		}

		#region Audit values
		public bool HasAuditValueFor(string auditFunction, PathInformation part = null)
		{
			AuditValueCollection[] audits = Values.Where(audit => part == null || audit.Part == part).ToArray();
			// One collection with an invalid value for the function makes the answer false, even
			// when others hold valid values.
			if (audits.Any(audit => audit.HasInvalidValueFor(new string[] { auditFunction })))
			{
				return false;
			}

			return audits.Any(audit => audit.HasAuditValueFor(auditFunction));
		}

		private IEnumerable<AuditValue> GetAuditValuesFor(string auditFunction, PathInformation part = null)
		{
			AuditValueCollection[] audits = Values.Where(audit => part == null || audit.Part == part).ToArray();
			if (audits.Any(audit => audit.HasInvalidValueFor(new string[] { auditFunction })))
			{
				return new AuditValue[] { };
			}

			return audits.Select(audit => audit.GetAuditValueFor(auditFunction)).FilterNull().ToArray();
		}

		public AverageAuditValue GetAuditValueFor(string auditFunction, PathInformation part = null)
		{
			AuditValue[] auditValues = GetAuditValuesFor(auditFunction, part).ToArray();
			if (auditValues.Length == 0)
			{
				return null;
			}

			// The function name becomes the name of the average value.
			AverageAuditValue avgValue = AverageAuditValue.CreateFrom(auditValues, auditFunction, part, OutOfToleranceValueType.Average);
			avgValue?.UpdateStatus(BuildPhase);
			return avgValue;
		}

		public AverageAuditValue GetAuditValueFor(IEnumerable<AuditFunction> auditFunctions, PathInformation part = null)
		{
			if (auditFunctions == null)
			{
				return null;
			}
			// Materialized once, because the lambdas below enumerate it again for each collection.
			auditFunctions = auditFunctions.FilterNull().ToList();

			AuditValueCollection[] audits = Values.Where(audit => part == null || audit.Part == part).ToArray();
			if (audits.Any(audit => audit.HasInvalidValueFor(auditFunctions.Select(func => func.Name).ToArray())))
			{
				return null;
			}

			// Uses the part's name, or an empty string when no part is given, as the result's
			// name; collections that return no average are dropped.
			AverageAuditValue avgValue = AverageAuditValue.CreateFrom(audits.Select(v => v.GetAverageAuditValue(auditFunctions)).FilterNull(), part?.Name ?? "", part, OutOfToleranceValueType.Average);
			avgValue?.UpdateStatus(BuildPhase);
			return avgValue;
		}

		public AverageAuditValue GetGroupedAuditValueFor(IEnumerable<AuditFunction> auditFunctions, PathInformation part = null)
		{
			return GetGroupedAuditValueFor(auditFunctions, part?.Name ?? "", part);
		}

		public AverageAuditValue GetGroupedAuditValueFor(IEnumerable<AuditFunction> auditFunctions, string groupName, PathInformation part = null)
		{
			if (auditFunctions == null)
			{
				return null;
			}
			auditFunctions = auditFunctions.FilterNull().ToList();

			AuditValueCollection[] audits = Values.Where(audit => part == null || audit.Part == part).ToArray();
			if (audits.Any(audit => audit.HasInvalidValueFor(auditFunctions.Select(func => func.Name).ToArray())))
			{
				return null;
			}

			// Unlike GetAuditValueFor, this merges each collection's values with
			// GetMergedAuditValue and names the result after the group.
			AverageAuditValue avgValue = AverageAuditValue.CreateFrom(audits.Select(v => v.GetMergedAuditValue(auditFunctions)).FilterNull(), groupName, part, OutOfToleranceValueType.Average);
			avgValue?.UpdateStatus(BuildPhase);
			return avgValue;
		}

		public AuditValueCollection GetFunctionGroupAverages(bool usePrevBundle = false, AuditBundleData prevBundle = null)
		{
			if (Values.Count == 0)
			{
				return null;
			}

			List<AuditValue> auditValues = new List<AuditValue>();
			foreach (string group in BuildPhase.GetFunctionGroups())
			{
				// Groups are averaged over all parts, because no part is passed.
				List<AuditFunction> auditFunctions = BuildPhase.GetAuditFunctionsByGroup(group);
				AverageAuditValue avgValue = GetGroupedAuditValueFor(auditFunctions, group);

				if (avgValue == null && usePrevBundle && prevBundle != null)
				{
					avgValue = prevBundle.GetGroupedAuditValueFor(auditFunctions, group);
					if(avgValue != null)
					{
						// The flag marks a value taken from the previous bundle rather than this
						// one.
						avgValue.IsPrevBundleAverage = true;
					}
				}
				// A value from prevBundle had its status set from that bundle's phase; this call
				// sets it again from this bundle's phase.
				avgValue?.UpdateStatus(BuildPhase);

				// Groups with no value in either bundle are left out, so the result can hold fewer
				// entries than there are groups.
				if (avgValue != null)
				{
					auditValues.Add(avgValue);
				}
			}
			string name = $"Ø{Environment.NewLine}{Name}";
			// The summary is labelled with the average sign above this data's name and is timed at
			// the bundle's adjusted end.
			return new AuditValueCollection(auditValues.ToArray(), name, Bundle.AdjustedEndTime, null);
		}
		#endregion

		#region MeasurementAttribute
		public string GetAttribute(ushort key, PathInformation part = null)
		{
			if (Values.Count == 0)
			{
				return "";
			}

			// Distinct values are joined with a comma and a space; no matching values give an
			// empty string.
			return String.Join(", ", GetAttributeValues(key, part).Select(Convert.ToString));
		}
		public object[] GetAttributeValues(ushort key, PathInformation part = null)
		{
			if (Values.Count == 0)
			{
				return new object[] { };
			}

			return Values.Select(v =>
			             {
							// Collections for other parts map to null so that FilterNull drops
							// them; Distinct then removes repeated values.
							if (part != null && v.Part != part)
							{
							     return null;
							}

							 return v.GetAttributeValue(key);
						 })
						 .FilterNull()
						 .Distinct()
						 .ToArray();
		}
		#endregion
	}
}
