using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using GalaSoft.MvvmLight.CommandWpf;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.Globals.Features;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>Provides the <see cref="FilterConfigurationViewModel" /> class.</summary>
	public class FilterConfigurationViewModel : ViewModelBase<QdbSelectionControlSettings>
	{
		#region Fields

		private readonly Configuration _Configuration;

		private FilterConfigurationViewModelItem _InitialAttribute;

		bool _ShowLastMeasurementSearchCriteria;
		private bool _ShowByDateSearchCriteria;
		private bool _ShowByAttributeSearchCriteria;
		private bool _ShowDirectMeasurementSelection;
		private bool _EnableSingleMeasurements;
		private bool _ShowAdvancedSelection;
		private bool _ShowSpecialEvaluations;
		private bool _EnableGrouping;
		private bool _EnableShowDeviations;
		private bool _EnableMeasurementStatistics;

		#endregion

		public BulkObservableCollection<FilterConfigurationViewModelItem> Attributes { get; } 
			= new BulkObservableCollection<FilterConfigurationViewModelItem>();

		public BulkObservableCollection<FilterConfigurationViewModelItem> AvailableAttributes { get; } 
			= new BulkObservableCollection<FilterConfigurationViewModelItem>();

	/// <summary>Constructor</summary>
		/// <param name="selectionControlSettings">The selection control settings.</param>
		/// <param name="configuration">The QDB configuration to display.</param>
		/// <param name="showGroupingAndSpecialEvaluation">Specifies whether grouping and special evaluation should be shown.</param>
		/// <param name="advancedFilterIndeterminate">Specifies whether the advanced filter is visible or not.</param>
		/// <param name="valueAttributesSupported">Specifies whether the attributes selection also should contain value attributes</param>
		public FilterConfigurationViewModel(QdbSelectionControlSettings selectionControlSettings, Configuration configuration, bool showGroupingAndSpecialEvaluation, bool advancedFilterIndeterminate, bool valueAttributesSupported, bool showMeasurementStatistics = true)
			: base(selectionControlSettings)
		{
			this._Configuration = configuration;
			this.AdvancedFilterIndeterminate = advancedFilterIndeterminate;
			this.ShowGroupingAndSpecialEvaluation = showGroupingAndSpecialEvaluation;
			this.ValueAttributesSupported = valueAttributesSupported;
			this.ShowMeasurementStatistics = showMeasurementStatistics;
			this._ShowLastMeasurementSearchCriteria = this.Model.EnableLastMeasurementSearchCriteria;
			this._ShowByDateSearchCriteria = this.Model.EnableDateSearchCriteria;
			this._ShowByAttributeSearchCriteria = this.Model.EnableMeasurementAttributeCriteria;
			this._ShowDirectMeasurementSelection = this.Model.EnableMeasurementSelectionCriteria;
			this._EnableSingleMeasurements = this.Model.EnableSingleMeasurements;
			this._ShowAdvancedSelection = this.Model.EnableAdvancedFilter;
			// The model stores the inverted flag, so the view-model value is negated here and
			// again in the setter.
			this._ShowSpecialEvaluations = !this.Model.DisableSpecialEvaluations;
			this._EnableGrouping = this.Model.EnableGrouping;
			this._EnableShowDeviations = this.Model.EnableShowDeviations;
			// This flag lives in the global configuration rather than in the settings model, so
			// changing it affects every user of that configuration, not just this control.
			this._EnableMeasurementStatistics = QdbConfiguration.Configuration.EnableMeasurementStatistics;

			if (this._Configuration != null)
			{
				// attributes
				this.AvailableAttributes.AddRange(this.Model.SimpleSelectionAttributes.Select(attrKey => 
						this._Configuration.GetDefinition(attrKey))
					.FilterNull().Select(a => new FilterConfigurationViewModelItem(a, Model)));
				// The attribute list is sorted by description, while the quick-filter list keeps
				// the stored key order and drops keys the configuration no longer defines.
				this.Attributes.AddRange(
					this._Configuration.MeasurementAttributes.Concat(this.ValueAttributesSupported ? this._Configuration.ValueAttributes.Where(a => a.Key != WellKnownKeys.Value.MeasuredValue && !WellKnownKeys.Value.AggregatedValueKeys.Contains(a.Key) ) : new AbstractAttributeDefinition[0])
					.Where(a => Common.VerifyConfiguration.IsVisible(a))
						.OrderBy(att => att.Description)
						.Select(a => new FilterConfigurationViewModelItem(a, this.Model)));
				// When no attribute matches the stored key, the initial attribute stays null and
				// the model key is left unchanged, because the setter only writes on a real
				// change.
				this.InitialAttribute = this.Attributes.FirstOrDefault(a => a.Key == this.Model.InitialSpecificSelectionCriteriaKey);
			}

			// The handler is attached only after the initial AddRange, so loading the stored keys
			// does not write SimpleSelectionAttributes back; it fires only for later user edits.
			this.AvailableAttributes.CollectionChanged += this.OnAvailableAttributesCollectionChanged;
		}

		/// <summary>Gets the <see cref="RelayCommand" /> to move an <see cref="FilterConfigurationViewModelItem" /> up.</summary>
		public ICommand MoveUpCommand => new RelayCommand<FilterConfigurationViewModelItem>(this.ExecuteMoveUp, this.CanExecuteMoveUp);


		/// <summary>Gets the <see cref="RelayCommand" /> to move an <see cref="FilterConfigurationViewModelItem" /> down.</summary>
		public ICommand MoveDownCommand => new RelayCommand<FilterConfigurationViewModelItem>(this.ExecuteMoveDown, this.CanExecuteMoveDown);


		/// <summary>Gets the <see cref="RelayCommand" /> to move an <see cref="FilterConfigurationViewModelItem" /> to available attributes.</summary>
		public ICommand MakeAvailableCommand => new RelayCommand<FilterConfigurationViewModelItem>(this.ExecuteMakeAvailable, this.CanExecuteMakeAvailable);


		/// <summary>Gets the <see cref="RelayCommand" /> to remove an <see cref="FilterConfigurationViewModelItem" /> to available attributes.</summary>
		public ICommand MakeUnAvailableCommand => new RelayCommand<FilterConfigurationViewModelItem>(this.ExecuteMakeUnAvailable, this.CanExecuteMakeUnAvailable);

		
		/// <summary>Gets whether an attribute based last N measurements selection is configurable</summary>
		public bool CanConfigureMeasurementAttributes => QdbConfiguration.Configuration.AllowLastNMeasurementAttributeCriteriaConfiguration;

		/// <summary>Gets whether the advanced filter is visible or not.</summary>
		public bool AdvancedFilterIndeterminate { get; }

		/// <summary>Gets whether the grouping and special evaluation should be shown or not.</summary>
		public bool ShowGroupingAndSpecialEvaluation { get; }

		/// <summary>Gets whether the value attributes also should be displayed.</summary>
		public bool ValueAttributesSupported { get; }

		/// <summary>Gets whether the attribute "Measurement statistics" should be displayed.</summary>
		public bool ShowMeasurementStatistics { get; }

		/// <summary>Gets or sets the initial (starting) attribute to display.</summary>
		public FilterConfigurationViewModelItem InitialAttribute
		{
			get => this._InitialAttribute;
			set
			{
				if (this.Set(ref this._InitialAttribute, value, nameof(this.InitialAttribute)))
				{
					// Setting the initial attribute to null after a non-null value dereferences
					// value here, so callers must only assign an item from Attributes.
					this.Model.InitialSpecificSelectionCriteriaKey = value.Key;
				}
			}
		}

		#region Properties controling selections

		/// <summary>Returns whether one of the checkboxes should be disabled</summary>
		public bool CanUncheck => new[] { this.ShowLastMeasurementSearchCriteria, this.ShowByDateSearchCriteria, this.ShowByAttributeSearchCriteria, this.ShowDirectMeasurementSelection }.Count(show => show) > 1;

		/// <summary>Gets or sets whether last measurement search criteria should be displayed.</summary>
		public bool ShowLastMeasurementSearchCriteria
		{
			get => this._ShowLastMeasurementSearchCriteria;
			set
			{
				if (this.Set(ref this._ShowLastMeasurementSearchCriteria, value, nameof(this.ShowLastMeasurementSearchCriteria)))
				{
					this.Model.EnableLastMeasurementSearchCriteria = value;
					// CanUncheck depends on all four criteria flags, so each of their setters must
					// raise it or the checkboxes would keep a stale enabled state.
					this.RaisePropertyChanged(nameof(this.CanUncheck));
				}
			}
		}

		/// <summary>Gets or sets whether date based last N measurements selection should be displayed.</summary>
		public bool ShowByDateSearchCriteria
		{
			get => this._ShowByDateSearchCriteria;
			set
			{
				if (this.Set(ref this._ShowByDateSearchCriteria, value, nameof(this.ShowByDateSearchCriteria)))
				{
					this.Model.EnableDateSearchCriteria = value;
					this.RaisePropertyChanged(nameof(this.CanUncheck));
				}
			}
		}

		/// <summary>Gets or sets whether an attribute based last N measurements selection should be displayed.</summary>
		public bool ShowByAttributeSearchCriteria
		{
			get => this._ShowByAttributeSearchCriteria;
			set
			{
				if (this.Set(ref this._ShowByAttributeSearchCriteria, value, nameof(this.ShowByAttributeSearchCriteria)))
				{
					this.Model.EnableMeasurementAttributeCriteria = value;
					this.RaisePropertyChanged(nameof(this.CanUncheck));
				}
			}
		}

		/// <summary>Gets or sets whether a direct measurement selection should be displayed.</summary>
		public bool ShowDirectMeasurementSelection
		{
			get => this._ShowDirectMeasurementSelection;
			set
			{
				if (this.Set(ref this._ShowDirectMeasurementSelection, value, nameof(this.ShowDirectMeasurementSelection)))
				{
					this.Model.EnableMeasurementSelectionCriteria = value;
					this.RaisePropertyChanged(nameof(this.CanUncheck));
				}
			}
		}

		/// <summary>Gets or sets whether single measurements can be selected or only a full QDB file can be selected.</summary>
		public bool EnableSingleMeasurements
		{
			get => this._EnableSingleMeasurements;
			set
			{
				if (this.Set(ref this._EnableSingleMeasurements, value, nameof(this.EnableSingleMeasurements)))
				{
					this.Model.EnableSingleMeasurements = value;
				}
			}
		}

		#endregion

		/// <summary>Gets or sets whether the advanced filter should always be displayed.</summary>
		public bool ShowAdvancedSelection
		{
			get => this._ShowAdvancedSelection;
			set
			{
				if (this.Set(ref this._ShowAdvancedSelection, value, nameof(this.ShowAdvancedSelection)))
				{
					this.Model.EnableAdvancedFilter = value;
				}
			}
		}

		/// <summary>Gets or sets whether special evaluations should be set.</summary>
		public bool ShowSpecialEvaluations
		{
			get => this._ShowSpecialEvaluations;
			set
			{
				// The feature check comes first, so under that switch the backing field and the
				// model are both left untouched and the checkbox reverts to its old value.
				if (!PiWebFeatureSwitch.IsValidCmm() && this.Set(ref this._ShowSpecialEvaluations, value, nameof(this.ShowSpecialEvaluations)))
				{
					this.Model.DisableSpecialEvaluations = !value;
				}
			}
		}
		
		/// <summary>Gets or sets whether one can group the view.</summary>
		public bool EnableGrouping
		{
			get => this._EnableGrouping;
			set
			{
				if (this.Set(ref this._EnableGrouping, value, nameof(this.EnableGrouping)))
				{
					this.Model.EnableGrouping = value;
				}
			}
		}

		/// <summary>Enables the measurement values sorted via deviation order.</summary>
		public bool EnableShowDeviations
		{
			get => this._EnableShowDeviations;
			set
			{
				if (this.Set(ref this._EnableShowDeviations, value, nameof(this.EnableShowDeviations)))
				{
					this.Model.EnableShowDeviations = value;
				}
			}
		}

		/// <summary>Gets or sets whether the predefined statistics are enabled or not.</summary>
		public bool EnableMeasurementStatistics
		{
			get => this._EnableMeasurementStatistics;
			set
			{
				if (this.Set(ref this._EnableMeasurementStatistics, value, nameof(this.EnableMeasurementStatistics)))
				{
					QdbConfiguration.Configuration.EnableMeasurementStatistics = value;
				}
			}
		}

		private void OnAvailableAttributesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The whole key array is rebuilt on every add, remove or move, so the stored order
			// always matches the on-screen order of AvailableAttributes.
			this.Model.SimpleSelectionAttributes = this.AvailableAttributes.Select(a => a.Key).ToArray();
		}

		#region Commands

		private void ExecuteMakeAvailable(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return;
			}

			// Duplicates are compared by key, not by reference, because the items in Attributes
			// and AvailableAttributes are separate instances built from the same definition.
			if (this.AvailableAttributes.Any(a => a.Key == item.Key))
			{
				return;
			}

			this.AvailableAttributes.Add(item);
		}

		private bool CanExecuteMakeAvailable(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return false;
			}

			return this.AvailableAttributes.All(a => a.Key != item.Key);
		}

		private void ExecuteMakeUnAvailable(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return;
			}

			// Remove uses the collection's equality, so the item passed in must be an instance
			// from AvailableAttributes itself; an equal key from Attributes is not removed unless
			// equality is key-based.
			this.AvailableAttributes.Remove(item);
		}

		private bool CanExecuteMakeUnAvailable(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return false;
			}

			return true;
		}

		private void ExecuteMoveUp(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return;
			}

			int index = this.AvailableAttributes.IndexOf(item);
			// IndexOf returns -1 for an item not in the list and 0 for the first item; both cases
			// leave the order unchanged.
			if (index < 1)
			{
				return;
			}

			this.AvailableAttributes.Move(index, index - 1);
		}

		private bool CanExecuteMoveUp(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return false;
			}

			return this.AvailableAttributes.IndexOf(item) > 0;
		}

		private void ExecuteMoveDown(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return;
			}

			int index = this.AvailableAttributes.IndexOf(item);
			// IndexOf returns -1 for an item not in the list; it and the last item leave the order
			// unchanged.
			if (index < 0 || index >= this.AvailableAttributes.Count - 1)
			{
				return;
			}

			this.AvailableAttributes.Move(index, index + 1);
		}

		private bool CanExecuteMoveDown(FilterConfigurationViewModelItem item)
		{
			if (item == null)
			{
				return false;
			}

			return this.AvailableAttributes.IndexOf(item) < (this.AvailableAttributes.Count - 1);
		}
		#endregion
	}

	/// <summary>
	/// Wraps an attribute definition together with its value sort mode, reading it from and writing
	/// it straight through to the shared settings object.
	/// </summary>
	public class FilterConfigurationViewModelItem : AbstractAttributeDefinitionViewModel
	{
		#region Fields

		private SampleValuesSortMode _Sorting;
		private readonly QdbSelectionControlSettings _Settings;

		#endregion

		public FilterConfigurationViewModelItem(AbstractAttributeDefinition model, QdbSelectionControlSettings settings) : base(model, Entity.Measurement)
		{
			this._Settings = settings;
			// The sort mode is read once at construction; later changes made to the settings
			// elsewhere are not reflected in this item.
			this._Sorting = settings.GetSampleValuesSortMode(model.Key);
		}

		/// <summary>Gets or sets the <see cref="SampleValuesSortMode" /> of the attribute.</summary>
		public SampleValuesSortMode Sorting
		{
			get => this._Sorting;
			set
			{
				if (this.Set(ref this._Sorting, value, nameof(this.Sorting)))
				{
					// The sort mode is stored per attribute key, so two items for the same key
					// share one stored setting.
					this._Settings.SetSampleValuesSortMode(this.Model.Key, value);
				}
			}
		}
	}
}
