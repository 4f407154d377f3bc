/*
 * Tracks a part path, the selected paths and two collections of inspection plan entities for
 * views, raising a change event each time one of them is replaced by a different instance. It
 * counts Changed events from any inspection plan model attached to it. Commits go through a
 * change-log dialog when versioning is on, and failures become error notifications. Static and
 * instance helpers filter a path selection into parts or characteristics, optionally adding
 * characteristic descendants found in a model. AddPartAsync asks for a name and, if needed, a
 * change log before adding a part under a parent path.
 */
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>
	/// Handles the commit and revert changes
	/// </summary>
	public class InspectionPlanService
	{
		#region Data

		private PathInformation _ParentPartPath;
		public event EventHandler? ParentPartPathChanged;

		private readonly IMessenger _Messenger;
		private readonly NotificationCollection _Notifications;
		private readonly TaskManagerViewModel _TaskManager;

		/// <summary>
		/// The collections start empty, and the setters below turn a null assignment into a new
		/// empty collection, so the getters never return null. The instance queries further down
		/// enumerate SelectedPaths without a null check and rely on this.
		/// </summary>
		private ICollection<IInspectionPlanEntity> _SelectedCharacteristics = new IInspectionPlanEntity[0];
		private IList<PathInformation> _SelectedPaths = new List<PathInformation>();
		private ICollection<IInspectionPlanEntity> _Characteristics = new IInspectionPlanEntity[0];

		public event EventHandler? SelectedCharacteristicsChanged;
		public event EventHandler? CharacteristicsChanged;
		public event EventHandler? SelectedPathsChanged;
		#endregion // Data

		#region Constructor

		/// <summary>
		/// Initialize a new InspectionPlanService.
		/// </summary>
		public InspectionPlanService(TaskManagerViewModel taskManager, NotificationCollection notifications, IMessenger messenger)
		{
			_Messenger = messenger;
			_Notifications = notifications;
			_TaskManager = taskManager;
		}

		/// <summary>
		/// Gets the parent part path.
		/// </summary>
		public PathInformation ParentPartPath
		{
			get => _ParentPartPath;
			set
			{
				// The comparison is by reference, so assigning the same instance again raises no
				// event even if its contents changed. Replacing it with an equal but different
				// instance does raise one.
				if (!ReferenceEquals(_ParentPartPath, value))
				{
					_ParentPartPath = value;
					ParentPartPathChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the selected characteristics.
		/// </summary>
		public ICollection<IInspectionPlanEntity> SelectedCharacteristics
		{
			get => _SelectedCharacteristics;
			set
			{
				if (!ReferenceEquals(_SelectedCharacteristics, value))
				{
					// Assigning null when the current value is not null stores a fresh empty array
					// and still raises the event.
					_SelectedCharacteristics = value ?? new IInspectionPlanEntity[0];
					SelectedCharacteristicsChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the selected paths.
		/// </summary>
		public IList<PathInformation> SelectedPaths
		{
			get => _SelectedPaths;
			set
			{
				if (!ReferenceEquals(_SelectedPaths, value))
				{
					_SelectedPaths = value ?? new List<PathInformation>();
					SelectedPathsChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Gets the characteristics.
		/// </summary>
		public ICollection<IInspectionPlanEntity> Characteristics
		{
			get => _Characteristics;
			set
			{
				if (!ReferenceEquals(_Characteristics, value))
				{
					_Characteristics = value ?? new IInspectionPlanEntity[0];
					CharacteristicsChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		
		/// <summary>
		/// Counter that increases whenever the inspection plan changes.
		/// </summary>
		public int InspectionPlanModelChangedCounter { get; private set; }

		/// <summary>
		/// Attaches the specified inspection plan.
		/// </summary>
		public void Attach(AbstractInspectionPlanModel inspectionPlan)
		{
			// Each call adds one more handler. Attaching the same model twice makes every change
			// count twice until it is detached as often.
			inspectionPlan.Changed += OnInspectionPlanModelChanged;
		}

		/// <summary>
		/// Detaches the specified inspection plan.
		/// </summary>
		public void Detach(AbstractInspectionPlanModel inspectionPlan)
		{
			inspectionPlan.Changed -= OnInspectionPlanModelChanged;
		}

		/// <summary>
		/// Handles the Changed event of the InspectionPlanModel control.
		/// </summary>
		private void OnInspectionPlanModelChanged(object? sender, EventArgs e)
		{
			// The counter wraps to 0 instead of overflowing. Watchers should compare it for
			// inequality, not for growth: from int.MaxValue the next change gives 0.
			if (InspectionPlanModelChangedCounter == int.MaxValue)
			{
				InspectionPlanModelChangedCounter = 0;
				return;
			}

			InspectionPlanModelChangedCounter++;
		}
		#endregion // Constructor

		#region Methods

		/// <summary>
		/// Commits the changes asynchronously.
		/// </summary>
		public async Task CommitAsync(WritableInspectionPlanModel inspectionPlan)
		{
			// A null or disconnected model returns silently, with no notification.
			if (inspectionPlan == null || !inspectionPlan.IsConnected)
			{
				return;
			}

			try
			{
				// ask for change log
				VersionInfo? changeLog = null;

				// The dialog is shown only when there is something to commit and versioning is on.
				// Otherwise changeLog stays null and CommitChanges gets no version info.
				if (inspectionPlan.HasChanges && inspectionPlan.Versioning)
				{
					changeLog = new VersionInfo("", null) { Comment = VersionInfoCommentGenerator.GetVersionInfoComment(inspectionPlan) };

					var changeLogViewModel = new ChangeLogViewModel(changeLog, false);
					bool? dialogResult = _Messenger.RequestView(changeLogViewModel, true, false);

					// Both false and null, which is a closed dialog, cancel the commit before
					// anything is written.
					if (dialogResult != true)
					{
						return;
					}
				}

				// CommitChanges runs on a thread-pool thread inside the task manager, under the
				// localized caption and with no way to cancel. Its exceptions surface at the await
				// and reach the catch below.
				await _TaskManager.RunWithoutCancellation(
					n => Task.Run(
						() => inspectionPlan.CommitChanges(changeLog)),
					ResourceHelper.Get<InspectionPlanService>(nameof(ViewModels.InspectionPlanService.CommitChangesCaption)));
			}
			catch (Exception exception)
			{
				// The inner exception's message is preferred because the outer one can be a
				// wrapper from the task. Without an inner exception the outer message is shown.
				_Notifications.Error(ResourceHelper.Get<InspectionPlanService>(nameof(ViewModels.InspectionPlanService.OperationFailed)) + "\n\n" + (exception.InnerException?.Message ?? exception.Message));
			}
		}

		/// <summary>
		/// Takes the same steps as CommitAsync, but CommitChanges runs on the calling thread
		/// without the task manager, so the caller blocks until the commit ends.
		/// </summary>
		public void Commit(WritableInspectionPlanModel inspectionPlan)
		{
			if (inspectionPlan == null || !inspectionPlan.IsConnected)
			{
				return;
			}

			try
			{
				// ask for change log
				VersionInfo? changeLog = null;

				if (inspectionPlan.HasChanges && inspectionPlan.Versioning)
				{
					changeLog = new VersionInfo("", null) { Comment = VersionInfoCommentGenerator.GetVersionInfoComment(inspectionPlan) };

					var changeLogViewModel = new ChangeLogViewModel(changeLog, false);
					bool? dialogResult = _Messenger.RequestView(changeLogViewModel, true, false);

					if (dialogResult != true)
					{
						return;
					}
				}

				inspectionPlan.CommitChanges(changeLog);
			}
			catch (Exception exception)
			{
				_Notifications.Error(ResourceHelper.Get<InspectionPlanService>(nameof(ViewModels.InspectionPlanService.OperationFailed)) + "\n\n" + (exception.InnerException?.Message ?? exception.Message));
			}
		}

		/// <summary>
		/// Reverts the changes.
		/// </summary>
		public void RevertChanges(WritableInspectionPlanModel inspectionPlan)
		{
			// There is no null or connection check here, unlike the commit methods.
			inspectionPlan.RevertChanges();
		}

		public static PathInformation[] GetSelectedParts(IEnumerable<PathInformation>? selectedPaths)
		{
			// A null selection gives an empty array instead of throwing.
			return selectedPaths?.Where(p => p.Type == InspectionPlanEntity.Part)
				.ToArray() ?? new PathInformation[0];
		}

		/// <summary>
		/// Gets the selected parts.
		/// </summary>
		public PathInformation[] GetSelectedParts()
		{
			return SelectedPaths
				.Where(p => p.Type == InspectionPlanEntity.Part)
				.ToArray();
		}

		/// <summary>
		/// Gets the selected characteristics.
		/// </summary>
		public PathInformation[] GetSelectedCharacteristics()
		{
			return SelectedPaths
				.Where(p => p.Type == InspectionPlanEntity.Characteristic)
				.ToArray();
		}

		/// <summary>
		/// Gets the selected characteristics with children recursively.
		/// </summary>
		public PathInformation[] GetSelectedCharacteristicsWithChildren(AbstractInspectionPlanModel model)
		{
			// A set, so a characteristic reached from two selected paths appears once. For
			// example, selecting A and its child A.B adds A.B's descendants once even though both
			// walks reach them.
			var characteristics = new HashSet<IInspectionPlanEntity>();

			var commandCharacteristics = SelectedPaths
				.Where(p => p.Type == InspectionPlanEntity.Characteristic)
				.ToList();
			if (commandCharacteristics.Count > 0)
			{
				foreach (var path in commandCharacteristics.ToArray())
				{
					AddChildren(model, characteristics, path);
				}
			}

			// The selected characteristics themselves are added after their descendants. Paths the
			// model lookup resolves to null, and entities that are not characteristics, are left
			// out.
			characteristics.UnionWith(commandCharacteristics
				.Select(p => model[p])
				.FilterNull()
				.Where(InspectionPlanEntityExtensions.IsCharacteristic));

			// The order follows the HashSet enumeration, not the selection order.
			return characteristics
				.Select(p => p.Path).ToArray();
		}

		/// <summary>
		/// Gets the selected parts.
		/// </summary>
		public static PathInformation[] GetSelectedParts(ICollection<PathInformation> selection)
		{
			return selection?.Where(p => p.Type == InspectionPlanEntity.Part)
				.ToArray() ?? new PathInformation[0];
		}

		/// <summary>
		/// Gets the selected characteristics.
		/// </summary>
		public static PathInformation[] GetSelectedCharacteristics(ICollection<PathInformation> selection)
		{
			return selection?.Where(p => p.Type == InspectionPlanEntity.Characteristic)
				.ToArray() ?? new PathInformation[0];
		}

		/// <summary>
		/// Gets the selected characteristics with children recursively.
		/// </summary>
		public static PathInformation[] GetSelectedCharacteristicsWithChildren(ICollection<PathInformation> selection, AbstractInspectionPlanModel model)
		{
			var characteristics = new HashSet<IInspectionPlanEntity>();

			var commandCharacteristics = (selection ?? Enumerable.Empty<PathInformation>())
				.Where(p => p.Type == InspectionPlanEntity.Characteristic)
				.ToList();
			if (commandCharacteristics.Count > 0)
			{
				foreach (var path in commandCharacteristics.ToArray())
				{
					AddChildren(model, characteristics, path);
				}
			}

			characteristics.UnionWith(commandCharacteristics
				.Select(p => model[p])
				.FilterNull()
				.Where(InspectionPlanEntityExtensions.IsCharacteristic));

			return characteristics
				.Select(p => p.Path).ToArray();
		}

		/// <summary>
		/// Adds the characteristic children of the specified path recursively.
		/// </summary>
		private static void AddChildren(AbstractInspectionPlanModel model, HashSet<IInspectionPlanEntity> characteristics, PathInformation path)
		{
			// Only characteristic children are added and walked further, so a characteristic under
			// a non-characteristic child is never reached.
			foreach (var child in model.GetChildren(path).Where(InspectionPlanEntityExtensions.IsCharacteristic))
			{
				characteristics.Add(child);
				AddChildren(model, characteristics, child.Path);
			}
		}
		#endregion

		/// <summary>
		/// Adds a part node to the inspection plan. Will return null if parent is root (and connected to older version container)
		/// </summary>
		public static async Task<PathInformation?> AddPartAsync(WritableInspectionPlanModel model, PathInformation parent, IMessenger messenger)
		{
			// Under the root nothing is added when the connection's root part is set but is not
			// itself the root path. The caller gets null, exactly as if the dialog were cancelled.
			if (parent.IsRoot && model.Connection.RootPart != null && !model.Connection.RootPart.IsRoot)
			{
				return null;
			}

			// The existing child names go to the dialog with case-insensitive comparison, so a
			// name that differs from a sibling only in case is compared as equal.
			var partCreateViewModel = new PartCreateViewModel(model.GetChildren(parent).Select((e) => e.Name))
			{
				StringComparison = StringComparison.OrdinalIgnoreCase
			};
			bool? dialogResult = messenger.RequestView(partCreateViewModel, true, false);

			if (dialogResult != true)
			{
				return null;
			}

			// The trimmed name becomes one new part element appended to the parent path. For
			// example, " B " under parent A gives A plus part B.
			string name = partCreateViewModel.Name.Trim();
			PathInformation path = parent + new PathInformation(new[] { PathElement.Part(name) });
			VersionInfo? changeLog = null;

			// The change-log text is a localized sentence containing the part name, passed through
			// the username step. Cancelling this second dialog also returns null before anything
			// is added.
			if (model.Versioning)
			{
				// ask for change log
				changeLog = new VersionInfo(
					VersionInfoCommentGenerator.AddUsernameToVersionInfoComment(model.Connection, model.ServiceInformation.SecurityEnabled, ResourceHelper.Format<InspectionPlanService>(nameof(ViewModels.InspectionPlanService.AddPartVersionInfo), name)));
				var changeLogViewModel = new ChangeLogViewModel(changeLog, false);

				dialogResult = messenger.RequestView(changeLogViewModel);

				if (dialogResult != true)
				{
					return null;
				}
			}
			
			// The part is added first and only then are the parts refreshed for the new path, so
			// the refresh can see it.
			await model.Add(
				new SimpleInspectionPlanEntity(path, InspectionPlanEntity.Part),
				changeLog);
			model.RefreshParts(new[]
			{
				path
			});
			return path;
		}
	}
}
