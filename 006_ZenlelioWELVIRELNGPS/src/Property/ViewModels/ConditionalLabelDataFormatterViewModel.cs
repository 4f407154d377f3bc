/*
 * Shows the conditions of one or more label data formatters as an editable, reorderable list in a
 * property grid. The constructor builds a catalogue of condition types by scanning assemblies for
 * browsable, non-abstract LabelDataCondition subclasses. It then wraps each merge-list entry in a
 * condition view model. Adding, removing, moving, replacing and applying to all formatters each
 * run between Model.FirePropertyChanging and Model.NotifyBase plus FirePropertyChanged. A nested
 * picker offers the catalogue grouped by category and returns to a placeholder after each pick.
 * The constructor subscribes to the merge list's ListChanged event, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Collections.Merge;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public partial class ConditionalLabelDataFormatterViewModel : PropertyViewModelBase<LabelDataFormatter>, ICollectionViewModel, INotifyPropertyChanged, IPreviewable, IDisposable
    {
        public ConditionalLabelDataFormatterViewModel(ILabelDataConditionResolver labelDataConditionResolver, ConditionalLabelDataFormatterPropertyViewModel.EditorCreator editorCreator, IPropertyConnector<LabelDataFormatter> model, IMergeList<LabelDataCondition> labelDataConditionsMergeList)
            : base(model)
        {
            _LabelDataConditionResolver = labelDataConditionResolver ?? throw new ArgumentNullException(nameof(labelDataConditionResolver));
            _EditorCreator = editorCreator ?? throw new ArgumentNullException(nameof(editorCreator));
            _LabelDataConditionsMergeList = labelDataConditionsMergeList;

            // Each scanned type is created once through the resolver, so the catalogue holds
            // sample instances. Their Category and display name drive the picker, and the view
            // model reads them through AvailableConditions.
            _AvailableConditions = new ConditionScanner().Scan().Select(type => _LabelDataConditionResolver.Create(type)).ToList();
            // This must follow the assignment to _AvailableConditions, because the picker's
            // constructor groups that list and would throw on null.
            ItemToAdd = new AvailableConditionsEnum(this);

            // Items are added in merge-list order, so an Items index matches an entry position,
            // which OnItemReordered depends on.
            foreach(var mergeListEntry in _LabelDataConditionsMergeList)
                Items.Add(new LabelDataConditionViewModel(new LabelDataConditionEntry(_LabelDataConditionResolver, mergeListEntry, this) ));
            
            _LabelDataConditionsMergeList.ListChanged += MergeListOnListChanged;

            Refresh();
            
            // Runs after Items is filled, so the warning reflects the entries that were just
            // wrapped.
            RefreshWarning();
        }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();

        public ICommand InsertCommand => null;

        public ICommand RemoveCommand => null;

        /// <summary>
        /// True when any item's entry is in a tolerance category; the setter raises change
        /// notification through Set.
        /// </summary>
        public bool ContainsToleranceCondition
        {
            get => _ContainsToleranceCondition;
            set => Set(ref _ContainsToleranceCondition, value, nameof(ContainsToleranceCondition));
        }

        /// <summary>
        /// Only the merge-list entry is moved here; the Items collection itself is not reordered by
        /// this method.
        /// </summary>
        private void OnItemReordered(int from, int to)
        {
            ((LabelDataConditionViewModel) Items[from]).ConditionEntry.MoveTo(to);
        }

        private void RefreshWarning()
        {
            // An item that is not a condition view model, or that has a null entry, counts as
            // false through GetValueOrDefault.
            ContainsToleranceCondition = Items.Any(i => ((i as LabelDataConditionViewModel)?.ConditionEntry?.IsLimitCondition).GetValueOrDefault());
        }

        protected override void RefreshRequested()
        {
            // Cast throws if Items holds anything other than LabelDataConditionViewModel, so only
            // those may be added.
            Items.Cast<LabelDataConditionViewModel>().ForEach(item => item.RefreshCondition());
        }

        private void AddCondition(Type conditionType)
        {
            Model.FirePropertyChanging();

            var labelDataCondition = _LabelDataConditionResolver.Create(conditionType);

            // Null formatters are replaced with a StringLabelDataFormatter, so every selected
            // object has a formatter to take the condition.
            Model.Values = Model.Values.Select(formatter => formatter ?? new StringLabelDataFormatter());

            // A fresh merge list over each formatter's editor carries the new condition into the
            // formatters. The view model's own _LabelDataConditionsMergeList is not used here.
            var mergeList = new MergeList<LabelDataCondition>(new DefaultMergeStrategy<LabelDataCondition>());
            mergeList.Refresh(Model.Values.Select(formatter => _EditorCreator(formatter)));
            mergeList.Add(labelDataCondition);

            Model.NotifyBase();
            Model.FirePropertyChanged();
        }

        public bool SupportsSelection => false;

        public Action<int, int> ReorderingCallback => OnItemReordered;

        public object ItemToAdd { get; }

        public object SelectedItem { get; set; }

        public IPreviewModel Preview => null;

        private readonly ILabelDataConditionResolver _LabelDataConditionResolver;
        private readonly ConditionalLabelDataFormatterPropertyViewModel.EditorCreator _EditorCreator;
        private readonly IMergeList<LabelDataCondition> _LabelDataConditionsMergeList;
        private readonly IReadOnlyList<LabelDataCondition> _AvailableConditions;
        private bool _ContainsToleranceCondition;

        public void Dispose()
        {
            _LabelDataConditionsMergeList.ListChanged -= MergeListOnListChanged;
        }

        private class AvailableConditionsEnum : EnumViewModelBase<Object>
        {
            /// <summary>
            /// The connector has null delegates, so picks are handled in OnSelectedItemChanged and
            /// not through the connector.
            /// </summary>
            public AvailableConditionsEnum(ConditionalLabelDataFormatterViewModel formatterViewModel) : base(new UniversalPropertyConnector<Type>(null, null, canCommitChangesImmediately: true))
            {
                _FormatterViewModel = formatterViewModel;
                
                // Display names are resolved against the first wrapped object, which is null if
                // that object is not an Element.
                var element = _FormatterViewModel.Model.GetWrappedObjects().FirstOrDefault() as Element.Element;
                CommitChangesImmediately = false; // we don't want to fire the SelectedItem when it is automatically updated after the Items updated

                var items = new List<IEnumItemViewModel>();

                // Groups are ordered by category key. Within a group, conditions are sorted by
                // display name using the current culture.
                foreach ( var g in _FormatterViewModel._AvailableConditions.GroupBy( c => c.Category ).OrderBy( g => g.Key ) )
                {
                    var groupName = ResourceHelper.Get<LabelDataConditionCategory>( g.Key.ToString() );
                    foreach ( var condition in g.OrderBy( c => c.GetDisplayName( element ), StringComparer.CurrentCulture ) )
                        items.Add( new EnumItemViewModel( condition.GetType(), condition.GetDisplayName( element ), null, null, groupName, false ) );
                }

                SelectedItem = _ChooseItem;
                Items = items;
            }

            private readonly ConditionalLabelDataFormatterViewModel _FormatterViewModel;

            /// <summary>
            /// Placeholder entry with an empty-string model, shown whenever no pick is in progress.
            /// </summary>
            private readonly IEnumItemViewModel _ChooseItem = new EnumItemViewModel(string.Empty, ResourceHelper.Get<ConditionalLabelDataFormatterPropertyViewModel>("ChooseCondition"), false);

            protected override void OnSelectedItemChanged(IEnumItemViewModel selectedItem)
            {
                // Ignores the placeholder, including the reset below, which re-enters this method.
                if(ReferenceEquals(selectedItem, _ChooseItem))
                    return;
                
                _FormatterViewModel.AddCondition((Type)selectedItem.Model);

                // restore ChooseItem
                SelectedItem = _ChooseItem;
            }
        }

        private class ConditionScanner : Scanner
        {
            /// <summary>
            /// Assembly.Load throws if "Report.Elements" cannot be found, so scanning needs that
            /// assembly to be present.
            /// </summary>
            protected override Assembly[] ScannableAssemblies => new[] { GetType().Assembly, AppDomain.CurrentDomain.Load("Report.Elements") };

            protected override Type[] ScanAssembly(Assembly assembly)
            {
                var conditionTypes = new List<Type>();
                foreach(var type in assembly.GetTypes())
                {
                    // IsSubclassOf also excludes LabelDataCondition itself.
                    if(type.IsAbstract || !type.IsSubclassOf(typeof(LabelDataCondition)))
                        continue;

                    var browsable = AttributeCache<BrowsableAttribute>.Get(type);
                    // A type with no Browsable attribute is skipped as well, so a condition must
                    // be marked Browsable(true) to appear.
                    if(browsable == null || !browsable.Browsable)
                        continue;

                    conditionTypes.Add(type);
                }

                return conditionTypes.ToArray();
            }
        }

        public class LabelDataConditionEntry
        {
            /// <summary>
            /// Wraps one merge-list entry; all changes go through the parent's merge list and
            /// model.
            /// </summary>
            public LabelDataConditionEntry(ILabelDataConditionResolver labelDataConditionResolver, IMergeListEntry<LabelDataCondition> entry, ConditionalLabelDataFormatterViewModel parent)
            {
                _LabelDataConditionResolver = labelDataConditionResolver ?? throw new ArgumentNullException(nameof(labelDataConditionResolver));
                _Entry = entry ?? throw new ArgumentNullException(nameof(entry));
                _Parent = parent ?? throw new ArgumentNullException(nameof(parent));

                // The getter returns the snapshot from the last Refresh, and the setter ignores
                // values, so the connector only exposes those conditions.
                var getValuesDelegate = new UniversalPropertyConnector<LabelDataCondition, LabelDataFormatter>.GetValuesDelegate<LabelDataCondition>(_ => _Conditions);
                var setValuesDelegate = new UniversalPropertyConnector<LabelDataCondition, LabelDataFormatter>.SetValuesDelegate<LabelDataCondition>((_, __) => { });
                Connector = new UniversalPropertyConnector<LabelDataCondition, LabelDataFormatter>(getValuesDelegate, setValuesDelegate, _Parent.Model, canCommitChangesImmediately: true);

                // Refresh must run here, because until then _Conditions is null and the connector
                // would return null.
                Refresh();
            }

            public IPropertyConnector<LabelDataCondition> Connector { get; }

            public bool IsCommon { get; private set; }
            public IReadOnlyList<LabelDataCondition> AvailableConditions => _Parent._AvailableConditions;

            public bool IsLimitCondition { get; private set; }

            public void Refresh()
            {
                _Conditions = _Parent._LabelDataConditionsMergeList.GetElements(_Entry).ToList();

                // Common means one condition per formatter. For example, with three formatters
                // selected and this entry holding two conditions, IsCommon is false.
                IsCommon = _Parent.Model.Values.Count() == _Conditions.Count;
                // Feeds RefreshWarning; only the ToleranceLimits and ToleranceUsage categories
                // count as limit conditions.
                IsLimitCondition = _Entry?.Element.Category == LabelDataConditionCategory.ToleranceLimits || _Entry?.Element.Category == LabelDataConditionCategory.ToleranceUsage;
            }

            public void ApplyToAllFormatters()
            {
                // A common entry is already on every formatter, so nothing is done.
                if(IsCommon)
                    return;

                _Parent.Model.FirePropertyChanging();

                _Parent.Model.Values = _Parent.Model.Values.Select(formatter => formatter ?? new StringLabelDataFormatter());

                var mergeList = new MergeList<LabelDataCondition>(new DefaultMergeStrategy<LabelDataCondition>());
                mergeList.Refresh(_Parent.Model.Values.Select(formatter => _Parent._EditorCreator(formatter)));
                // AddIfNotExists adds the condition only to formatters that lack it, so no
                // formatter gets a duplicate.
                mergeList.AddIfNotExists(_Entry);

                _Parent.Model.NotifyBase();
                _Parent.Model.FirePropertyChanged();

                // Set directly, without calling Refresh, so _Conditions keeps its earlier snapshot
                // until the next Refresh.
                IsCommon = true;
            }

            public void Remove()
            {
                _Parent.Model.FirePropertyChanging();

                _Parent._LabelDataConditionsMergeList.Remove(_Entry);

                _Parent.Model.NotifyBase();
                _Parent.Model.FirePropertyChanged();
            }

            public void MoveTo(int index)
            {
                _Parent.Model.FirePropertyChanging();

                _Parent._LabelDataConditionsMergeList.Move(_Entry, index);

                _Parent.Model.NotifyBase();
                _Parent.Model.FirePropertyChanged();
            }

            public void Replace(Type conditionType)
            {
                _Parent.Model.FirePropertyChanging();

                // A new instance is created from the type and then swapped in for the entry.
                var newLabelDataCondition = _LabelDataConditionResolver.Create(conditionType);

                _Parent._LabelDataConditionsMergeList.Replace(_Entry, newLabelDataCondition);

                _Parent.Model.NotifyBase();
                _Parent.Model.FirePropertyChanged();
            }

            private readonly ILabelDataConditionResolver _LabelDataConditionResolver;
            private readonly IMergeListEntry<LabelDataCondition> _Entry;
            private readonly ConditionalLabelDataFormatterViewModel _Parent;
            /// <summary>
            /// Replaced only by Refresh; it backs the connector's getter and the IsCommon count.
            /// </summary>
            private IList<LabelDataCondition> _Conditions;
        }
    }
}
