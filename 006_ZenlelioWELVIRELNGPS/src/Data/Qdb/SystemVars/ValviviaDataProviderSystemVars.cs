/*
 * Registers a "Valvivia" category of report system variables and supplies the evaluators behind
 * them. Eight string variables share one evaluator that slices fixed character positions out of
 * the bound characteristics' names, picking the slice from each variable's Tag and returning a
 * value only when every bound characteristic agrees. A header-table variable formats one line for
 * each of the newest measurements of the element's part, then adds a reference-measurement line. A
 * numeric variable sums the bound characteristic values per measurement and adds up each part's
 * maximum. Every evaluator uses the three services given to the constructor and returns null when
 * the calling context yields no element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars
{
	public class ValviviaDataProviderSystemVars
	{
		/// <summary>
		/// Attribute keys read from measurements; CatalogNameKey is instead read from catalog
		/// entries that such attributes may hold.
		/// </summary>
		private const ushort MeasurementDateKey = 4;
		private const ushort MeasurementNumberKey = 6;
		private const ushort MvaKat0007Key = 853;
		private const ushort MvaKat0002Key = 858;
		private const ushort CatalogNameKey = 4521;

		private readonly IDataBindingService _DataBindingService;
		private readonly IMeasurementService _MeasurementService;
		private readonly IInspectionPlanLookupService _InspectionPlanLookupService;

		#region Konstruktor

		/// <summary>
		/// Each service is required, and a null argument throws ArgumentNullException at
		/// construction rather than later during evaluation.
		/// </summary>
		public ValviviaDataProviderSystemVars(IInspectionPlanLookupService inspectionPlanLookupService, IDataBindingService dataBindingService, IMeasurementService measurementService)
		{
			_InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException("inspectionPlanLookupService");
			_DataBindingService = dataBindingService ?? throw new ArgumentNullException("dataBindingService");
			_MeasurementService = measurementService ?? throw new ArgumentNullException("measurementService");
		}

		#endregion Konstruktor

		public (SystemVarCategory, ISystemVarCollection) GetSystemVars()
		{
			var category = new SystemVarCategory("Valvivia", "Valvivia");

			// The eight "FromName" variables differ only in Tag, which
			// GetStringVariableValueForEntity switches on, so a Tag with no matching case
			// evaluates to null.
			var collection = new SystemVarCollection
							 {
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.CharacteristicTypeFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.CharacteristicTypeFromName"), SystemVarMeasurementDataType.None) { Tag = "CharacteristicType" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.CarPositionFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.CarPositionFromName"), SystemVarMeasurementDataType.None) { Tag = "CarPosition" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.StructureTypeFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.StructureTypeFromName"), SystemVarMeasurementDataType.None) { Tag = "StructureType" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.IndexFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.IndexFromName"), SystemVarMeasurementDataType.None) { Tag = "Index" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.AlignmentFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.AlignmentFromName"), SystemVarMeasurementDataType.None) { Tag = "Alignment" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.ProbingDirectionFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.ProbingDirectionFromName"), SystemVarMeasurementDataType.None) { Tag = "ProbingDirection" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.EvaluationStrategyFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.EvaluationStrategyFromName"), SystemVarMeasurementDataType.None) { Tag = "EvaluationStrategy" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.MeasurementStrategyFromName", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.MeasurementStrategyFromName"), SystemVarMeasurementDataType.None) { Tag = "MeasurementStrategy" },
														EvaluateValviviaCharacteristicName),
								 ParameterSystemVarBuilder.Build<string>(
														new DataProviderSystemVar("Qdb.Valvivia.HeaderTable", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.HeaderTable"), SystemVarMeasurementDataType.Measurements),
														GetValviviaHeaderTable),
								 ParameterSystemVarBuilder.Build<double?>(
														new DataProviderSystemVar("Valvivia.MaxOfSumValues", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.MaxOfSumValues"), SystemVarMeasurementDataType.MeasurementValues),
														GetValviviaMaxOfSumValues)
							 };

			// Registers "Qdb.Valvivia.HeaderTable" a second time, bound to the overload taking a
			// line count. Both registrations fall back to 4 lines.
			var parameterizedHeaderTableVar = ParameterSystemVarBuilder.Build<string, int?>(
																new DataProviderSystemVar("Qdb.Valvivia.HeaderTable", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Valvivia.HeaderTable"), SystemVarMeasurementDataType.Measurements),
																GetValviviaHeaderTable,
																ResourceHelper.Get<DataProvider>("Qdb.ValviviaHeaderTable.Parameter"));
			// Setzt standard der Headertable zurück
			parameterizedHeaderTableVar.ParameterInfos[0].SetDefaultValue(4);
			collection.Add(parameterizedHeaderTableVar);

			return (category, collection);
		}

		/// <summary>
		/// Within each part, every measurement's sum over the bound entities' non-null values is
		/// computed and the largest is kept; these maxima are then added across parts. Example:
		/// part A with sums 3 and 5 and part B with sum 2 gives 5 + 2 = 7.
		/// </summary>
		private double? GetValviviaMaxOfSumValues(SystemVar variable, CallingContext context)
		{
			var element = context.ExtractElement();
			if (element == null)
			{
				return null;
			}

			// Starting at 0 means an element with no measurements yields 0 rather than null.
			double? count = 0;

			var measurements = _MeasurementService.GetAllMeasurements(element);
			if (measurements != null)
			{
				// The entities are fetched once and reused for every measurement of every part.
				var inspectionPlanEntities = _DataBindingService.GetEntities(element);

				foreach (var measurementsGroupedByPart in measurements.Measurements.GroupBy(m => m.PartUUID))
				{
					// Because the running maximum starts at 0, a part whose sums are all negative
					// contributes 0 to the total.
					double measurementCount = 0;
					foreach (var meas in measurementsGroupedByPart)
					{
						measurementCount = Math.Max(measurementCount,
												    (inspectionPlanEntities
													.Select(e => meas[e.Uuid])
													.Where(v => v != null && v.Value != null)
												    .Select(v => v.Value.Value)).Sum());
					}
					count += measurementCount;
				}
			}

			return count;
		}

		/// <summary>
		/// The first non-characteristic or null entity, or any two differing non-null values, makes
		/// the result null. Entities whose slice is null are skipped and do not break agreement.
		/// Example: slices "A", null and "A" give "A", while "A" and "B" give null.
		/// </summary>
		private string EvaluateValviviaCharacteristicName(SystemVar variable, CallingContext context)
		{
			var element = context.ExtractElement();
			if (element == null)
			{
				return null;
			}

			string value = null;
			try
			{
				var inspectionPlanEntities = _DataBindingService.GetEntities(element);
				foreach (var inspectionPlanEntity in inspectionPlanEntities)
				{
					// For a null entity the ?. chain yields null, which never equals
					// Characteristic, so the loop stops with a null result.
					if (inspectionPlanEntity?.Path.Type != InspectionPlanEntity.Characteristic)
					{
						value = null;
						break;
					}

					var newValue = GetStringVariableValueForEntity(variable, inspectionPlanEntity);
					if (newValue != null)
					{
						if (value != null && !string.Equals(value, newValue, StringComparison.Ordinal))
						{
							value = null;
							break;
						}

						value = newValue;
					}
				}
			}
			catch (Exception)
			{
				// Any exception, such as a name too short for a fixed index, discards the partial
				// result and yields null.
				value = null;
			}

			return value;
		}

		/// <summary>
		/// Reads a fixed layout: position 0, position 1, positions 2-4, 5-8, 9, 10, 11 and 12-13.
		/// The first five cases index directly and throw on shorter names, which the caller turns
		/// into null. The last three use the Try helpers and return null instead.
		/// </summary>
		private static string GetStringVariableValueForEntity(SystemVar variable, IInspectionPlanEntity entity)
		{
			string value = null;

			switch ((string)variable.Tag)
			{
				case "CharacteristicType":
					value = entity.Path.Name[0].ToString();
					break;

				case "CarPosition":
					value = entity.Path.Name[1].ToString();
					break;

				case "StructureType":
					value = entity.Path.Name.Substring(2, 3);
					break;

				case "Index":
					value = entity.Path.Name.Substring(5, 4);
					break;

				case "Alignment":
					value = entity.Path.Name[9].ToString();
					break;

				case "ProbingDirection":
					{
						// Letters map to symbols regardless of case, for example 'r' to "+". Any
						// other character passes through unchanged, for example 'X' to "X". A name
						// of ten characters or fewer gives null.
						var probingDirectionIndicator = TryGetChar(entity.Path.Name, 10);
						if (probingDirectionIndicator.HasValue)
						{
							switch (probingDirectionIndicator.Value)
							{
								case 'L':
								case 'l':
									value = "-";
									break;

								case 'R':
								case 'r':
									value = "+";
									break;

								case 'V':
								case 'v':
									value = ">";
									break;

								case 'H':
								case 'h':
									value = "<";
									break;

								case 'U':
								case 'u':
									value = "˄";
									break;

								case 'O':
								case 'o':
									value = "˅";
									break;
							}
						}

						if (value == null)
						{
							value = probingDirectionIndicator?.ToString();
						}

						break;
					}

				case "EvaluationStrategy":
					value = TryGetChar(entity.Path.Name, 11)?.ToString();
					break;

				case "MeasurementStrategy":
					value = TryGetSubstring(entity.Path.Name, 12, 2);
					break;
			}

			return value;
		}

		/// <summary>
		/// Returns null instead of throwing when the index is past the end. The text is expected to
		/// be non-null and the index non-negative.
		/// </summary>
		private static char? TryGetChar(string text, int index)
		{
			return index < text.Length ? text[index] : (char?)null;
		}

		/// <summary>
		/// Returns null unless the whole range fits. Example: a 13-character name with index 12 and
		/// length 2 needs 14 characters, so the result is null.
		/// </summary>
		private static string TryGetSubstring(string text, int index, int length)
		{
			return index + length <= text.Length ? text.Substring(index, length) : null;
		}


		#region ValviviaHeaderTable

		/// <summary>
		/// Uses 4 lines, the same as the parameterized variable's default.
		/// </summary>
		private string GetValviviaHeaderTable(SystemVar variable, CallingContext context)
		{
			return GetValviviaHeaderTable(variable, context, 4);
		}

		/// <summary>
		/// Needs both an element and the UUID of its parent part. Measurements are written newest
		/// first, using the highest indexes. Any exception leaves the output null, and a null
		/// measurement result yields an empty string.
		/// </summary>
		private string GetValviviaHeaderTable(SystemVar variable, CallingContext context, [I18NDescription("Qdb.ValviviaHeaderTable.Parameter", typeof(DataProvider))] int? numberOfLines)
		{
			var element = context.ExtractElement();
			if (element == null)
			{
				return null;
			}

			var partUuid = element.GetParentPartUuid(_InspectionPlanLookupService, _MeasurementService);
			if (partUuid == null)
			{
				return null;
			}

			string output = null;
			try
			{
				var sb = new StringBuilder(200);
				var measurements = _MeasurementService.GetAllMeasurements(element);
				if (measurements != null)
				{
					// Each pair names a measurement attribute that may hold a catalog entry and
					// the entry attribute to read from it. Their order fixes each variant's
					// position in the concatenated string.
					var variantKeys = new (ushort variantKey, ushort entryKey)[] { (860, 4610),
											  (861, 4611),
											  (862, 4612),
											  (863, 4613),
											  (864, 4614),
											  (865, 4615),
											  (866, 4616),
											  (867, 4617),
											  (868, 4618) };
					var lastIndex = measurements.Count - 1;
					// Example: with 10 measurements and 4 lines the loop visits 9, 8, 7 and 6. A
					// count of 0 or less makes startIndex at least 10, so no lines are written. A
					// count above 10 clamps startIndex to 0.
					var startIndex = Math.Max(0, measurements.Count - (numberOfLines ?? 4));
					for (var index = lastIndex; index >= startIndex; index--)
					{
						var measurementView = measurements[index];
						GetMeasurementViewInfo(measurementView, partUuid.Value, variantKeys, sb);
					}

					if (measurements.ReferenceMeasurements.Length > 0)
					{
						// Only reference measurements of the same part as the element are listed.
						AddReferenceMeasurementInfo(sb, measurements.ReferenceMeasurements.Where(m => m.Measurement.PartUuid == partUuid));
					}
				}

				output = sb.ToString();
			}
			catch
			{
				// ignore this so that reports are always successful
			}

			return output;
		}

		/// <summary>
		/// Builds one line of the form "number.name vom date extra variant". A catalog-entry
		/// attribute is replaced by its name attribute. A non-empty extra value gets a "DAT"
		/// prefix.
		/// </summary>
		private static void GetMeasurementViewInfo(IMeasurementView view, Guid partUuid, IReadOnlyCollection<(ushort variantKey, ushort entryKey)> variantKeys, StringBuilder sb)
		{
			var measurementNumber = view.GetMeasurementAttribute(MeasurementNumberKey, partUuid);
			var mvaKat0002Name = view.GetMeasurementAttribute(MvaKat0002Key, partUuid);
			var mvaKat0007UL = view.GetMeasurementAttribute(MvaKat0007Key, partUuid);
			var measurementDate = view.GetMeasurementAttribute(MeasurementDateKey, partUuid);
			if (mvaKat0002Name is CatalogEntry mvaKat0002Value)
			{
				mvaKat0002Name = mvaKat0002Value.GetAttributeValue(CatalogNameKey);
			}

			var mvaKat0007ULStr = mvaKat0007UL?.ToString() ?? string.Empty;
			if (!string.IsNullOrEmpty(mvaKat0007ULStr))
			{
				mvaKat0007ULStr = "DAT" + mvaKat0007ULStr;
			}

			var sbVariant = new StringBuilder(variantKeys.Count);
			foreach (var variantKey in variantKeys)
			{
				// Missing variants keep their slot as ".", so later variants stay in position.
				// Trailing dots are then trimmed; for example "AB......." becomes "AB", while ".B"
				// keeps its leading dot.
				var variantValue = ".";
				if (view.GetMeasurementAttribute(variantKey.variantKey, partUuid) is CatalogEntry value)
				{
					variantValue = value.GetAttributeValue(variantKey.entryKey);
				}

				sbVariant.Append(variantValue);
			}
			var variant = sbVariant.ToString().TrimEnd('.');

			// A line break is added only between lines, so the text never starts with a blank line
			// from this method.
			if (sb.Length > 0)
			{
				sb.AppendLine();
			}

			sb.AppendFormat("{0}.{1} vom {2:d} {3} {4}",
							measurementNumber,
							mvaKat0002Name,
							measurementDate,
							mvaKat0007ULStr,
							variant);
		}

		/// <summary>
		/// Writes nothing for an empty sequence. Otherwise it starts a new line, even when the
		/// builder is still empty, and lists the reference measurements separated by commas. A
		/// reference without a measurement number is skipped entirely. The catalog name and date
		/// are appended only when both attributes exist.
		/// </summary>
		private static void AddReferenceMeasurementInfo(StringBuilder sb, IEnumerable<MeasurementValueContainer> measurements)
		{
			var references = measurements.ToArray();
			if (references.Length == 0)
			{
				return;
			}

			sb.AppendLine().Append("Referenzmessung: ");

			var first = true;
			foreach (var measurementValueContainer in references)
			{
				var measurementNumberValue = measurementValueContainer.Measurement.GetAttribute(MeasurementNumberKey);
				if (measurementNumberValue != null)
				{
					var measNumber = measurementNumberValue.Value;

					// The flag is cleared only after a number is written, so skipped references
					// never produce a stray separator.
					if (!first)
					{
						sb.Append(", ");
					}
					first = false;

					sb.Append(measNumber);

					var kat0002Value = measurementValueContainer.Measurement.GetAttribute(MvaKat0002Key);
					var measDateValue = measurementValueContainer.Measurement.GetAttribute(MeasurementDateKey);
					if (kat0002Value != null)
					{
						var kat0002 = kat0002Value.Value;
						if (measDateValue != null)
						{
							var measDate = measDateValue.Value;

							// A catalog-entry value shows its name attribute, and any other value
							// shows its ToString form.
							var kat0002Name = kat0002.Value is CatalogEntry kat0002Entry
												  ? kat0002Entry.GetAttributeValue(CatalogNameKey)
												  : kat0002.ToString();

							sb.AppendFormat(".{0} vom {1:d}", kat0002Name, measDate.Value);
						}
					}
				}
			}
		}

		#endregion ValviviaHeaderTable
	}
}
