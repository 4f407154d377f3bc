/*
 * Extension helpers for inspection-plan selections and models. They filter selected paths by
 * entity type, expand characteristics to their nested child characteristics, load ACLs and watch
 * state into the tree view model, and build clipboard data objects. CreateDataObject cuts the
 * selection down to top-level entries and fetches parts and characteristics through one quality
 * database connection. It links each fetched item to its parent mapping, renames clashing names,
 * rewrites paths from the copied names only, and stores the items, and optionally their ACLs, as
 * XML in the data object. A separate helper lists chart configurations and adds an automatic
 * 3-sigma entry.
 */
using JobService;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using QdbInterfaces;
using QdbSecurityService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using static Zenlelio.WELVIREL.PiWeb.Api.DataService.Converters.PathInformationExtension;
using static Zenlelio.WELVIREL.PiWeb.Api.DataService.Converters.SoapConverter;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Api.Common;
using Zenlelio.DortaRa.Statistics.ControlChart.Configuration;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class InspectionPlanExtensions
	{
		public static PathInformation[] GetSelectedParts(this InspectionPlanViewModel tree)
		{
			return GetSelectedParts(tree.SelectedPaths);
		}

		public static PathInformation[] GetSelectedParts(this IEnumerable<PathInformation> paths)
		{
			// A null sequence gives an empty array instead of throwing. Only entries whose Type is
			// Part are kept.
			return (paths ?? Enumerable.Empty<PathInformation>()).Where(p => p.Type == InspectionPlanEntity.Part).ToArray();
		}

		public static PathInformation[] GetSelectedCharacteristics(this InspectionPlanViewModel tree)
		{
			return GetSelectedCharacteristics(tree.SelectedPaths);
		}

		public static PathInformation[] GetSelectedCharacteristics(this IEnumerable<PathInformation> paths)
		{
			return (paths ?? Enumerable.Empty<PathInformation>()).Where(p => p.Type == InspectionPlanEntity.Characteristic).ToArray();
		}

		/// <summary>
		/// Gathers the selected characteristics and all their characteristic descendants into a
		/// HashSet, so an entity reached twice appears once. Parts and other types in the input are
		/// dropped. The order of the returned array is not defined.
		/// </summary>
		public static IInspectionPlanEntity[] GetSelectedCharacteristicsWithChildren(this IEnumerable<IInspectionPlanEntity> entities, AbstractInspectionPlanModel model)
		{
			HashSet<IInspectionPlanEntity> characteristics = new HashSet<IInspectionPlanEntity>();
			List<IInspectionPlanEntity> selectedCharacteristics = entities.Where(p => p.Type == InspectionPlanEntity.Characteristic).ToList();
			if (selectedCharacteristics.Count > 0)
			{
				foreach (IInspectionPlanEntity child in selectedCharacteristics.ToArray())
				{
					AddChildren(model, characteristics, child.Path);
				}
			}
			// Selected entries are added only if IsCharacteristic also holds for them, while their
			// descendants were already added during the walk.
			characteristics.UnionWith(selectedCharacteristics.Where(c => c.IsCharacteristic()));
			return characteristics.ToArray();
		}

		public static PathInformation[] GetSelectedCharacteristicsWithChildren(this InspectionPlanViewModel tree, AbstractInspectionPlanModel model)
		{
			return GetSelectedCharacteristicsWithChildren(tree.SelectedPaths, model);
		}

		/// <summary>
		/// Path-based variant of the method above. A selected path that model[p] cannot resolve is
		/// dropped by FilterNull, but its children are still walked through AddChildren.
		/// </summary>
		public static PathInformation[] GetSelectedCharacteristicsWithChildren(this IEnumerable<PathInformation> paths, AbstractInspectionPlanModel model)
		{
			var characteristics = new HashSet<IInspectionPlanEntity>();
			var selectedCharacteristics = paths
				.Where(p => p.Type == InspectionPlanEntity.Characteristic)
				.ToList();
			if (selectedCharacteristics.Count > 0)
			{
				foreach (PathInformation child in selectedCharacteristics.ToArray())
				{
					AddChildren(model, characteristics, child);
				}
			}
			characteristics.UnionWith(selectedCharacteristics
				.Select(p => model[p])
				.FilterNull()
				.Where(InspectionPlanEntityExtensions.IsCharacteristic));
			return characteristics
				.Select(p => p.Path)
				.ToArray();
		}

		public static void AddChildren(this AbstractInspectionPlanModel model, HashSet<IInspectionPlanEntity> characteristics, PathInformation path)
		{
			// Only children that pass IsCharacteristic are added and descended into. Any other
			// child is skipped together with its whole subtree.
			foreach (IInspectionPlanEntity child in model.GetChildren(path).Where(p => p.IsCharacteristic()))
			{
				characteristics.Add(child);
				// Recurses unless the characteristic is known to have no children, so children that
				// exist or are not fetched yet are expanded further.
				if (model.HasChildren(child.Path) != InspectionPlanEntityChildrenState.NoChildren)
				{
					AddChildren(model, characteristics, child.Path);
				}
			}
		}

		/// <summary>
		/// True only when the characteristics share a characteristic as their common parent and,
		/// ignoring case, names ending in .X, .Y and .Z all occur. For example, Hole1.X, Hole1.Y
		/// and Hole1.z under characteristic Hole1 give true, and a missing .Z gives false. Extra
		/// characteristics do not change the result.
		/// </summary>
		public static bool IsMeasurementPoint(this PathInformation[] characteristics)
		{
			PathInformation parent = PathInformationExtension.FindCommonParent(characteristics);
			bool hasXChar = characteristics.Any(c => c.Name.EndsWith(".X", StringComparison.OrdinalIgnoreCase));
			bool hasYChar = characteristics.Any(c => c.Name.EndsWith(".Y", StringComparison.OrdinalIgnoreCase));
			bool hasZChar = characteristics.Any(c => c.Name.EndsWith(".Z", StringComparison.OrdinalIgnoreCase));
			return parent.Type == InspectionPlanEntity.Characteristic && hasXChar && hasYChar && hasZChar;
		}

		/// <summary>
		/// Returns null when ServiceInformation is null, when security is disabled, or when
		/// SecurityService is null. It also returns null when creating the connection or reading
		/// the ACLs throws, because the catch swallows every exception. Task.Run moves the
		/// connection setup and the synchronous GetAcls call onto the thread pool.
		/// </summary>
		public static async Task<Acl[]> GetSecurityInformation(this AbstractInspectionPlanModel model, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler)
		{
			if (qualityDatabaseFactory == null)
			{
				throw new ArgumentNullException(nameof(qualityDatabaseFactory));
			}
			if (loginRequestHandler == null)
			{
				throw new ArgumentNullException(nameof(loginRequestHandler));
			}
			if (model.ServiceInformation?.SecurityEnabled ?? false)
			{
				try
				{
					return await Task.Run(async () =>
					{
						using (IQualityDatabase qdb = await qualityDatabaseFactory.CreateQualityDatabaseAsync(model.Connection, loginRequestHandler))
						{
							return qdb.SecurityService?.GetAcls(new GetAcls());
						}
					});
				}
				catch
				{
					return null;
				}
			}
			return null;
		}

		public static async Task FetchSecurityInformationAsync(this AbstractInspectionPlanModel model, InspectionPlanViewModel tree, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler)
		{
			// The result is assigned as it is, so a failure or disabled security sets
			// SecurityInformation to null.
			Acl[] acls = await model.GetSecurityInformation(qualityDatabaseFactory, loginRequestHandler);
			tree.SecurityInformation = acls;
		}

		public static async Task FetchWatchInformationAsync(this AbstractInspectionPlanModel model, InspectionPlanViewModel tree, IQualityDatabaseFactory qualityDatabaseFactory, ILoginRequestHandler loginRequestHandler)
		{
			if (loginRequestHandler == null)
			{
				throw new ArgumentNullException(nameof(loginRequestHandler));
			}

			// Reset first, so watching stays unsupported when the job engine is missing,
			// JobServiceRest is null or the request fails before the flag is set.
			tree.IsWatchSupported = false;
			FeatureSwitch featureSwitches = await FeatureSwitch.AnalyzeAsync(model.Connection, qualityDatabaseFactory, loginRequestHandler);
			if (featureSwitches.IsJobEngineSupported)
			{
				try
				{
					using (IQualityDatabase qdb = await qualityDatabaseFactory.CreateQualityDatabaseAsync(model.Connection, loginRequestHandler))
					{
						if (qdb.JobServiceRest != null)
						{
							// Only jobs of the "watch" kind are requested. Each job contributes
							// its part UUID to WatchedParts.
							JobService.JobInformation[] watchJobs = await qdb.JobServiceRest.GetMyJobs("watch", CancellationToken.None);
							tree.IsWatchSupported = true;
							tree.WatchedParts = watchJobs.Select(j => j.PartUuid).ToList();
						}
					}
				}
				catch
				{
					// A failure clears WatchedParts. When the job engine is unsupported,
					// WatchedParts keeps its earlier value.
					tree.WatchedParts = null;
				}
			}
		}

		/// <summary>
		/// Joins the string forms of the paths with Environment.NewLine as plain text. For an empty
		/// collection nothing is appended and null is returned.
		/// </summary>
		public static IDataObject GetDefaultDataObject(ICollection<PathInformation> selectedPaths)
		{
            IDataObject result = null;

			StringBuilder copyPathInformations = new StringBuilder();
			foreach (PathInformation path in selectedPaths)
			{
				if (copyPathInformations.Length > 0)
				{
					copyPathInformations.Append(Environment.NewLine).Append(path);
				}
				else
				{
					copyPathInformations.Append(path);
				}
			}
			if (copyPathInformations.Length > 0)
			{
				result = new DataObject();
				result.SetData(typeof(string), copyPathInformations.ToString());
			}
			return result;
		}

		/// <summary>
		/// Walks from child up through its ancestors and compares each one with the list entries of
		/// the same depth. It stops once it is shallower than the shallowest entry. For example,
		/// with entries {/P1/} and child /P1/C1/, depth 2 finds no match and the parent /P1/
		/// matches, so the result is true. A child equal to an entry also counts. The list must not
		/// be empty, because Min throws on an empty sequence.
		/// </summary>
		private static bool IsBelowAny(this PathInformation child, IEnumerable<PathInformation> paths)
		{
			var pathsList = paths.ToList();
			int minParentDepth = pathsList.Min(p => p.Count);
			PathInformation search = child;
			while (search.Count >= minParentDepth)
			{
				if (pathsList.Where(p => p.Count == search.Count).Contains(search))
				{
					return true;
				}
				search = search.ParentPath;
			}
			return false;
		}

		private static IEnumerable<PathInformation> TopLevelOnly(this IEnumerable<PathInformation> paths)
		{
			// Materialised once because the whole list is scanned again for each element. For
			// example, {/P1/, /P1/C1/, /P2/} becomes {/P1/, /P2/}.
			var pathlist = paths.ToList();
			// Keeps a path unless it lies below another, shallower entry in the list.
			return pathlist.Where(p => !pathlist.Any(parent => p != parent && p.Count > parent.Count && p.IsBelow(parent)));
		}

		public static async Task<IDataObject> CreateDataObject(AbstractInspectionPlanModel inspectionPlan, ICollection<PathInformation> paths, ILoginRequestHandler loginRequestHandler, bool copyOnlyParts, bool includeRights, bool includeAdditionalData, Notifier notifier, CancellationToken ct)
		{
			if (loginRequestHandler == null)
			{
				throw new ArgumentNullException(nameof(loginRequestHandler));
			}

			// This may be null for an empty selection, and it is created later only if items were
			// fetched.
			IDataObject result = GetDefaultDataObject(paths);

			var topLevelItems = new HashSet<PathInformation>(TopLevelOnly(paths));
			// Only top-level parts are queried for parts. Top-level characteristics are reached
			// through their parent part in the characteristic query below.
			var topLevelParts = topLevelItems.Where(p => p.Type == InspectionPlanEntity.Part).ToList();
			notifier.SendMessage(ResourceHelper.Get<InspectionPlanHelpers>("FetchInspectionPlan"));

			Dictionary<PathInformation, ItemMapping> items;
			using (IQualityDatabase qdb = inspectionPlan.QualityDatabaseFactory.CreateQualityDatabase(inspectionPlan.Connection, loginRequestHandler))
			{
				var parts = new List<InspectionPlanBase>();
				var fetchedItems = new List<InspectionPlanBase>();
				ct.ThrowIfCancellationRequested();
				foreach (PathInformation parent in topLevelParts)
				{
					// UInt16.MaxValue is passed as the depth argument so that parts nested under
					// each top-level part are fetched too.
					parts.AddRange(await qdb.DataServiceRest.GetParts(parent, null, UInt16.MaxValue, null, false, ct));
				}
				fetchedItems.AddRange(parts);
				if (!copyOnlyParts)
				{
					// The query roots are the fetched part paths plus the parent parts of the
					// selected characteristics, cut to top-level paths so each subtree is queried
					// once. For example, /P1/, /P1/Sub/ and the parent /P2/ of a selected /P2/C1/
					// give the roots /P1/ and /P2/.
					var chars = TopLevelOnly(parts.Select(p => p.Path).Concat(paths.Where(p => p.Type == InspectionPlanEntity.Characteristic).Select(p => p.ParentPartPath)).Distinct()).ToList();
					var allCharacteristics = new List<InspectionPlanBase>();

					foreach (PathInformation ch in chars)
					{
						allCharacteristics.AddRange(await qdb.DataServiceRest.GetCharacteristics(ch, UInt16.MaxValue, null, false, ct));
						ct.ThrowIfCancellationRequested();
					}

					notifier.ProgressMode = ProgressMode.RelativePercent;
					// The progress scope covers the characteristic count, with one SetProgress
					// call per characteristic.
					notifier.PushScope(100, 0, allCharacteristics.Count);
					foreach (InspectionPlanBase item in allCharacteristics)
					{
						// A query returns every characteristic under its root, so only those at or
						// below a top-level selected entry are kept. With /P2/C1/ selected,
						// /P2/C2/ is fetched but dropped.
						if (item.Path.IsBelowAny(topLevelItems))
						{
							fetchedItems.Add(item);
						}
						notifier.SetProgress();
					}
				}

				// ToDictionary throws on duplicate keys, so this relies on the fetched paths being
				// distinct. The top-level filtering above keeps the query roots from overlapping.
				items = fetchedItems.ToDictionary(i => i.Path, i => new ItemMapping
				{
					Name = i.Path.Name,
					InspectionPlanBase = i
				});
				if (includeRights && qdb.SecurityService != null)
				{
					var sec = SecurityObjects.FetchFrom(qdb.SecurityService);
					foreach (KeyValuePair<PathInformation, ItemMapping> item in items)
					{
						// Each ACL is looked up by the item's UUID. Entries that end up null are
						// filtered out before serialisation.
						item.Value.Acl = sec.GetAclForPart(item.Value.InspectionPlanBase.Uuid);
						ct.ThrowIfCancellationRequested();
					}
				}
			}

			foreach (KeyValuePair<PathInformation, ItemMapping> item in items)
			{
				// The parent links let CreateRelativePath rebuild each path from the copied names
				// only.
				item.Value.Parent = items.GetValue(item.Value.InspectionPlanBase.Path.ParentPath);
			}
			var pathsCopied = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<PathInformation, ItemMapping> item in items)
			{
				// Relative paths are compared ignoring case. For example, /A/X/ and /B/X/ both
				// become X, so the one seen second gets a unique name, and only its last segment
				// is stored back into Name.
				var relativePath = item.Value.CreateRelativePath().ToString().TrimEnd('/');
				if (pathsCopied.Contains(relativePath))
				{
					relativePath = UniqueNameCreator.FindUniqueNameFixedFormat(relativePath, pathsCopied, StringComparison.OrdinalIgnoreCase);
					var parts = relativePath.Split('/');
					var lastPart = parts.Last();
					item.Value.Name = lastPart;
				}
				pathsCopied.Add(relativePath);
			}
			ct.ThrowIfCancellationRequested();

			items.ForEach(i =>
			{
				// Paths are rewritten only after all renames, so each item's path uses the final
				// names of all its ancestors. Doing this inside the rename loop could miss a
				// rename made later.
				i.Value.InspectionPlanBase.Path = i.Value.CreateRelativePath();
				if (i.Value.Acl != null)
				{
					// The ACL's part path is kept in step with the rewritten path, in its SOAP
					// form.
					i.Value.Acl.Part.Path = i.Value.InspectionPlanBase.Path.ToSoap();
				}
			});
			ct.ThrowIfCancellationRequested();

			if (includeRights)
			{
				Acl[] acls = items.Values.Select(i => i.Acl).FilterNull().ToArray();
				if (acls.Length > 0)
				{
					string xmlString = SerializationHelper.GetXML(acls);
					// Stored under a named clipboard format, separate from the plain text and the
					// inspection plan data.
					result.SetData("SerializedCopiedAclsArray", xmlString);
				}
			}
			ct.ThrowIfCancellationRequested();

			if (items.Count > 0)
			{
				//insert inspectionplanbase data to windows clipboard
				if (result == null)
				{
					result = new DataObject();
				}
				string xmlString = SerializationHelper.GetXML(items.Values.Select(i => i.InspectionPlanBase.ToSoap()).ToArray());
				// The items are converted to their SOAP form and stored as XML under their own
				// named format, next to any plain-text path list.
				result.SetData("SerializedInspectionPlanBaseArray", xmlString);
			}

			ct.ThrowIfCancellationRequested();
			return result;
		}

		/// <summary>
		/// Holds the copy name, which may have been renamed, the fetched entity, the parent mapping
		/// and the ACL. Name and Parent have private getters and are read only by
		/// CreateRelativePath.
		/// </summary>
		private class ItemMapping
		{
			public string Name { private get; set; }
			public InspectionPlanBase InspectionPlanBase { get; set; }
			public ItemMapping Parent { private get; set; }
			public Acl Acl { get; set; }

			/// <summary>
			/// Recurses to the root mapping and appends one element per level, using each mapping's
			/// Name and the entity's type. For example, C1 whose parent mapping is P1, and P1 has
			/// no parent, gives /P1/C1/, whatever lay above P1 originally.
			/// </summary>
			public PathInformation CreateRelativePath()
			{
				PathElement thisPath = new PathElement(InspectionPlanBase.Path.Type, Name);
				if (Parent == null)
				{
					return new PathInformation(thisPath);
				}
				return new PathInformation(Parent.CreateRelativePath().Append(thisPath));
			}
		}

		/// <summary>
		/// Returns an empty sequence for a null configuration. An exception while building the
		/// query leaves only the automatic entry.
		/// </summary>
		public static IEnumerable<ChartConfigurationViewModel> GetAvailableChartConfigurations(this StatisticsConfiguration statisticsConfiguration, SampleStatisticType sampleStatisticType)
        {
            if (statisticsConfiguration == null)
            {
                return new ChartConfigurationViewModel[0];
            }

            IEnumerable<ChartConfiguration> matchingChartConfigurations;
            try
            {
                matchingChartConfigurations = statisticsConfiguration.ControlChartConfiguration.ChartConfigurations.Where(x => x.SampleStatisticType == sampleStatisticType);
            }
            catch (Exception)
            {
                matchingChartConfigurations = Enumerable.Empty<ChartConfiguration>();
            }

            var matchingChartConfigurationsList = matchingChartConfigurations as IList<ChartConfiguration> ?? matchingChartConfigurations.ToList();

            var configurationsList = matchingChartConfigurationsList.Select(configuration => {
                bool isDefault = configuration.IsDefault();
                // Stored default configurations are wrapped and marked GlobalDefault, and every
                // other stored configuration is marked Custom.
                var config = (isDefault ? new DefaultControlChartConfiguration(configuration) as ChartConfiguration : configuration);
                var type = (isDefault ? ChartConfigurationType.GlobalDefault : ChartConfigurationType.Custom);
                
                return new ChartConfigurationViewModel(config, type);
            }).ToList();

            // An automatic 3-sigma entry is always added. It is typed Default3Sigma when no stored
            // configuration matches, and Network otherwise.
            var default3Sigma = new ChartConfigurationViewModel(new AutoControlChartConfiguration(sampleStatisticType), matchingChartConfigurationsList.IsNullOrEmpty() ? ChartConfigurationType.Default3Sigma : ChartConfigurationType.Network);
            configurationsList.Add(default3Sigma);

            // Sorted by the Type enum value. OrderBy is stable, so entries of equal type keep
            // their input order.
            return configurationsList.OrderBy(x => x.Type);
        }
	}
}
