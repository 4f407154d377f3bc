/*
 * Shows and edits the attribute values of the items selected in ItemProvider through a property
 * grid whose layout comes from an AttributePropertyGridConfiguration. The configuration loads off
 * the UI thread and is applied on the dispatcher, after which OnConfigurationChanged builds a new
 * EditorSet from the parser's editors for this object. AdjustProperties turns the configured
 * categories and top-level entries into property descriptors. Each descriptor is bound through
 * GetValue and SetValue to the attribute whose key is its name. NavigateTo and NavigateFrom add
 * and drop the event subscriptions that trigger either a full reload or just a grid refresh.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public abstract class AttributePropertyGridViewModelBase : ViewModelBase<AbstractInspectionPlanModel>, IPropertyAdjust, IDisposable, INavigation
	{
		/// <summary>
		/// Maps value types to editor view models; the five registrations in the constructor match
		/// the five types that MakePropertyDescriptor is called with.
		/// </summary>
		private readonly PropertyParser _Parser = new PropertyParser();
		/// <summary>
		/// Category for top-level entries that belong to no configured category.
		/// </summary>
		private readonly PropertyCategory _GeneralCategory = new PropertyCategory(new I18NCategoryAttribute("General", typeof(AttributePropertyGridViewModelBase)));
		/// <summary>
		/// Holds the three event subscriptions made by NavigateTo.
		/// </summary>
		private readonly CompositeDisposable _Subscriptions = new CompositeDisposable(3);

		private EditorSet _EditorEntries;
		private IDisposable _LoadConfigurationSubscription;
		private bool _IsLoading;

		/// <summary>
		/// Running position counter: AdjustProperties resets it to 0 and each created descriptor
		/// takes the next value, so editors keep configuration order across categories.
		/// </summary>
		private int _EditorIndex;

		public IAttributeItemProviderViewModel ItemProvider { get; }

		protected AttributePropertyGridViewModelBase(AbstractInspectionPlanModel model, IAttributeItemProviderViewModel itemProvider) : base(model)
		{
			if (model is null)
				throw new ArgumentNullException(nameof(model));

			if (itemProvider is null)
				throw new ArgumentNullException(nameof(itemProvider));

			ItemProvider = itemProvider;

			_Parser.AddEditor(typeof(string), typeof(StringPropertyViewModel));
			_Parser.AddEditor(typeof(double?), typeof(NumericValuePropertyViewModel));
			_Parser.AddEditor(typeof(int?), typeof(NumericValuePropertyViewModel));
			_Parser.AddEditor(typeof(CatalogEntry), typeof(CatalogAttributeEditorViewModel));
			_Parser.AddEditor(typeof(DateTime?), typeof(DateTimePropertyViewModel));

			// Loads only when the model is connected and has a configuration; otherwise
			// Configuration stays null and AdjustProperties adds nothing.
			RefreshEditors();
		}

		public EditorSet EditorEntries
		{
			get => _EditorEntries;
			private set => Set(ref _EditorEntries, value);
		}

		public bool IsLoading
		{
			get => _IsLoading;
			private set => Set(ref _IsLoading, value);
		}

		public AttributePropertyGridConfiguration Configuration { get; protected set; }

		/// <summary>
		/// Builds the configuration from the model's configuration for the provider's entity when
		/// connected, otherwise returns an empty one. RefreshEditors runs this inside Task.Run, so
		/// it executes on a pool thread, not the dispatcher.
		/// </summary>
		protected virtual async Task<AttributePropertyGridConfiguration> LoadConfiguration()
		{
			return await Task.FromResult(Model.IsConnected 
				? AttributePropertyGridConfiguration.FromConfiguration(Model.Configuration, ItemProvider.Entity)
				: new AttributePropertyGridConfiguration());
		}

		protected virtual void OnConfigurationChanged()
		{
			// Without a connection the existing EditorSet is kept.
			if (!Model.IsConnected)
				return;

			EditorEntries = new EditorSet(_Parser.MakeEditorsFromProperties(this), EditorSet.Options.ExcludedByDefault | EditorSet.Options.Visible);
		}

		protected void RefreshEditors()
		{
			// Disposing the previous load first means only the most recent load can assign
			// Configuration; an earlier load that finishes late is dropped.
			_LoadConfigurationSubscription?.Dispose();

			if (Model.IsConnected && Model.Configuration != null)
			{
				IsLoading = true;

				// Observing on the dispatcher puts the Configuration assignment and the editor
				// rebuild on the UI thread. On failure only IsLoading is reset, so the previous
				// Configuration and editors remain.
				_LoadConfigurationSubscription = Observable.FromAsync(() => Task.Run(LoadConfiguration)).ObserveOnDispatcher().Subscribe(configuration =>
				{
					Configuration = configuration;
					OnConfigurationChanged();

					IsLoading = false;
				}, exception =>
					{
						IsLoading = false;
					});
			}
		}

		protected void RefreshGrid()
		{
			if (!Model.IsConnected)
				return;

			// Attribute and selection changes only notify the existing editors; descriptors are
			// rebuilt only after a model Changed event.
			EditorEntries?.Notify();
		}

		/// <summary>
		/// The descriptor's technical name is the attribute key as text, and it is shown under the
		/// definition's description. Its connector reads and writes through GetValue and SetValue
		/// for that key, and Position orders it among the other editors.
		/// </summary>
		private static PropertyDescriptor MakePropertyDescriptor<T>(string name, string displayName, PropertyCategory category, string description, int index)
		{
			return new PropertyDescriptor(name, typeof(T))
			{
				Name = displayName,
				Description = description,
				Category = category,
				CustomConnectProperties =
					(connector, desc) =>
						new UniversalPropertyConnector<T, AttributePropertyGridViewModelBase>(
							c => GetValue<T>(c),
							SetValue,
							connector.Cast<AttributePropertyGridViewModelBase>(name)),
				EditorProperties = new EditorPropertyAttribute
				{
					Position = index
				}
			};
		}

		private static void SetValue<T>(IPropertyConnector<AttributePropertyGridViewModelBase> propertyConnector, T value)
		{
			// The name is the attribute key as text, so a name that isn't a ushort, such as a
			// group title, writes nothing.
			if (!ushort.TryParse(propertyConnector.Name, out var key))
				return;

			// Every selected item gets the same value; with no selection nothing changes.
			propertyConnector.Value.ItemProvider.SelectedItems?.ForEach(c =>
			{
				c[key].Value = value;
			});
		}

		private static IEnumerable<T> GetValue<T>(IPropertyConnector<AttributePropertyGridViewModelBase> propertyConnector)
		{
			// Returns null rather than an empty sequence when the name isn't a key.
			if (!ushort.TryParse(propertyConnector.Name, out var key))
				return null;

			// Yields one value per selected item for this key; a missing provider or selection
			// yields an empty sequence.
			return propertyConnector.Value?.ItemProvider?.SelectedItems?.Select(c => c[key]?.Value).OfTypeOrDefault<T>()
			       ?? Enumerable.Empty<T>();
		}

		private void CreatePropertyDescriptor(DescriptorCollection<PropertyDescriptor> propertyDescriptors, AttributePropertyGridCategory category)
		{
			var propertyCategory = new PropertyCategory(category.Title, category.Index);

			foreach (AttributePropertyGridEntry entry in category.Entries)
			{
				CreatePropertyDescriptor(propertyDescriptors, entry, propertyCategory);
			}
		}

		private void CreatePropertyDescriptor(DescriptorCollection<PropertyDescriptor> propertyDescriptors, AttributePropertyGridEntry entry, PropertyCategory category)
		{
			// Entries that are neither items nor groups add nothing.
			if (entry is AttributePropertyGridItem item)
			{
				CreatePropertyDescriptor(propertyDescriptors, item, category);
			}
			else if (entry is AttributePropertyGridGroup group)
			{
				CreatePropertyDescriptor(propertyDescriptors, group, category);
			}
		}

		private void CreatePropertyDescriptor(DescriptorCollection<PropertyDescriptor> propertyDescriptors, AttributePropertyGridGroup group, PropertyCategory category)
		{
			// Empty groups add nothing, and a one-item group is shown as its plain item without a
			// group row.
			if (group.Items.Count == 0)
				return;

			var groupTitle = group.Title;
			var groupDescription = group.Description;

			var items = group.Items.Select(i => i.Key.ToString()).ToArray();
			if (items.Length == 1)
			{
				CreatePropertyDescriptor(propertyDescriptors, group.Items[0], category);
				return;
			}

			// A group of two or more items gets a composite descriptor keyed by its title, which
			// lists its item keys as children and has a column count equal to the item count. Each
			// item then gets its own descriptor too. Example: a group with keys 5, 6 and 7 takes
			// one position for itself and then one each for 5, 6 and 7, four in all.
			propertyDescriptors[groupTitle] = new PropertyDescriptor(groupTitle)
			{
				Name = groupTitle,
				Description = groupDescription,
				Category = category,
				EditorProperties = new CompositeEditorPropertyAttribute(items)
				{
					SortChildren = true,
					Position = _EditorIndex++,
					PresenterType = typeof(NumericValueListPropertyViewModel),
					EntryType = EditorPropertyEntryType.Custom
				},
				Metadata = new NumericPropertyMetadataAttribute
				{
					ColumnCount = items.Length
				}
			};

			group.Items.ForEach(item =>
			{
				CreatePropertyDescriptor(propertyDescriptors, item, category);
			});
		}

		private void CreatePropertyDescriptor(DescriptorCollection<PropertyDescriptor> propertyDescriptors, AttributePropertyGridItem item, PropertyCategory category)
		{
			// Items whose key the provider's configuration doesn't define are skipped.
			var definition = ItemProvider?.Configuration?.GetDefinition(item.Key);
			if (definition is null)
				return;

			string propertyName = definition.Key.ToString();
			var propertyDescription = definition.Description;
			// The descriptor description is the key prefixed with K, so key 12 gives "K12".
			var propertyKey = $"K{definition.Key}";

			// String, int, float and date attributes, and catalog attributes, each map to one of
			// the value types registered with the parser.
			switch (definition)
			{
				case AttributeDefinition attr:
					switch (attr.Type)
					{
						case AttributeType.String:
							propertyDescriptors[propertyName] = MakePropertyDescriptor<string>(propertyName, propertyDescription, category, propertyKey, _EditorIndex++);
							break;

						case AttributeType.Int:
							propertyDescriptors[propertyName] = MakePropertyDescriptor<int?>(propertyName, propertyDescription, category, propertyKey, _EditorIndex++);
							break;

						case AttributeType.Float:
							propertyDescriptors[propertyName] = MakePropertyDescriptor<double?>(propertyName, propertyDescription, category, propertyKey, _EditorIndex++);
							break;

						case AttributeType.Date:
							propertyDescriptors[propertyName] = MakePropertyDescriptor<DateTime?>(propertyName, propertyDescription, category, propertyKey, _EditorIndex++);
							break;
					}
					break;

				case CatalogAttributeDefinition _:
					propertyDescriptors[propertyName] = MakePropertyDescriptor<CatalogEntry>(propertyName, propertyDescription, category, propertyKey, _EditorIndex++);
					break;
			}

			// Lets subclasses adjust each stored descriptor with its definition at hand.
			OnPropertyDescriptorCreated(propertyDescriptors[propertyName], definition);
		}

		protected virtual void OnPropertyDescriptorCreated(PropertyDescriptor descriptor, AbstractAttributeDefinition definition)
		{
		}

		public void Dispose()
		{
			// Stops a pending configuration load as well as all navigation subscriptions.
			_LoadConfigurationSubscription?.Dispose();

			_Subscriptions.Dispose();
		}

		#region INavigation

		public bool NavigateFrom(bool closing)
		{
			// Clearing disposes the subscriptions, so events stop until the next NavigateTo. Calls
			// must pair, because each NavigateTo adds three more subscriptions.
			_Subscriptions.Clear();

			return true;
		}

		public bool NavigateTo()
		{
			// A model Changed event reloads the configuration and rebuilds the editors, while the
			// attribute and selection changes below only refresh the grid.
			_Subscriptions.Add(Observable.FromEventPattern<EventArgs>(Model, "Changed").ObserveOnDispatcher().Subscribe(e =>
			{
				RefreshEditors();
			}));

			_Subscriptions.Add(Observable.FromEventPattern<AttributeEventArgs>(Model, nameof(Model.AttributesChanged)).ObserveOnDispatcher().Subscribe(e =>
			{
				RefreshGrid();
			}));

			_Subscriptions.Add(Observable.FromEventPattern(ItemProvider, nameof(ItemProvider.SelectedItemsChanged)).ObserveOnDispatcher().Subscribe(e =>
			{
				RefreshGrid();
			}));

			// Reloads on every arrival, which picks up changes made while the view was navigated
			// away.
			RefreshEditors();

			return true;
		}

		#endregion INavigation

		/// <summary>
		/// Rebuilds descriptors from Configuration: categories come first, then top-level entries
		/// under General, with positions counted from 0. Does nothing before a configuration has
		/// loaded.
		/// </summary>
		public void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			if (Configuration is null)
				return;

			_EditorIndex = 0;

			Configuration.Categories.ForEach(c =>
			{
				CreatePropertyDescriptor(propertyDescriptors, c);
			});

			Configuration.Entries.ForEach(e =>
			{
				CreatePropertyDescriptor(propertyDescriptors, e, _GeneralCategory);
			});
		}
	}
}
