/*
 * Drives an export dialog that writes the selected parts and measurements either to a QDB archive
 * or to a DFQ file. BackupCommand runs ExecuteBackup, which proposes a path and asks the view,
 * through the messenger, to show a save-file dialog. FilePickedCallback then normalises the
 * measurement time range in _Options and calls ExportFileAsync, which runs the export as a
 * cancellable task and closes the view when it finishes. The bound properties read and write
 * _Options directly, so the export uses the same object the view edits. _FolderPath is static, so
 * the last chosen folder is kept for every instance.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Zenlelio.WELVIREL.NGPS.QdbExplorer.Dfq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Client;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.QdbImage;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using DataService = Zenlelio.WELVIREL.PiWeb.Api.DataService;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>
	/// A view model encapsulating the logic for exporting parts and measurements from PiWeb
	/// </summary>
	public class BackupViewModel : ViewModelBase
	{
		#region Fields

		/// <summary>
		/// Type of Export
		/// </summary>
		public BackupType Type { get; }

		/// <summary>
		/// Attribute key used by both time bounds of the DFQ measurement search in
		/// GetMeasurementUuidsForDfqAsync.
		/// </summary>
		private const ushort MeasurementTimeAttributeKey = 4;

		private readonly BackupOptions _Options;
		private readonly DatabaseConnection _Connection;
		private readonly IQualityDatabaseFactory _QualityDatabaseFactory;
		private readonly ILoginRequestHandler _LoginRequestHandler;
		private static readonly ILog Log = LogManager.GetLogger(typeof(BackupViewModel));
		/// <summary>
		/// Static, so the folder picked in one dialog becomes the starting folder of every later
		/// export in the process; before any pick it is the desktop.
		/// </summary>
		private static string _FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

		private bool _IncludeInspectionPlanRawData;
		private bool _IncludeMeasurementRawData;
		private bool _IncludeMeasurementValueRawData;
		private string _ExportTitle;
		private PathInformation[] _PartsToBackup;
		private Guid[] _MeasurementsToBackup;
		public NotificationCollection Notifications { get; } = new NotificationCollection();
		public TaskManagerViewModel TaskManager { get; } = new TaskManagerViewModel();

		/// <summary>
		/// When false, GetMeasurementUuidsForDfqAsync skips the date search and exports
		/// MeasurementsToBackup as given.
		/// </summary>
		private bool _CanEditMeasurementInclusion = true;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="options">Export options</param>
		/// <param name="connection">Connection to PiWeb</param>
		/// <param name="type">Type of Backup/Export</param>
		public BackupViewModel(BackupOptions options, DatabaseConnection connection, IQualityDatabaseFactory qualityDatabaseFactory, BackupType type)
		{
			_Options = options ?? throw new ArgumentNullException(nameof(options));
			_Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_QualityDatabaseFactory = qualityDatabaseFactory ?? throw new ArgumentNullException(nameof(qualityDatabaseFactory));
			_LoginRequestHandler = LoginRequestHandlerFactory.CreateFromMessenger(Messenger);

			_IncludeInspectionPlanRawData = _Options.IncludeInspectionPlanRawData;
			_IncludeMeasurementRawData = _Options.IncludeMeasurementRawData;
			_IncludeMeasurementValueRawData = _Options.IncludeMeasurementValueRawData;

			Type = type;

			BackupCommand = new Command(ExecuteBackup);
		}

		#endregion

		#region Properties

		/// <summary>
		/// BackupCommand
		/// </summary>
		public ICommand BackupCommand { get; }

		/// <inheritdoc />
		public new IMessenger Messenger => base.MessengerInstance;

		/// <summary>
		/// Export title
		/// </summary>
		public string ExportTitle
		{
			get => _ExportTitle;
			set => Set(ref _ExportTitle, value);
		}

		/// <summary>
		/// Array of parts to export
		/// </summary>
		public PathInformation[] PartsToBackup
		{
			get => _PartsToBackup;
			set => Set(ref _PartsToBackup, value);
		}

		/// <summary>
		/// Array of measurements to export
		/// </summary>
		public Guid[] MeasurementsToBackup
		{
			get => _MeasurementsToBackup;
			set => Set(ref _MeasurementsToBackup, value);
		}

		/// <summary>
		/// Gets or sets a boolean value that determines if the user can edit which measurements are exported via DFQ.
		/// </summary>
		public bool CanEditMeasurementInclusion
		{
			get => _CanEditMeasurementInclusion;
			set => Set(ref _CanEditMeasurementInclusion, value);
		}

		/// <summary>
		/// Boolean value for including/excluding measurements.
		/// </summary>
		public bool IncludeMeasurements
		{
			get => _Options.IncludeMeasurements;
			set => Set(() => _Options.IncludeMeasurements, value);
		}

		/// <summary>
		/// Boolean value for using/not using relative paths.
		/// </summary>
		public bool ExportRelativePaths
		{
			get => _Options.ExportRelativePaths;
			set => Set(() => _Options.ExportRelativePaths, value);
		}

		/// <summary>
		/// Boolean value to include/exclude measurement start time.
		/// </summary>
		public bool IncludeMeasurementStartTime
		{
			get => MeasurementStartTime.HasValue;
			set
			{
				// Turning the flag on seeds the filter with the current time and turning it off
				// removes the bound, since the flag is only MeasurementStartTime.HasValue.
				MeasurementStartTime = value ? DateTime.Now : (DateTime?)null;
				RaisePropertyChanged(nameof(IncludeMeasurementStartTime));
			}
		}

		/// <summary>
		/// Start time of measurements to export.
		/// </summary>
		public DateTime? MeasurementStartTime
		{
			get => _Options.MeasurementStartTime;
			set => Set(() => _Options.MeasurementStartTime, value);
		}

		/// <summary>
		/// Boolean value to include/exclude measurement end time.
		/// </summary>
		public bool IncludeMeasurementEndTime
		{

			get => MeasurementEndTime.HasValue;
			set
			{
				// As with the start flag, switching on seeds the current time and switching off
				// clears the upper bound.
				MeasurementEndTime = value ? DateTime.Now : (DateTime?)null;
				RaisePropertyChanged(nameof(IncludeMeasurementEndTime));
			}
		}

		/// <summary>
		/// End time of measurements to export.
		/// </summary>
		public DateTime? MeasurementEndTime
		{
			get => _Options.MeasurementEndTime;
			set => Set(() => _Options.MeasurementEndTime, value);
		}

		/// <summary>
		/// Flag to export raw data of inspection plan. `True` to export rawdata of inspection plan else `false`.
		/// </summary>
		public bool IncludeInspectionPlanRawData
		{
			get => _Options.IncludeInspectionPlanRawData;
			set
			{
				// Set on the backing field raises the change notification, while the getter reads
				// _Options, which the next line updates.
				Set(ref _IncludeInspectionPlanRawData, value);
				_Options.IncludeInspectionPlanRawData = value;
			}
		}

		/// <summary>
		/// Flag to export raw data of measurements. `True` to export rawdata of measurements else `false`.
		/// </summary>
		public bool IncludeMeasurementRawData
		{
			get => _Options.IncludeMeasurementRawData;
			set
			{
				Set(ref _IncludeMeasurementRawData, value);
				_Options.IncludeMeasurementRawData = value;
			}
		}

		/// <summary>
		/// Flag to export raw data of measurement values. `True` to export rawdata of measurement values else `false`.
		/// </summary>
		public bool IncludeMeasurementValueRawData
		{
			get => _Options.IncludeMeasurementValueRawData;
			set
			{
				Set(ref _IncludeMeasurementValueRawData, value);
				_Options.IncludeMeasurementValueRawData = value;
			}
		}
		#endregion

		#region Private members

		private void ExecuteBackup()
		{
			try
			{
				// If _Options.FileName already holds a full path from an earlier pick,
				// Path.Combine in GetDefaultFileName returns that path unchanged.
				string filePath = GetDefaultFileName(_Options.FileName, Type);
				SaveFileDialogMessage msg = new SaveFileDialogMessage(FilePickedCallback)
				{
					FileName = Path.GetFileName(filePath),
					InitialPath = filePath,
					Filters = GetFileFilter(Type)
				};

				// Only the dialog request is sent here; the export continues in FilePickedCallback
				// once the view reports the user's choice.
				Messenger.Send(msg);
			}
			catch (Exception e)
			{
				Notifications.Error(ResourceHelper.Get<BackupViewModel>("FileError"));
				Log.Error($"{Type} error", e);
			}
		}

		/// <summary>
		/// This is async void, so this try/catch is where exceptions from the export itself become
		/// a notification and a log entry; one that escaped would be raised on the caller's
		/// synchronization context.
		/// </summary>
		private async void FilePickedCallback(bool? result, string path)
		{
			try
			{
				// A cancelled or closed dialog gives false or null and leaves _Options untouched.
				if (result != true)
				{
					return;
				}

				_Options.FileName = path;

				if (_Options.MeasurementEndTime != null)
				{
					// A reversed range is swapped before the end is widened, so the later of the
					// two times is the one extended; an end at 14:30 becomes 23:59:59.999 of that
					// day.
					if (_Options.MeasurementStartTime != null && _Options.MeasurementStartTime.Value > _Options.MeasurementEndTime.Value)
					{
						DateTime start = _Options.MeasurementStartTime.Value;
						_Options.MeasurementStartTime = _Options.MeasurementEndTime;
						_Options.MeasurementEndTime = start;
					}

					// include full day in measurement filter
					_Options.MeasurementEndTime = new DateTime(
						_Options.MeasurementEndTime.Value.Year, _Options.MeasurementEndTime.Value.Month, _Options.MeasurementEndTime.Value.Day,
						23, 59, 59, 999, _Options.MeasurementEndTime.Value.Kind);
				}

				// GetDirectoryName yields null for a root path; then no export starts, although
				// FileName has already been stored above.
				string folderPath = System.IO.Path.GetDirectoryName(path);
				if (folderPath == null)
				{
					return;
				}

				// Remembered as the starting folder for the next dialog of any instance.
				_FolderPath = folderPath;
				await ExportFileAsync();
			}
			catch (Exception e)
			{
				Notifications.Error(ResourceHelper.Get<BackupViewModel>("FileError"));
				Log.Error($"{Type} error", e);
			}
		}

		private async Task ExportFileAsync()
		{
			// _ExportTitle, or the localized default, is used as a format string whose first
			// placeholder receives the chosen file name, e.g. a path ending in parts.dfq puts
			// parts.dfq into the title.
			string taskTitle = string.Format(
				_ExportTitle ?? ResourceHelper.Get<BackupViewModel>("Export"),
				Path.GetFileName(_Options.FileName));

			await TaskManager.Run(async (notifier, ct) =>
			{
				// The database work runs on a thread-pool thread; ct passed here only stops it
				// from starting if cancellation came first, and it is also handed to ImageProvider
				// inside CancellationTokenWrapper.
				await Task.Run(async () =>
					{
						// One service is created per export and disposed when either branch
						// finishes or throws.
						using (var service = _QualityDatabaseFactory.CreateQualityDatabase(_Connection, _LoginRequestHandler))
						{
							switch (Type)
							{
								case BackupType.QdbBackup:
									// HandleQdbImportError is passed as the error callback; its
									// answer chooses between a replacement, skipping and aborting.
									new ImageProvider(_QualityDatabaseFactory, _Connection, service.DataServiceRest, service.RawDataServiceRest, notifier)
										.BackupToZipFile(
											_PartsToBackup,
											_MeasurementsToBackup,
											_Options,
											Report.SaveVersion,
											new CancellationTokenWrapper(ct),
											HandleQdbImportError);
									break;

								case BackupType.DfqBackup:
#pragma warning disable CS0612 // Type or member is obsolete
									// The measurement list is resolved first, either from the
									// preset selection or from a per-part date search, and is then
									// passed with the parts to build the DFQ content.
									DfqContent dfqContent = await DfqContent.Create(service.DataServiceRest, _PartsToBackup, await GetMeasurementUuidsForDfqAsync(service));
#pragma warning restore CS0612 // Type or member is obsolete
									DfqWriter.WriteDFQ(_Options.FileName, dfqContent);
									break;
							}
						}
					}, ct);

				// After a cancelled run the view stays open; otherwise CloseViewMessage(true) asks
				// it to close.
				if (ct.IsCancellationRequested)
				{
					return;
				}

				Messenger.Send(new CloseViewMessage(true));
			}, taskTitle);
		}

		private async Task<Guid[]> GetMeasurementUuidsForDfqAsync(QdbInterfaces.IQualityDatabase service)
		{
			// When inclusion is not editable or there are no parts to search, the preset
			// MeasurementsToBackup is used as is, even when it is null.
			if (!_CanEditMeasurementInclusion || _PartsToBackup.IsNullOrEmpty())
			{
				return _MeasurementsToBackup;
			}

			if (!_Options.IncludeMeasurements)
			{
				// Excluding measurements gives an empty array, not null.
				return new Guid[0];
			}

			var firstMeasurementTime = _Options.MeasurementStartTime;
			var lastMeasurementTime = _Options.MeasurementEndTime;

			// With neither bound set, null is handed to DfqContent.Create in place of a searched
			// list.
			if (!firstMeasurementTime.HasValue && !lastMeasurementTime.HasValue)
			{
				return null;
			}

			// A set, so a measurement found under more than one part path is listed once.
			var measurementUuids = new HashSet<Guid>();
			foreach (var partPath in _PartsToBackup)
			{
				GenericSearchCondition firstMeasurementCondition = null;
				if (firstMeasurementTime.HasValue)
				{
					// RoundtripKind keeps the DateTime's kind in the string, so a UTC time ends in
					// Z and a local time carries its offset.
					firstMeasurementCondition = new GenericSearchAttributeCondition
					{
						Attribute = MeasurementTimeAttributeKey,
						Operation = DataService.Rest.Operation.GreaterThanOrEqual,
						Value = XmlConvert.ToString(firstMeasurementTime.Value, XmlDateTimeSerializationMode.RoundtripKind)
					};
				}
				GenericSearchCondition lastMeasurementCondition = null;
				if (lastMeasurementTime.HasValue)
				{
					lastMeasurementCondition = new GenericSearchAttributeCondition
					{
						Attribute = MeasurementTimeAttributeKey,
						Operation = DataService.Rest.Operation.LessThanOrEqual,
						Value = XmlConvert.ToString(lastMeasurementTime.Value, XmlDateTimeSerializationMode.RoundtripKind)
					};
				}

				var dateFilter = new MeasurementFilterAttributes
				{
					RequestedMeasurementAttributes = new AttributeSelector(AllAttributeSelection.False),
					SearchCondition = new GenericSearchAnd(new[] { firstMeasurementCondition, lastMeasurementCondition }.FilterNull().ToArray()),
				};
				// Only each returned measurement's Uuid is read, which is why the selector
				// requests no attributes.
				var measurements = await service.DataServiceRest.GetMeasurements(partPath, dateFilter);

				foreach (var measurement in measurements)
				{
					measurementUuids.Add(measurement.Uuid);
				}
			}

			return measurementUuids.ToArray();
		}

		private ErrorOption HandleQdbImportError(Exception ex)
		{
			// Yes continues with a replacement, No skips, Cancel aborts; any other dialog result
			// also falls back to a replacement.
			switch (MessengerInstance.ShowDialog(
				ResourceHelper.Format<BackupViewModel>("ErrorHandlerCaption"),
				ResourceHelper.Format<BackupViewModel>("ErrorHandlerText", ex.Message),
				MessageBoxButton.YesNoCancel,
				MessageBoxImage.Question
			))
			{
				case MessageBoxResult.Yes:
					return ErrorOption.GenerateReplacement;
				case MessageBoxResult.No:
					return ErrorOption.Skip;
				case MessageBoxResult.Cancel:
					return ErrorOption.Abort;
				default:
					return ErrorOption.GenerateReplacement;
			}
		}

		private static string GetDefaultFileName(string fileName, BackupType type)
		{
			if (string.IsNullOrWhiteSpace(fileName))
			{
				fileName = ResourceHelper.Get<BackupViewModel>("DefaultFileName");
			}

			// QDB backups use the QdbArchive extension, which a DFQ backup replaces.
			var extension = DataService.Tools.QdbArchive.ArchiveFileExtension;

			if (type == BackupType.DfqBackup)
			{
				extension = ".dfq";
			}

			// The ending test is case-sensitive, so "report.DFQ" becomes "report.DFQ.dfq".
			if (!fileName.EndsWith(extension))
			{
				fileName += extension;
			}

			// A rooted fileName makes Path.Combine ignore _FolderPath and return fileName itself.
			return Path.Combine(_FolderPath, fileName);
		}

		private static IEnumerable<FileExtensionFilter> GetFileFilter(BackupType type)
		{
			// The localized filter string is chosen by backup type and then turned into the
			// dialog's extension filters.
			var format = ResourceHelper.Get<BackupViewModel>("FilterQDB");
			if (type == BackupType.DfqBackup)
			{
				format = ResourceHelper.Get<BackupViewModel>("FilterDFQ");
			}
			return OpenFileDialogMessage.ToFileExtensionFilters(format, true);
		}

		#endregion
	}
}
