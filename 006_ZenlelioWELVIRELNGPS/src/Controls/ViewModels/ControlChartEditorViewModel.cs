/*
 * Computes control chart limits for a set of inspection plan entities, shows them in a grid and
 * writes the accepted values back to the inspection plan. The constructor reads statistics
 * settings, and InitializeCommand builds one item per entity on a pool thread, computes each one,
 * then builds the grid columns on the dispatcher. Change notifications from all items are merged
 * and observed on the dispatcher so WPF re-queries AcceptCommand, which is enabled only while a
 * written item has a limit whose current value differs from its computed value. Accepting commits
 * the plan, after an optional change log dialog, and then rebuilds everything through the same
 * initialization path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.CommandWpf;
using GongSolutions.Wpf.DragDrop;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Statistics;
using Zenlelio.WELVIREL.PiWeb.Statistics.Integration;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.DataGrid;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.NotificationArea;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ProgressOverlay;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels;

public class ControlChartEditorViewModel : ViewModelBase
{
	private readonly ICollection<IMeasurementView> _Measurements;

	private readonly IList<IInspectionPlanEntity> _Entities;

	private readonly WritableInspectionPlanModel _InspectionPlan;

	private readonly ISettingsService _SettingsService;

	private readonly ChartConfigurationViewModel _AutoConfiguration;

	private readonly SampleStatisticType _SampleStatisticType;

	private readonly ICollection<ControlChartCoverageIntervalConfigurationViewModel> _AvailableCoverageIntervals;

	/// <summary>
	/// Items toggled together by ToggleWriteItemCommand; the clicked item changes only if it is
	/// part of this selection.
	/// </summary>
	public BulkObservableCollection<ControlChartEditorItemViewModel> SelectedItems { get; } = new BulkObservableCollection<ControlChartEditorItemViewModel>();


	public NotificationCollection Notifications { get; } = new NotificationCollection();


	public TaskManagerViewModel TaskManager { get; } = new TaskManagerViewModel(TimeSpan.Zero);


	/// <summary>
	/// Each read returns a new RelayCommand; its CanExecute is HasChanges, re-evaluated whenever
	/// OnItemValuesChanged calls InvalidateRequerySuggested.
	/// </summary>
	public ICommand AcceptCommand => new RelayCommand(ExecuteAccept, CanExecuteAccept);

	public ICommand InitializeCommand => new RelayCommand(ExecuteInitialize);

	public ICommand ToggleWriteItemCommand => new RelayCommand<ControlChartEditorItemViewModel>(ExecuteToggleWriteItem);

	private ICollection<ControlChartEditorItemViewModel> _Characteristics;

	private ICollection<ChartConfigurationViewModel> _AvailableConfigurations;

	/// <summary>
	/// Merged subscription over every current item; Attach replaces it and Detach disposes it, so
	/// it must be detached before a new one is attached.
	/// </summary>
	private IDisposable _ValueChangedSubscription;

	/// <summary>
	/// Dispatcher of the thread that constructs the view model; Initialize runs off that thread and
	/// marshals column building and item notifications back through it.
	/// </summary>
	private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;

	private ICollection<DataGridColumnViewModel> _Columns;
	/// <summary>
	/// Set directly by ExecuteToggleWriteItem and Initialize so that reporting the aggregate state
	/// does not push a value down to every item as the setter does.
	/// </summary>
	private bool _WriteAll;

	public ICollection<ChartConfigurationViewModel> AvailableConfigurations
	{
		get
		{
			return _AvailableConfigurations;
		}
		private set
		{
			Set(ref _AvailableConfigurations, value, "AvailableConfigurations");
		}
	}

	public bool WriteAll
	{
		get
		{
			return _WriteAll;
		}
		set
		{
			// Items are overwritten only when the value actually changes.
			if (Set(ref _WriteAll, value, "WriteAll"))
			{
				Characteristics.ForEach(delegate(ControlChartEditorItemViewModel c)
				{
					c.DoWrite = value;
				});
			}
		}
	}

	public ControlChartType Type { get; set; }

	public ICollection<ControlChartEditorItemViewModel> Characteristics
	{
		get
		{
			return _Characteristics;
		}
		private set
		{
			Set(ref _Characteristics, value, "Characteristics");
		}
	}

	public IMessenger Messenger => MessengerInstance;

	public ICollection<DataGridColumnViewModel> Columns
	{
		get
		{
			return _Columns;
		}
		private set
		{
			Set(ref _Columns, value, "Columns");
		}
	}

	private static readonly ResourceDictionary Templates = new ResourceDictionary
	{
		Source = new Uri("pack://application:,,,/Report.Framework;component/Zenlelio/WELVIREL/NGPS/Controls/Views/ControlChartEditorTemplates.xaml")
	};

	private bool _ShowRelativeValues;

	public bool ShowRelativeValues
	{
		get
		{
			return _ShowRelativeValues;
		}
		set
		{
			// Re-raising change on every limit makes the grid re-read the cells through
			// GetLimitValue, which switches to the relative format.
			if (Set(ref _ShowRelativeValues, value, "ShowRelativeValues"))
			{
				RefreshUI();
			}
		}
	}

	private void RefreshUI()
	{
		Characteristics.ForEach(delegate(ControlChartEditorItemViewModel c)
		{
			c.Intervals.ForEach(delegate(ControlChartCoverageIntervalViewModel i)
			{
				i.LowerLimit.RaiseChanged();
				i.UpperLimit.RaiseChanged();
			});
		});
	}

	/// <summary>
	/// Maps the sample statistic type to the attribute key of its average; any type other than
	/// IMean or Mean throws, which also makes RefreshColumns throw for such types.
	/// </summary>
	public static ushort GetAverageKey(SampleStatisticType type)
	{
		return type switch
		{
			SampleStatisticType.IMean => 9011, 
			SampleStatisticType.Mean => 9111, 
			_ => throw new ArgumentOutOfRangeException("type", type, "Unknown enumeration value."), 
		};
	}

	/// <summary>
	/// Either key may be null; RefreshColumns skips an interval unless both keys are present.
	/// </summary>
	public static ushort? GetLimitKey(ControlChartInterval interval, IntervalLimitType limit)
	{
		return limit switch
		{
			IntervalLimitType.Lower => interval.LowerLimitKey, 
			IntervalLimitType.Upper => interval.UpperLimitKey, 
			_ => throw new ArgumentOutOfRangeException("limit", limit, "Unknown enumeration value."), 
		};
	}

	public ControlChartEditorViewModel(ICollection<IMeasurementView> measurements, IList<IInspectionPlanEntity> entities, WritableInspectionPlanModel inspectionPlan, ISettingsService settingsService, ControlChartType type)
	{
		_Measurements = measurements;
		_Entities = entities;
		_InspectionPlan = inspectionPlan;
		// Only settingsService is checked for null; the other arguments are stored as given.
		_SettingsService = settingsService ?? throw new ArgumentNullException("settingsService");
		Type = type;
		_SampleStatisticType = type.ToSampleStatisticType();
		List<ChartConfigurationViewModel> list = _SettingsService.StatisticsConfiguration.GetAvailableChartConfigurations(_SampleStatisticType).ToList();
		// Null when the settings hold no Auto or None configuration; items receive it as their
		// default configuration.
		_AutoConfiguration = list.FirstOrDefault((ChartConfigurationViewModel x) => x.Type == ChartConfigurationType.Auto || x.Type == ChartConfigurationType.None);
		AvailableConfigurations = list;
		// Wrapped once here and the same instances are shared by every item and by RefreshColumns.
		_AvailableCoverageIntervals = (from x in _SettingsService.StatisticsConfiguration.ControlChartConfiguration.CoverageIntervals
			select new ControlChartCoverageIntervalConfigurationViewModel(x, type, _SettingsService.ToleranceLimitsConfiguration)).ToList();
	}

	private void Attach()
	{
		// ObserveOn ensures OnItemValuesChanged runs on the UI thread even when items change on a
		// pool thread; with no items the subscription stays null.
		_ValueChangedSubscription = Characteristics?.Select((ControlChartEditorItemViewModel i) => i.ObserveOn(_Dispatcher)).Merge().Subscribe(delegate
		{
			OnItemValuesChanged();
		});
	}

	private void OnItemValuesChanged()
	{
		CommandManager.InvalidateRequerySuggested();
	}

	private void Detach()
	{
		_ValueChangedSubscription?.Dispose();
	}

	private void ExecuteToggleWriteItem(ControlChartEditorItemViewModel item)
	{
		// The new state is the inverse of the clicked item, e.g. clicking a writing item while two
		// items are selected sets both selected items to not write.
		bool doWrite = !item.DoWrite;
		SelectedItems.ForEach(delegate(ControlChartEditorItemViewModel i)
		{
			i.DoWrite = doWrite;
		});
		// True only when every item writes, and true when there are no items yet.
		_WriteAll = Characteristics?.All((ControlChartEditorItemViewModel c) => c.DoWrite) ?? true;
		RaisePropertyChanged("WriteAll");
	}

	private async void ExecuteInitialize()
	{
		// async void: the computation runs on a pool thread while the task manager shows the
		// progress text.
		await TaskManager.RunWithoutCancellation((Notifier n) => Task.Run(delegate
		{
			Initialize(n);
		}), ResourceHelper.Get<ControlChartEditorViewModel>("ComputingAllLimits"));
	}

	private bool HasChanges()
	{
		// Before initialization there is nothing to save, so Accept stays disabled.
		if (Characteristics == null)
		{
			return false;
		}
		foreach (ControlChartEditorItemViewModel characteristic in Characteristics)
		{
			// Items that will not be written never enable Accept, whatever their values.
			if (!characteristic.DoWrite)
			{
				continue;
			}
			foreach (ControlChartCoverageIntervalViewModel interval in characteristic.Intervals)
			{
				// Any single lower or upper limit differing from its computed value, by IsEqualTo,
				// is enough to report changes.
				if (!interval.LowerLimit.CurrentValue.IsEqualTo(interval.LowerLimit.ComputedValue) || !interval.UpperLimit.CurrentValue.IsEqualTo(interval.UpperLimit.ComputedValue))
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool CanExecuteAccept()
	{
		return HasChanges();
	}

	private async void ExecuteAccept()
	{
		await SaveLimits();
	}

	private static TableCellStyle GetLimitStyle(object o)
	{
		// Cells with no current value keep the default style.
		if (!(o is ControlChartLimitViewModel { CurrentValue: not null } controlChartLimitViewModel))
		{
			return null;
		}
		// Gray text marks a limit that still equals its computed value; edited limits use the
		// default style.
		if (controlChartLimitViewModel.ComputedValue.IsEqualTo(controlChartLimitViewModel.CurrentValue))
		{
			return new TableCellStyle
			{
				Foreground = SystemColors.GrayTextBrush
			};
		}
		return null;
	}

	private void RefreshColumns()
	{
		// Two fixed read-only capability columns, each formatted with the item's own Decimals in
		// the UI culture.
		List<DataGridColumnViewModel> list = new List<DataGridColumnViewModel>
		{
			new TableColumnViewModel("CP", ResourceHelper.Get<ControlChartEditorViewModel>("CapabilityCp"), TableColumnType.Double, TableColumnViewModel.DefaultExtractor, TableColumnViewModel.DefaultExtractor, (object o) => (!(o is ControlChartEditorItemViewModel controlChartEditorItemViewModel)) ? null : controlChartEditorItemViewModel.Cp.ToString("F" + ((ControlChartEditorItemViewModel)o).Decimals, CultureInfo.CurrentUICulture))
			{
				IsReadOnly = true,
				Width = new DataGridLength(1.0, DataGridLengthUnitType.Star)
			},
			new TableColumnViewModel("CPK", ResourceHelper.Get<ControlChartEditorViewModel>("CapabilityCpk"), TableColumnType.Double, TableColumnViewModel.DefaultExtractor, TableColumnViewModel.DefaultExtractor, (object o) => (!(o is ControlChartEditorItemViewModel controlChartEditorItemViewModel)) ? null : controlChartEditorItemViewModel.Cpk.ToString("F" + ((ControlChartEditorItemViewModel)o).Decimals, CultureInfo.CurrentUICulture))
			{
				IsReadOnly = true,
				Width = new DataGridLength(1.0, DataGridLengthUnitType.Star)
			}
		};
		ushort averageKey = GetAverageKey(_SampleStatisticType);
		AbstractAttributeDefinition definition = _InspectionPlan.Configuration.GetDefinition(averageKey);
		// The average column is added only when the plan configuration defines the average
		// attribute.
		if (definition != null)
		{
			list.Add(new TableColumnViewModel("AverageValue", definition.Description, TableColumnType.Double, TableColumnViewModel.DefaultExtractor, (object o) => o as ControlChartEditorItemViewModel, GetAverageValue)
			{
				IsReadOnly = true,
				Description = $"K{definition.Key} '{definition.Description}'",
				Width = new DataGridLength(1.0, DataGridLengthUnitType.Star)
			});
		}
		foreach (ControlChartCoverageIntervalConfigurationViewModel availableCoverageInterval in _AvailableCoverageIntervals)
		{
			Common.WellKnownControlChartInterval wellKnownLimitKey = availableCoverageInterval.IntervalConfiguration.WellKnownLimitKey;
			ushort? lowerLimitKey = GetLimitKey(availableCoverageInterval.IntervalConfiguration, IntervalLimitType.Lower);
			ushort? upperLimitKey = GetLimitKey(availableCoverageInterval.IntervalConfiguration, IntervalLimitType.Upper);
			// Intervals lacking either limit key get no columns at all.
			if (lowerLimitKey.HasValue && upperLimitKey.HasValue)
			{
				AbstractAttributeDefinition lowerLimitDefinition = _InspectionPlan.Configuration.GetDefinition(lowerLimitKey.Value);
				AbstractAttributeDefinition upperLimitDefinition = _InspectionPlan.Configuration.GetDefinition(upperLimitKey.Value);
				if (lowerLimitDefinition != null && upperLimitDefinition != null)
				{
					// The template is looked up by interval name plus "Template" in the XAML
					// dictionary; if none exists, no template column is added, but the computed
					// limit columns below still are.
					string key = wellKnownLimitKey + "Template";
					DataTemplate cellTemplate = Templates.Contains(key) ? Templates[key] as DataTemplate : null;
					if (cellTemplate != null)
					{
						list.Add(new DataGridTemplateColumnViewModel(cellTemplate)
						{
							Width = new DataGridLength(100.0, DataGridLengthUnitType.Pixel),
							CanUserReorder = false,
							CanUserSort = false,
							Description = ResourceHelper.Get<ControlChartEditorViewModel>("LimitsTooltip"),
							Header = ResourceHelper.Get<ControlChartEditorViewModel>(wellKnownLimitKey.ToString())
						});
					}
				}
				// Each computed column is added only when its own attribute definition exists, so
				// an interval can end up with just a lower or just an upper column.
				AddComputedLimitTableColumn(ref list, wellKnownLimitKey, lowerLimitDefinition, IntervalLimitType.Lower);
				AddComputedLimitTableColumn(ref list, wellKnownLimitKey, upperLimitDefinition, IntervalLimitType.Upper);
			}
		}
		// The list is assigned as a whole, so the grid gets one change notification for all
		// columns.
		Columns = list;
	}

	private void AddComputedLimitTableColumn(ref List<DataGridColumnViewModel> columns, Common.WellKnownControlChartInterval intervalKey, AbstractAttributeDefinition limitAttributeDescription, IntervalLimitType limitType)
	{
		if (limitAttributeDescription != null)
		{
			// The cell resolves the item's interval by name, then its lower or upper limit;
			// GetLimitValue formats it and GetLimitStyle grays it while unedited.
			columns.Add(new TableColumnViewModel($".[{intervalKey}].{limitType}.ComputedValue", ResourceHelper.Get<ControlChartEditorViewModel>($"{intervalKey}{limitType}"), TableColumnType.Double, TableColumnViewModel.DefaultExtractor, (object o) => (o as ControlChartEditorItemViewModel)?[intervalKey.ToString()]?.GetLimit(limitType), GetLimitValue, GetLimitStyle)
			{
				IsReadOnly = false,
				Description = $"K{limitAttributeDescription.Key} '{limitAttributeDescription.Description}'",
				Width = new DataGridLength(1.0, DataGridLengthUnitType.Star)
			});
		}
	}

	private void RefreshItems(INotifier notifier, ICollection<ControlChartEditorItemViewModel> items = null)
	{
		// Without an explicit list, all current items are recomputed; with none, nothing happens
		// and the subscription is left untouched.
		items = items ?? Characteristics;
		if (items == null)
		{
			return;
		}
		// Detaching during computation keeps every item change from triggering a command re-query;
		// Attach subscribes again to the recomputed items.
		Detach();
		notifier.ProgressMode = ProgressMode.Percentage;
		notifier.PushScope(100, 0, items.Count);
		foreach (ControlChartEditorItemViewModel item in items)
		{
			notifier.PushMessage(ResourceHelper.Format<ControlChartEditorViewModel>("ComputingLimits", item.Name));
			item.Compute();
			// Progress advances once per item inside the scope sized by the item count.
			notifier.SetProgress();
		}
		Attach();
	}

	private void Initialize(INotifier notifier)
	{
		// Builds fresh items from the plan entries looked up by each entity's Uuid, discarding any
		// previous items and edits.
		Characteristics = new ObservableCollection<ControlChartEditorItemViewModel>(from e in _Entities
			select new ControlChartEditorItemViewModel(_InspectionPlan[e.Uuid], _InspectionPlan, _AutoConfiguration, AvailableConfigurations, _AvailableCoverageIntervals, _SettingsService, _Measurements, _SampleStatisticType));
		RefreshItems(notifier, null);
		// Invoke blocks the pool thread until the dispatcher has built the columns, so WriteAll is
		// raised only after the grid is set up.
		_Dispatcher.Invoke(RefreshColumns);
		_WriteAll = Characteristics?.All((ControlChartEditorItemViewModel c) => c.DoWrite) ?? true;
		RaisePropertyChanged("WriteAll");
	}

	private async Task SaveLimits()
	{
		// Nothing is written while the plan is missing or disconnected.
		if (_InspectionPlan == null || !_InspectionPlan.IsConnected)
		{
			return;
		}
		List<ControlChartEditorItemViewModel> changeditems = new List<ControlChartEditorItemViewModel>();
		// AddRange enumerates the whole filter, so UpdateModel runs on every item, not only until
		// the first one that reports a change.
		changeditems.AddRange(Characteristics.Where((ControlChartEditorItemViewModel c) => c.UpdateModel()));
		if (changeditems.IsEmpty())
		{
			return;
		}
		try
		{
			VersionInfo versionInfo = null;
			if (_InspectionPlan.HasChanges && _InspectionPlan.Versioning)
			{
				// The change log dialog appears only for versioned plans with pending changes;
				// cancelling it returns before commit and before reinitialization.
				versionInfo = new VersionInfo("")
				{
					Comment = VersionInfoCommentGenerator.GetVersionInfoComment(_InspectionPlan)
				};
				ChangeLogViewModel changeLogViewModel = new ChangeLogViewModel(versionInfo, false);
				if (Messenger.RequestView(changeLogViewModel, modal: true) != true)
				{
					return;
				}
			}
			await TaskManager.RunWithoutCancellation((Notifier n) => Task.Run(delegate
			{
				_InspectionPlan.CommitChanges(versionInfo);
			}), ResourceHelper.Get<ControlChartEditorViewModel>("WritingLimits"));
		}
		catch (Exception ex)
		{
			// The inner exception's message is preferred when present.
			Notifications.Error(ResourceHelper.Get<ControlChartEditorViewModel>("ErrorWritingLimits") + "\n\n" + (ex.InnerException?.Message ?? ex.Message));
		}
		// Runs after success and after failure alike, reloading items from the plan so the grid
		// shows what it now holds.
		await TaskManager.RunWithoutCancellation((Notifier n) => Task.Run(delegate
		{
			Initialize(n);
		}), ResourceHelper.Get<ControlChartEditorViewModel>("ComputingAllLimits"));
	}

	private string GetLimitValue(object o)
	{
		if (!(o is ControlChartLimitViewModel controlChartLimitViewModel))
		{
			return null;
		}
		if (ShowRelativeValues)
		{
			// Relative values get two more decimals than the sample, e.g. SampleDecimals 3 gives
			// format F5.
			return FormatRelativeLimitValue(controlChartLimitViewModel.RelativeValue, controlChartLimitViewModel.SampleDecimals + 2);
		}
		// A missing computed value shows as an empty cell rather than null.
		return (controlChartLimitViewModel.ComputedValue?.ToString($"F{controlChartLimitViewModel.SampleDecimals}", CultureInfo.CurrentUICulture)) ?? "";
	}

	private static string FormatRelativeLimitValue(double value, int precision)
	{
		// Values equal to zero by IsEqualTo show as ±0, so tiny rounding residues never print as
		// +0.000 or -0.000.
		if (value.IsEqualTo(0.0))
		{
			return "±0";
		}
		// Positive values get an explicit sign, e.g. 0.5 at precision 3 gives "+0.500", while
		// negatives keep their own minus sign.
		return ((value < 0.0) ? "" : "+") + value.ToString($"F{precision}", CultureInfo.CurrentUICulture);
	}

	private static string GetAverageValue(object arg)
	{
		if (!(arg is ControlChartEditorItemViewModel controlChartEditorItemViewModel))
		{
			return null;
		}
		// An item without an average yields null, which leaves the cell empty.
		return controlChartEditorItemViewModel.AverageValue?.ToString($"F{controlChartEditorItemViewModel.Decimals}", CultureInfo.CurrentUICulture);
	}
}
