/*
 * Static helpers link report elements, inspection plan entities and search criteria to the quality
 * database. They collect the categories and attribute values that occur on characteristic
 * entities, and remove catalog keys that no longer exist from saved search criteria. They count
 * measurement points and characteristics, find common parent paths and format date buckets for
 * axis labels. They also build a temporary dfs database from a qdb file, either in the background
 * with a status dialog or when a connection points at a dfm/dfs file that has an alternative copy.
 * Several members read the static QdbConfiguration.Configuration for default filters and element
 * selection attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using log4net;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.QdbImage;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>
	/// Holds no state of its own; every member works only on its arguments, on
	/// QdbConfiguration.Configuration or on files and UI it is told to touch.
	/// </summary>
	public static class QdbDataProviderHelper
	{
		#region public methods

		public static PathInformation DataBindingToPathInformation(Element.Element element)
		{
			// An element bound to several data names, or to none, has no single path, so the
			// method returns null in both cases.
			IReadOnlyList<DataName> dnSelected = element.GetResultingDataNames().DataNames;
			if (dnSelected.Count != 1) return null;
			return dnSelected[0].Path;
		}

		public static string[] FindAvailableCategories(IEnumerable<IInspectionPlanEntity> entities)
		{
			// A null input gives an empty array rather than null, so callers can enumerate the
			// result directly.
			if (entities == null) return new string[] { };
			// The set ignores case, so "Left" and "left" end up as one category; the first
			// spelling seen is kept.
			var availableCategories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			// Only point entities are read, and their attribute value is a group of categories
			// joined by commas or semicolons.
			var allCategoryGroups = entities.Where(e => e.Type == InspectionPlanEntity.Point).Select(e => e.GetString(2342)).Where(s => !string.IsNullOrEmpty(s));
			char[] separator = new char[] { ',', ';' };
			foreach (var categoryGroup in allCategoryGroups)
			{
				// The check is made against the whole unsplit group string, so a group is split
				// and merged only when that exact text is not already a single category in the
				// set.
				if (!availableCategories.Contains(categoryGroup))
				{
					// Example: groups "A;b" and "B,c" give the set {A, b, c}, because "B" matches
					// the earlier "b" regardless of case.
					availableCategories.UnionWith(categoryGroup.Split(separator, StringSplitOptions.RemoveEmptyEntries));
				}
			}
			// Sorting with the default string comparer gives callers a stable, alphabetical list.
			return availableCategories.OrderBy(s => s).ToArray();
		}

		/// <summary>
		/// Returns one SampleValue per distinct raw value of the attribute on point entities,
		/// ordered by raw string through the SortedDictionary. Catalog attributes are shown as
		/// catalog entry descriptions; Int, Double and DateTime values are shown in the current
		/// culture.
		/// </summary>
		public static IEnumerable<SampleValue> FindAvailableAttributeValues(AbstractAttributeDefinition definition, IEnumerable<IInspectionPlanEntity> entities, Configuration configuration, CatalogCollection catalogs)
		{
			if (entities == null || definition == null) return Enumerable.Empty<SampleValue>();
			var values = new SortedDictionary<string, SampleValue>();
			var pointEntitesValues = entities.Where(e => e.Type == InspectionPlanEntity.Point).Select(e => e[definition.Key]);
			Catalog catalog = null;
			var catalogAttributeDefinition = definition as CatalogAttributeDefinition;
			if (catalogAttributeDefinition != null && catalogs != null && configuration != null)
			{
				catalog = catalogs[catalogAttributeDefinition.Catalog];
			}
			foreach (var pointAttributeValue in pointEntitesValues)
			{
				string attributeValue = AttributeConverter.ConvertValueToString(pointAttributeValue);
				// With a catalog, empty values are still handled, since they map to catalog key 0.
				// Without a catalog, empty values are skipped.
				if (catalog != null || !string.IsNullOrEmpty(attributeValue))
				{
					string displayValue = attributeValue;
					short catalogKey = 0;
					if (catalog != null)
					{
						// An empty value leaves catalogKey at 0, and a numeric value is parsed
						// into it. A non-numeric value under a catalog falls through to the plain
						// handling below.
						if (string.IsNullOrEmpty(attributeValue) || short.TryParse(attributeValue, out catalogKey))
						{
							CatalogEntry catalogEntry = catalog[catalogKey];
							// Keys that have no entry in the catalog are left out of the result.
							if (catalogEntry == null) continue;
							// A null raw value is stored under the key "0", so repeated nulls
							// produce only one entry.
							if (values.ContainsKey(attributeValue ?? "0")) continue;

							values.Add(attributeValue ?? "0", new SampleValue(new CatalogEntryDescription(catalogEntry, configuration.CatalogAttributes)));
							continue;
						}
					}

					var attributeDefinition = definition as AttributeDefinition;
					if (attributeDefinition != null)
					{
						// XmlConvert expects invariant XML Schema text; a value that doesn't parse
						// throws FormatException, and that exception leaves this method.
						switch (attributeDefinition.Type)
						{
							case AttributeType.Int:
								displayValue = XmlConvert.ToInt32(attributeValue).ToString(CultureInfo.CurrentCulture);
								break;
							case AttributeType.Double:
								displayValue = XmlConvert.ToDouble(attributeValue).ToString(CultureInfo.CurrentCulture);
								break;
							case AttributeType.DateTime:
								displayValue = XmlConvert.ToDateTime(attributeValue, XmlDateTimeSerializationMode.RoundtripKind).ToString(CultureInfo.CurrentCulture);
								break;
						}
					}

					// Only the first occurrence of a raw value is kept, and duplicates from other
					// points are ignored.
					if (!values.ContainsKey(attributeValue))
					{
						values.Add(attributeValue, new SampleValue(attributeValue, displayValue));
					}
				}
			}
			// The values are copied into an array so the caller does not keep a reference to the
			// internal dictionary.
			return values.Values.ToArray();
		}

		public static string ConvertAttributeValue(object value)
		{
			if (value == null) return "";

			var entry = value as CatalogEntry;
			if (entry != null) return entry.Key.ToString(CultureInfo.InvariantCulture);

			var s = value as string;
			if (s != null) return s;

			if (value is DateTime)
			{
				var dt = (DateTime)value;
				return XmlConvert.ToString(dt, XmlDateTimeSerializationMode.RoundtripKind);
			}

			if (Convert.IsDBNull(value)) return null;

			return Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Fixes up search criteria in templates saved before version 5.6. It removes catalog keys
		/// that the connected catalogs no longer contain, and writes a criterion back only if
		/// something changed.
		/// </summary>
		public static void RemoveMissingCatalogValuesFromSearchCriteria(Report template)
		{
			if (template == null) return;
			// Templates of version 5.6 or newer are left untouched.
			if (template.Version >= new Version(5, 6)) return;
			DataProvider dataProvider = template.DataProvider;

			if (dataProvider.SearchCriteriaManager.SearchCriteriaMode == MeasurementSearchCriteria.SearchCriteriaMode.UseGlobalSearchCriteriaOnly)
			{
				// In global-only mode the criterion is read through the first page and then stored
				// back as the global criterion.
				var criterion = dataProvider.SearchCriteriaManager.GetPerPageSearchCriterion(template.Pages.First());
				if (RemoveMissingCatalogValues(criterion, dataProvider.InspectionPlanService))
				{
					dataProvider.SearchCriteriaManager.SetGlobalSearchCriterion(criterion);
				}
			}
			else
			{
				foreach (var page in template.Pages)
				{
					var criterion = dataProvider.SearchCriteriaManager.GetPerPageSearchCriterion(page);
					if (RemoveMissingCatalogValues(criterion, dataProvider.InspectionPlanService))
					{
						dataProvider.SearchCriteriaManager.SetPerPageSearchCriterion(page, criterion);
					}
				}
			}
		}

		/// <summary>
		/// Checks the base criteria and every AMS layer's criteria, and reports whether any of them
		/// lost a value.
		/// </summary>
		private static bool RemoveMissingCatalogValues(MeasurementSearchCriteria.SearchCriterion criterion, IInspectionPlanLookupService service)
		{
			bool invalidValuesRemoved = RemoveMissingCatalogValues(criterion.BaseSearchCriteriaDescription, service);
			criterion.AmsSearchCriteria.Values.ForEach(delegate(AmsSearchCriteriaDescription amsCriteria)
			{
				// The non-short-circuit |= makes sure every AMS criteria description is processed,
				// even after an earlier one has already reported a removal.
				invalidValuesRemoved |= RemoveMissingCatalogValues(amsCriteria, service);
			});
			return invalidValuesRemoved;
		}

		/// <summary>
		/// Covers both the list of filter conditions and the optional specific-selection condition.
		/// </summary>
		private static bool RemoveMissingCatalogValues(ISearchCriteriaDescription criteria, IInspectionPlanLookupService service)
		{
			bool invalidValuesRemoved = false;
			criteria.FilterConditions.ForEach(delegate(AttributeConditionDescription cond)
			{
				invalidValuesRemoved |= RemoveMissingCatalogValues(cond, service);
			});
			if (criteria.SpecificSelection != null)
			{
				invalidValuesRemoved |= RemoveMissingCatalogValues(criteria.SpecificSelection.SpecificAttributeConditionSearch, service);
			}
			return invalidValuesRemoved;
		}

		private static bool RemoveMissingCatalogValues(AttributeConditionDescription cond, IInspectionPlanLookupService service)
		{
			// Conditions without a lookup service or without a value cannot hold stale catalog
			// keys, so they count as unchanged.
			if (service == null || cond == null || string.IsNullOrWhiteSpace(cond.Value))
			{
				return false;
			}
			// Only conditions on catalog attributes are affected; for other definitions the UUID
			// is null and catalog stays null.
			Guid? catalogUuid = (cond.Definition as CatalogAttributeDefinition)?.Catalog;
			Catalog catalog = catalogUuid.HasValue ? service.Catalogs[catalogUuid.Value] : null;
			if (catalog == null)
			{
				return false;
			}
			string[] conditionValues;
			try
			{
				conditionValues = cond.GetConditionValues();
			}
			catch
			{
				// can be caused by invalid opertator types
				return false;
			}
			List<string> updatedConditionValues = new List<string>(conditionValues.Length);
			bool valuesRemoved = false;
			foreach (var conditionValue in conditionValues)
			{
				// Each condition value is taken as an invariant short catalog key.
				short conditionKey = short.Parse(conditionValue, CultureInfo.InvariantCulture);
				if (catalog[conditionKey] != null)
				{
					updatedConditionValues.Add(conditionValue);
				}
				else
				{
					valuesRemoved = true;
				}
			}
			if (valuesRemoved)
			{
				// Example: the value "1; 7; 9" with key 7 missing from the catalog is rewritten as
				// "1; 9" and the method returns true.
				cond.Value = string.Join("; ", updatedConditionValues);
			}
			return valuesRemoved;
		}

		public static bool HasDefaultInspectionPlanFilter()
		{
			// A filter counts as configured when the configured default filter list has at least
			// one entry.
			return (QdbConfiguration.Configuration.DefaultInspectionPlanFilter.Length != 0);
		}

		/// <summary>
		/// Turns the configured default filter entries into conditions. Entries whose key has no
		/// definition in the model's configuration are skipped, and a disconnected model yields an
		/// empty array.
		/// </summary>
		public static AttributeConditionDescription[] GetDefaultInspectionPlanFilterCriteria(IAbstractInspectionPlanModel model)
		{
			List<AttributeConditionDescription> criteria = new List<AttributeConditionDescription>();

			if (HasDefaultInspectionPlanFilter() && model.IsConnected)
			{
				foreach (DefaultInspectionPlanFilterEntry entry in QdbConfiguration.Configuration.DefaultInspectionPlanFilter)
				{
					AbstractAttributeDefinition def = model.Configuration.GetDefinition(entry.Key);
					if (def != null)
					{
						criteria.Add(new AttributeConditionDescription(def, entry.Operation, entry.Value));
					}
				}
			}
			return criteria.ToArray();
		}

		/// <summary>
		/// Tells whether a filter restricts the inspection plan. With includeDefaultFilters set and
		/// defaults configured, conditions on default-filter keys do not count. A filter without
		/// characteristic criteria counts as filtered in that case, because the defaults will
		/// apply.
		/// </summary>
		public static bool HasInspectionPlanFilter(InspectionPlan.Filter.Filter filter, bool includeDefaultFilters)
		{
			if (filter == null)
			{
				return (false);
			}
			bool hasFilter = filter.HasConditions;
			if (includeDefaultFilters && HasDefaultInspectionPlanFilter())
			{
				if (filter.CharacteristicCriterias.Length > 0)
				{
					// A clone is filtered so that the caller's filter keeps its characteristic
					// criteria.
					var filterClone = InMemorySnapshot.Clone(filter);
					//build a clone of the original filter without the defaultfilter keys
					var defaultFilterKeys = QdbConfiguration.Configuration.DefaultInspectionPlanFilter.Select(df => df.Key).ToArray();
					filterClone.CharacteristicCriterias = filter.CharacteristicCriterias.Where(f => !defaultFilterKeys.Contains(f.Definition.Key)).ToArray();
					hasFilter = filterClone.HasConditions;
				}
				// No characteristic criteria at all means the default filter itself applies, so
				// the result is forced to true.
				if (!hasFilter && filter.CharacteristicCriterias.Length == 0)
				{
					hasFilter = true;
				}
			}

			return hasFilter;
		}

		/// <summary>
		/// Returns (measurement point count, characteristic count) for the point paths given. A
		/// point counts as a measurement point when at least one later point whose name matches the
		/// child pattern sits directly under it, and the point's own parent is a group.
		/// </summary>
		public static Tuple<int, int> GetMeasPointAndCharacteristicCount(PathInformation[] paths)
		{
			int charCount = 0;
			var charCountPerGroup = new Dictionary<PathInformation, int>();
			if (paths != null)
			{
				foreach (var path in paths.Where(i => i.Type == InspectionPlanEntity.Point))
				{
					charCount++;
					//counting
					if (!charCountPerGroup.ContainsKey(path))
						charCountPerGroup.Add(path, 0);
					if (MeasurementPointHelper.MatchesMeasurementPointChildNamePattern(path.Name))
					{
						var parent = path.ParentPath;
						// The parent must already be in the dictionary, so parent paths have to
						// come before their children in the array; a child listed first is not
						// counted.
						if (charCountPerGroup.ContainsKey(parent) && parent.ParentPath.Type == InspectionPlanEntity.Group)
						{
							charCountPerGroup[parent]++;
						}
					}
				}
			}
			//calculate chracteristic and MP count
			int mpCount = charCountPerGroup.Values.Count(v => v > 0);
			// Example: G/MP1, G/MP1/X and G/MP1/Y with matching child names give charCount 3, and
			// MP1 gets 2 children. That is one measurement point, so the result is (1, 2).
			charCount = charCount - mpCount; //remove MPs from charcount

			return new Tuple<int, int>(mpCount, charCount);
		}

		/// <summary>
		/// Returns the longest path prefix shared by all entities. Null or empty input gives Root,
		/// and a single entity gives its own full path.
		/// </summary>
		public static PathInformation FindCommonParent(IReadOnlyList<IInspectionPlanEntity> entities)
		{
			if (entities == null) return PathInformation.Root;
			if (entities.Count == 0) return PathInformation.Root;
			if (entities.Count == 1) return entities[0].Path;

			PathInformation path = PathInformation.Root;

			int depth = 0;
			while (true)
			{
				// Once the first entity's path runs out, its whole path is the common prefix, so
				// the loop stops there.
				if (entities[0].Path.Count <= depth)
					return path;

				PathElement pathElement = entities[0].Path[depth];
				for (int i = 1; i < entities.Count; i++)
				{
					// Example: /A/B/C and /A/B/D match at depths 0 and 1 and differ at depth 2, so
					// /A/B is returned.
					if (entities[i].Path.Count <= depth || entities[i].Path[depth] != pathElement)
					{
						return path;
					}
				}

				depth++;
				// The element is added only after all entities have matched it at this depth.
				path += pathElement;
			}
		}

		/// <summary>
		/// Formats a date as the label of its time bucket. The value is truncated to the start of
		/// its day, hour, minute or month, then formatted with a resource format string chosen by
		/// appearance. Range types not handled by the switch return "".
		/// </summary>
		public static string GetDateTimeDisplayString(DateTimeRange dateTimeRange, DateTime value, XAxisTextAppearance appearance = XAxisTextAppearance.ShortText)
		{
			string result = "";
			if (dateTimeRange != null)
			{
				switch (dateTimeRange.Type)
				{
					case DateTimeRange.DateTimeRangeType.Days:
						// Example: 14:37 on a given day is cut to that day's midnight before
						// formatting, so every value of the same day gets the same label.
						value = new DateTime(value.Year, value.Month, value.Day);
						if (appearance == XAxisTextAppearance.LongText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Days_Long"));
						else if (appearance == XAxisTextAppearance.ShortText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Days_Short"));
						else result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Days_Default"));
						break;
					case DateTimeRange.DateTimeRangeType.Hours:
						value = new DateTime(value.Year, value.Month, value.Day, value.Hour, 0, 0);
						if (appearance == XAxisTextAppearance.LongText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Hours_Long"));
						else if (appearance == XAxisTextAppearance.ShortText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Hours_Short"));
						else result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Hours_Default"));
						break;
					case DateTimeRange.DateTimeRangeType.Minutes:
						value = new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);
						if (appearance == XAxisTextAppearance.LongText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Minutes_Long"));
						else if (appearance == XAxisTextAppearance.ShortText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Minutes_Short"));
						else result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Minutes_Default"));
						break;
					case DateTimeRange.DateTimeRangeType.Weeks:
						// Weeks use the calendar week and its year from DateTimeRange, because a
						// week number alone can belong to the neighbouring year.
						DateTimeRange.CalendarWeek week = DateTimeRange.GetWeekOfYear(value);
						if (appearance == XAxisTextAppearance.LongText) result = ResourceHelper.Format(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Weeks_Long", week.Week, week.Year);
						else if (appearance == XAxisTextAppearance.ShortText) result = ResourceHelper.Format(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Weeks_Short", week.Week);
						else result = ResourceHelper.Format(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Weeks_Default", week.Week);
						break;
					case DateTimeRange.DateTimeRangeType.Months:
						value = new DateTime(value.Year, value.Month, 1);
						if (appearance == XAxisTextAppearance.LongText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Months_Long"));
						else if (appearance == XAxisTextAppearance.ShortText) result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Months_Short"));
						else result = value.ToString(ResourceHelper.Get(typeof(QdbDataProviderHelper), "DateTimeDisplayFormatString_Months_Default"));
						break;
					case DateTimeRange.DateTimeRangeType.DayOfWeek:
						// Day names come from the UI culture, unlike the other branches, which
						// format with resource strings.
						if (appearance == XAxisTextAppearance.LongText) result = CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(value.DayOfWeek);
						else if (appearance == XAxisTextAppearance.ShortText) result = CultureInfo.CurrentUICulture.DateTimeFormat.GetAbbreviatedDayName(value.DayOfWeek);
						else result = CultureInfo.CurrentUICulture.DateTimeFormat.GetShortestDayName(value.DayOfWeek);
						break;
				}
			}
			else
			{
				// Without a range, the short date and long time are written one after the other.
				// They are separated by a space for LongText, and by a line break otherwise,
				// giving a two-line axis label.
				var resultBuilder = new StringBuilder();
				if (appearance == XAxisTextAppearance.LongText)
				{
					resultBuilder.Append(value.ToShortDateString()).Append(" ").Append(value.ToLongTimeString());
				}
				else
				{
					resultBuilder.Append(value.ToShortDateString()).AppendLine().Append(value.ToLongTimeString());
				}
				result = resultBuilder.ToString();
			}
			return result;
		}

		/// <summary>
		/// Lists selectable values for an attribute. For a catalog attribute these are the
		/// catalog's entries in description order. For the definition with key 12005 they are the
		/// catalogs themselves, with the UUID as value and the name as display text. Anything else
		/// gives an empty array.
		/// </summary>
		public static SampleValue[] GetCatalogAttributeSampleValues(
			Configuration configuration,
			CatalogCollection catalogs,
			AbstractAttributeDefinition definition)
		{
			if (catalogs == null || configuration == null) return new SampleValue[] { };
			var attributeDefinition = definition as CatalogAttributeDefinition;
			if (attributeDefinition != null)
			{
				Catalog catalog = catalogs[attributeDefinition.Catalog];
				if (catalog?.CatalogEntries != null)
				{
					// The entries are sorted as CatalogEntryDescription objects, so the order
					// follows that type's comparison and not the raw keys.
					return catalog.CatalogEntries.
						Select(e => new CatalogEntryDescription(e, configuration.CatalogAttributes)).
						OrderBy(e => e).
						Select(e => new SampleValue(e)).
						ToArray();
				}
				return new SampleValue[] { };
			}
			if (definition.Key == 12005)
			{
				return catalogs.Select(cat => new SampleValue(cat.Uuid.ToString(), cat.Name)).ToArray();
			}
			return new SampleValue[] { };
		}

		/// <summary>
		/// Redirects a dfm/dfs connection to a file of the same name in alternativeDirectory. If
		/// only a .qdb of that name exists there, a temporary dfs is built from it and the
		/// connection is pointed at that file. Connections with other extensions, or with searching
		/// turned off, are left unchanged.
		/// </summary>
		public static void CheckForDatabaseFileInitialization(DatabaseConnection connection, IDatabaseFileHandling databaseFileHandling,
			IQualityDatabaseFactory qualityDatabaseFactory, string alternativeDirectory, bool searchAlternativeFile, Notifier notifier,
			System.ComponentModel.CancelEventArgs e)
		{
			if (String.IsNullOrWhiteSpace(connection.DatabaseUrl))
			{
				return;
			}

			string originalDatabaseUrl = connection.DatabaseUrl;
			// LocalPath turns the file URL into a file system path, so the extension and file name
			// can be checked.
			string pathToDfm = new Uri(connection.DatabaseUrl).LocalPath;
			if (!string.Equals(Path.GetExtension(pathToDfm), ".dfm", StringComparison.OrdinalIgnoreCase)
			&& !string.Equals(Path.GetExtension(pathToDfm), ".dfs", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
			if (!searchAlternativeFile)
			{
				return;
			}

			//at first search for dfs
			string pathToAlternativeDfs = Path.GetFullPath(alternativeDirectory + Path.DirectorySeparatorChar + Path.GetFileName(pathToDfm));
			if (File.Exists(pathToAlternativeDfs))
			{
				// The original URL is kept in OriginalDatabaseUrl so the connection still knows
				// which database it stands for.
				connection.DatabaseUrl = new Uri(pathToAlternativeDfs).ToString();
				connection.OriginalDatabaseUrl = originalDatabaseUrl;
				return;
			}
			//...than for qdb (converting to dfs)
			string pathToQdb = Path.ChangeExtension(pathToAlternativeDfs, "qdb");
			if (File.Exists(pathToQdb))
			{
				//store original dfm-path
				if (String.IsNullOrEmpty(connection.OriginalDatabaseUrl))
				{
					// The URL is stored before the conversion starts, so OriginalDatabaseUrl is
					// filled even when the import below fails and the URL stays unchanged.
					connection.OriginalDatabaseUrl = connection.DatabaseUrl;
				}

				try
				{
					//inizialize from qdb
					string temporaryDfsFile = InitializeDfsFromQdb(databaseFileHandling, qualityDatabaseFactory, pathToQdb, notifier, e);

					//use tempDfm instead of original dfm (e.g. readonly dfm from resource-foulder)
					connection.DatabaseUrl = new Uri(temporaryDfsFile).ToString();
					connection.OriginalDatabaseUrl = originalDatabaseUrl;
					// IsTemporary marks the connection as pointing at a generated copy rather than
					// the database it was configured with.
					connection.IsTemporary = true;

					//schedule deletion of tempDfm
					Zenlelio.WELVIREL.Globals.ApplicationInteropHelper.ScheduleExitAction(
						delegate
						{
							// The temporary dfs lives only until the application exits, when it is
							// deleted through the database file handling.
							databaseFileHandling.DeleteDatabase(temporaryDfsFile, DatabaseFileType.Dfs);
						});
				}
				catch (Exception ex)
				{
					// Failures are reported through the notifier and not rethrown, so the
					// connection keeps its original URL.
					notifier.Error(ex, ResourceHelper.Get<DataProvider>("OperationFailed") + Environment.NewLine + Environment.NewLine + ex.Message);
				}
			}
		}

		/// <summary>
		/// Picks a place for the temporary dfs and fills it from the qdb. It first tries
		/// "~name.&lt;process id&gt;.dfs" next to the qdb, and falls back to a GUID-named file in
		/// the temp folder.
		/// </summary>
		private static string InitializeDfsFromQdb(IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory, string pathToQdb, Notifier notifier, System.ComponentModel.CancelEventArgs e)
		{
			// The process id in the name keeps two running instances from sharing the same
			// temporary file.
			string temporaryDfsFile = Path.GetDirectoryName(pathToQdb) + "\\~" + Path.GetFileNameWithoutExtension(pathToQdb) + "." + Process.GetCurrentProcess().Id + ".dfs";

			try
			{
				//test for write permissions
				using (FileStream fS = new FileStream(temporaryDfsFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None, bufferSize: 4096, options: FileOptions.DeleteOnClose))
				{
				}
			}
			catch (UnauthorizedAccessException)
			{
				//stay quite - use TempPath
				temporaryDfsFile = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString("n") + ".dfs";
			}
			catch (IOException)
			{
				//stay quite - use TempPath
				temporaryDfsFile = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString("n") + ".dfs";
			}

			// The connection built here is used only for the import. The dfs is left writable
			// because makeReadonly is false.
			CreateDfsFile(databaseFileHandling, qualityDatabaseFactory, pathToQdb, new DatabaseConnection() { Name = "", DatabaseUrl = new Uri(temporaryDfsFile).AbsoluteUri }, false, notifier, e);
			return temporaryDfsFile;
		}

		/// <summary>
		/// Creates a dfs file based on a qdb file
		/// </summary>
		public static void CreateDfsFile(IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory, string qdbFile, DatabaseConnection databaseConnection, bool makeReadonly, Notifier notifier, System.ComponentModel.CancelEventArgs e)
		{
			// Both services are needed for every step below, so they are checked before any file
			// is touched.
			if (databaseFileHandling == null) throw new ArgumentNullException("databaseFileHandling");
			if (qualityDatabaseFactory == null) throw new ArgumentNullException("qualityDatabaseFactory");
			string databasePath = new Uri(databaseConnection.DatabaseUrl).LocalPath;

			// The file is deleted first so a leftover from an earlier run is replaced by a fresh
			// database.
			using (notifier.PushMessage(ResourceHelper.Get<DataProvider>("CreatingTempDfm")))
			{
				databaseFileHandling.DeleteDatabase(databasePath, DatabaseFileType.Dfs);
				databaseFileHandling.CreateDatabase(databasePath, DatabaseFileType.Dfs);
			}
			// Cancellation is checked between the steps. Returning early leaves a partly built
			// file and skips the read-only flag at the end.
			if (e.Cancel) return;

			using (notifier.PushMessage(ResourceHelper.Get<DataProvider>("InitializingTempDfm")))
			{
				// The database is initialized from the qdb file before any data is imported into
				// it.
				databaseFileHandling.InitializeDatabase(databasePath, qdbFile, DatabaseFileType.Dfs);
			}
			if (e.Cancel) return;

			using (notifier.PushMessage(ResourceHelper.Get<DataProvider>("ImportingTempDfm")))
			{
				//prepare qdb instance
				//can be called outside of the ui-thread with null for the servicecontext
				ILoginRequestHandler loginRequestHandler = LoginRequestHandlerFactory.CreateWithoutContext();
				WritableInspectionPlanModel inspectionPlanModel = new WritableInspectionPlanModel(qualityDatabaseFactory);
				// The model must be connected before Restore can write the inspection plan into
				// it.
				inspectionPlanModel.Connect(databaseConnection, loginRequestHandler);
				if (e.Cancel) return;

				//import dfm
				using (var qualityDatabase = qualityDatabaseFactory.CreateQualityDatabase(databaseConnection, loginRequestHandler))
				{
					// ImageProvider restores the qdb content under the root path. Import errors
					// are passed to HandleQdbImportError, which lets the user choose abort, retry
					// or ignore.
					new ImageProvider(
						qualityDatabaseFactory,
						databaseConnection,
						qualityDatabase.DataServiceRest,
						qualityDatabase.RawDataServiceRest,
						notifier)
						.Restore(inspectionPlanModel, qdbFile, PathInformation.Root, null, e, HandleQdbImportError);
				}
				if (e.Cancel) return;
			}

			// The read-only flag is set last, because the import needs write access.
			databaseFileHandling.SetReadonly(databasePath, DatabaseFileType.Dfs, makeReadonly);

		}

		/// <summary>
		/// Asks the user how to continue after an import error. Any dialog result other than Abort
		/// or Ignore leads to Retry.
		/// </summary>
		static ErrorOption HandleQdbImportError(Exception ex)
		{
			ErrorOption errorOption = ErrorOption.Retry;
			var result = System.Windows.Forms.MessageBox.Show(ResourceHelper.Format(typeof(QdbDataProviderHelper), "ErrorHandler_Text", ex.Message), ResourceHelper.Format(typeof(QdbDataProviderHelper), "ErrorHandler_Caption"), MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question);
			switch (result)
			{
				case DialogResult.Abort:
					errorOption = ErrorOption.Abort;
					break;
				case DialogResult.Retry:
					errorOption = ErrorOption.Retry;
					break;
				case DialogResult.Ignore:
					errorOption = ErrorOption.Ignore;
					break;
			}
			return errorOption;
		}

		/// <summary>
		/// Creates a dfs file based on a qdb file.
		/// Output is shown via StatusDialog.
		/// </summary>
		public static bool CreateDfsFileWithStatusDialog(System.Windows.Forms.Control owner, IDatabaseFileHandling databaseFileHandling, IQualityDatabaseFactory qualityDatabaseFactory, string qdbFile, DatabaseConnection databaseConnection, bool makeReadonly)
		{
			// success is set inside the dialog's work callback and read only after ShowDialog
			// returns.
			bool success = false;

			Notifier notifier;
			using (StatusDialog dialog = new StatusDialog())
			{
				// The notifier is taken from the dialog before Initialize, so the work callback
				// reports progress into this dialog.
				notifier = dialog.Notifier;
				// The dialog runs this callback and supplies the CancelEventArgs that
				// CreateDfsFile checks between its steps.
				dialog.Initialize((sender, e) =>
				{
					try
					{
						CreateDfsFile(databaseFileHandling, qualityDatabaseFactory, qdbFile, databaseConnection, makeReadonly, notifier, e);
						success = true;
					}
					catch (Exception ex)
					{
						success = false;
						// Exceptions are shown to the user and not rethrown; the caller only sees
						// false.
						ShowMessageBox(owner, ex);
					}
				});

				//show dialog
				dialog.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
				// With an owner the dialog is modal to that control and centred on it; otherwise
				// it is centred on the screen.
				if (owner != null) dialog.ShowDialog(owner);
				else dialog.ShowDialog();
			}

			return success;
		}

		/// <summary>
		/// Shows the error on the owner's UI thread. If the owner needs an Invoke, the method calls
		/// itself through Invoke and returns.
		/// </summary>
		private static void ShowMessageBox(Control control, Exception ex)
		{
			if (control != null && control.InvokeRequired)
			{
				control.Invoke(new Action<Control, Exception>(ShowMessageBox), control, ex);
				return;
			}

			// The inner exception's message is preferred, falling back to the outer message when
			// there is no inner exception.
			System.Windows.Forms.MessageBox.Show(control, ex.InnerException?.Message ?? ex.Message, ResourceHelper.Get<DataProvider>("OperationFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		/// <summary>
		/// Returns the nearest ancestor of type T, or null. Only the first match is considered, and
		/// the search does not go past it.
		/// </summary>
		public static T GetParentElementOfType<T>(Element.Element element) where T : class
		{
			for (Element.Element parent = element.Parent; parent != null; parent = parent.Parent)
			{
				var foundElement = parent as T;
				if (foundElement != null)
				{
					//if parent is child of groupedElement than page will be pointing to a generatedpage
					var generatedPage = parent.Page as GeneratedPage;
					if (generatedPage != null)
					{
						//use non-generated instance of element which are stored in groupSource.StructuredElements
						return ElementFinder.Find(generatedPage.ParentPage, parent.ID) as T;
					}
					//else use non-generated instance normally
					return foundElement;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the entity unchanged unless it is a point and the deviation settings are active.
		/// Otherwise it returns a copy whose nominal is 0 and whose limits are shifted so that
		/// measured deviations can be plotted.
		/// </summary>
		public static IInspectionPlanEntity ApplyShowDeviationSettingsToEntity
			(IInspectionPlanEntity entity, ShowDeviationsConfig settings)
		{
			if (entity == null || entity.Type != InspectionPlanEntity.Point || settings == null || !settings.IsActive) return entity;

			// use nominal (2101) with subtracted tolerances
			if (settings.ShowDeviationsMode == ShowDeviationsMode.DeviationFromNominalValue)
			{
				double? nominal = entity.GetNominal();
				// Without a nominal value no deviation can be computed, so the original entity is
				// returned.
				if (nominal.HasValue)
				{
					var tolerances = entity.GetTolerances();
					// Example: nominal 10 with LowerTol 9.8 and UpperTol 10.3 gives limits of -0.2
					// and 0.3 around a nominal of 0.
					return new SimpleInspectionPlanEntity(entity, entity.Parent) { [(ushort)2101] = 0
																, [WellKnownKeys.Characteristic.LowerSpecificationLimit] = tolerances.LowerTol - nominal
																, [WellKnownKeys.Characteristic.UpperSpecificationLimit] = tolerances.UpperTol - nominal
																};
				}
			}
			else if (settings.ShowDeviationsMode == ShowDeviationsMode.DeviationFromReferenceMeasurement)
			{
				var tolerances = entity.GetTolerances();
				// When either reference tolerance is set, both are replaced by the settings' pair,
				// and the other side may then be null.
				if (settings.LowerReferenceTolerance != null || settings.UpperReferenceTolerance != null)
				{
					tolerances = new Common.Tolerance(settings.LowerReferenceTolerance, settings.UpperReferenceTolerance);
				}
				// In reference mode the warning limits are cleared; the specification limits are
				// the tolerances themselves, not values shifted by the nominal.
				return new SimpleInspectionPlanEntity(entity, entity.Parent) { [(ushort)2101] = 0
															, [WellKnownKeys.Characteristic.LowerSpecificationLimit] = tolerances.LowerTol
															, [WellKnownKeys.Characteristic.UpperSpecificationLimit] = tolerances.UpperTol
															, [WellKnownKeys.Characteristic.LowerWarningLimit] = null
															, [WellKnownKeys.Characteristic.UpperWarningLimit] = null
															};
			}
			return entity;
		}

		#endregion

		#region data display

		/// <summary>
		/// Returns "" for null and a localized name for the root. Otherwise it returns the last
		/// path element's name in short form, or the full path text in long form.
		/// </summary>
		public static string GetDataDisplayName(PathInformation path, bool longFormat)
		{
			if (path == null)
			{
				return "";
			}
			if (path.IsRoot)
			{
				return ResourceHelper.Get<DataBinding.DataBinding>("RootPart");
			}
			if (!longFormat)
			{
				return path.Name;
			}
			return path.ToString();
		}

		public static bool IsMatchingDataDisplayName(DataName dataName, Regex regex)
		{
			// Matches when the regex hits any single path element, not the joined path text.
			return !dataName.IsEmpty && dataName.Path.Any((PathElement pathElement) => regex.IsMatch(pathElement.Value));
		}

		public static DataName ReplaceDataDisplayName(DataName dataName, Regex regex, string replacement)
		{
			if (dataName.IsEmpty)
			{
				return dataName;
			}
			// The regex replacement is applied to each path element on its own, the element types
			// are kept, and a new DataName is returned. Empty names are returned as they are.
			return new DataName(new PathInformation(dataName.Path.Select((PathElement pathElement) => new PathElement(pathElement.Type, regex.Replace(pathElement.Value, replacement))).ToList()));
		}

		#endregion

		#region page filter

		/// <summary>
		/// Uses the end date of a date-based search criterion when there is one, and the current
		/// time otherwise. The label says which of the two was used.
		/// </summary>
		public static MeasurementFilterReferenceDate GetMeasurementFilterReferenceDateInfo(this DataProvider dataProvider, MeasurementSearchCriteria.SearchCriteriaSelector searchCriteriaSelector)
		{
			// The measurement query is passed as a delegate, so it runs only when the criterion is
			// date-based.
			DateTime? searchCriteriaEndDate = GetMeasurementFilterReferenceEndDate(() => dataProvider.MeasurementService.GetAllMeasurements(searchCriteriaSelector), dataProvider.SearchCriteriaManager, searchCriteriaSelector);
			if (searchCriteriaEndDate != null)
			{
				return new MeasurementFilterReferenceDate(ResourceHelper.Format<QdbResources>("SearchCriteriaEndDate", searchCriteriaEndDate), searchCriteriaEndDate.Value);
			}
			return new MeasurementFilterReferenceDate(ResourceHelper.Format<QdbResources>("CurrentDate", DateTime.Now), DateTime.Now);
		}

		public static DateTime? GetMeasurementFilterReferenceEndDate(Func<IMeasurementViewCollection> getViewCollection, ISearchCriteriaManager searchCriteriaManager, MeasurementSearchCriteria.SearchCriteriaSelector searchCriteriaSelector)
		{
			if (searchCriteriaManager == null)
			{
				throw new ArgumentNullException("searchCriteriaManager");
			}
			if (getViewCollection == null)
			{
				throw new ArgumentNullException("getViewCollection");
			}
			MeasurementSearchCriteria.SearchCriteriaDescription resultingSearchCriteria = searchCriteriaManager.GetResultingSearchCriteria(searchCriteriaSelector);
			// Criteria that are missing, not searched by date, or without date criteria have no
			// reference end date.
			if (resultingSearchCriteria == null || resultingSearchCriteria.SearchStrategy != MeasurementSearchCriteria.MeasurementSearchStrategy.ByDate || resultingSearchCriteria.DateSearchCriteria == null)
			{
				return null;
			}
			IMeasurementViewCollection mvc = getViewCollection();
			DateTime? lastMeasurementTime = mvc?.GetLastMeasurementTime();
			// The last measurement time may be null when there is no view collection. How
			// GetEndDate treats that is left to DateSearchCriteria.
			return resultingSearchCriteria.DateSearchCriteria.GetEndDate(lastMeasurementTime, MeasurementSearchCriteria.RangeLimitType.Inclusive);
		}

		#endregion

		/// <summary>
		/// Lists the values by which the element can be selected: one entry per configured
		/// selection attribute and bound characteristic, plus one entry for the AMS layer when the
		/// page offers layers.
		/// </summary>
		public static IEnumerable<ElementSelectionValue> GetElementSelectionCriteria(this DataProvider dataProvider, Element.Element elem)
		{
			if ((elem?.Page == null) || (dataProvider == null))
			{
				return Enumerable.Empty<ElementSelectionValue>();
			}

			var result = new List<ElementSelectionValue>();

			if (QdbConfiguration.Configuration.ElementSelectionAttributes.Any() == true)
			{
				DataName[] dataNames;
				if (elem is Element.Group)
				{
					// For a group, descendant elements bound to exactly one data name are
					// collected, and Distinct drops duplicates, so each characteristic is listed
					// once.
					dataNames = Globals.ElementFinder.FindAll(elem, true, true, false).Where(e => (e.DataBinding.CheckedDataNames.Count == 1))
						.Select(e => e.DataBinding.CheckedDataNames.First())
						.Distinct().ToArray();
				}
				else
				{
					dataNames = (elem.DataBinding.CheckedDataNames.Count == 1) ?
						new[] { elem.DataBinding.CheckedDataNames.First() } : new DataName[] { };
				}

				if (dataNames.Length > 0 && dataProvider.InspectionPlanService.IsConnected)
				{
					// Keys in the configured selection attributes that have no definition in the
					// inspection plan configuration are dropped by FilterNull.
					foreach (var attributeDefinition in QdbConfiguration.Configuration.ElementSelectionAttributes.Select(dataProvider.InspectionPlanService.Configuration.GetDefinition).FilterNull())
					{
						foreach (var dataName in dataNames)
						{
							var entity = dataProvider.InspectionPlanService.GetEntity(dataName.Path);
							if (entity != null)
							{
								int? sortId = null;

								object value = entity[attributeDefinition.Key];
								string valueString = Convert.ToString(value);

								if (attributeDefinition is CatalogAttributeDefinition)
								{
									// Catalog values are sorted by their catalog key; a value that
									// isn't a catalog entry, such as a missing one, sorts as 0.
									sortId = 0;

									if (value is CatalogEntry)
									{
										sortId = ((CatalogEntry)value).Key;
                                    }
									if (value == null)
									{
										// A missing catalog value gets the localized "Undefined"
										// text instead of the empty string from Convert.ToString.
										valueString = ResourceHelper.Get<CategorySelectionService.Category>("Undefined");
									}
								}

								// Values that are still empty get a localized placeholder, so the
								// entry is never shown without a name.
								if (string.IsNullOrEmpty(valueString))
								{
									valueString = ResourceHelper.Get<DataProvider>("EmptyValue");
								}

								result.Add(new ElementSelectionValue(
									$"{ResourceHelper.Get<DataProvider>("SelectByCharacteristicAttribut")} {attributeDefinition.Description}",
									valueString,
									valueString,
									new[] { elem },
									null,
									sortId));
							}
						}
					}
				}
			}

			if (dataProvider.SearchCriteriaManager.GetAvailableAmsLayers(elem.Page).Any())
			{
				// The layer is looked up for this element on its page.
				AmsLayer amsLayer = dataProvider.SearchCriteriaManager.GetAmsLayer(MeasurementSearchCriteria.SearchCriteriaSelector.Create(elem.Page, elem));
				if (amsLayer != null)
				{
					result.Add(new ElementSelectionValue(
						ResourceHelper.Get<QdbResources>("AdvancedMeasurementSelection"),
						amsLayer.ID,
						amsLayer.Name,
						new[] { elem },
						amsLayer.CreateImage(),
						0));
				}
				else
				{
					// Without a layer, an entry with an empty link ID and sort id 1 is added, so
					// it sorts after an actual layer, which uses sort id 0.
					result.Add(new ElementSelectionValue(
						ResourceHelper.Get<QdbResources>("AdvancedMeasurementSelection"),
						LinkID.Empty,
						ResourceHelper.Get<DataProvider>("WithoutValue"),
						new[] { elem },
						null,
						1));
				}
			}

			return result;
		}
	}
}
