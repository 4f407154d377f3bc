using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
  /// <summary>
    /// Defines the view model mediating between the underlying attribute property grid view and the model <see cref="AttributePropertyGridCategory"/>.
    /// </summary>
    public class AttributePropertyGridCategoryViewModel : AttributePropertyGridEntryViewModel<AttributePropertyGridCategory>
    {
        #region members


        private bool _IsNewlyAdded;
        private int _Index;
        private string _Title;

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of <see cref="AttributePropertyGridCategoryViewModel"/>.
        /// </summary>
        /// <param name="model">The model representing the attribute property grid category.</param>
        /// <param name="configuration">The server configuration.</param>
        /// <param name="parent">The view model of the parent attribute property grid configuration.</param>
        /// <param name="isNewlyAdded">Indicates if the attribute property grid category has been newly added by the user.</param>
        public AttributePropertyGridCategoryViewModel(AttributePropertyGridCategory model, Configuration configuration,
                        IAttributePropertyGridContainerViewModel parent, bool isNewlyAdded = false) :
                        base(model, parent)
        {
            _IsNewlyAdded = isNewlyAdded;
            _Index = Model.Index;
            _Title = Model.Title;
            var entrys = model.Entries;
            // A model with null Entries yields a category with no child view models instead of
            // throwing.
            foreach (var item in entrys ?? Enumerable.Empty<AttributePropertyGridEntry>())
            {
                Items.Add(AttributePropertyGridConfigurationViewModel.CreateEntryViewModel(item, configuration, this));
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets and sets the index of the attribute property grid category.
        /// </summary>
        public int Index
        {
            get { return _Index; }
            set { this.Set(ref _Index, value, nameof(Index)); }
        }

        /// <summary>
        /// Gets and sets the title of the attribute property grid category.
        /// </summary>
        public override string Title
        {
            get { return _Title; }
            set { this.Set(ref _Title, value, nameof(Title)); }
        }

        /// <inheritdoc />
        public override bool IsModified
        {
            get
            {
                // Any one of these differences (new, retitled, reindexed, or a modified child)
                // reports the category as modified; otherwise the base decides.
                if (!_IsNewlyAdded 
                    && string.Equals(Title, Model.Title) 
                    && Index == Model.Index
                    && Items.Any(i => i.IsModified) == false)
                {
                    return base.IsModified;
                }

                return true;
            }
        }

        /// <inheritdoc />
        public override AttributePropertyGridEntity Entity { get { return AttributePropertyGridEntity.Category; } }

        #endregion

        #region methods

        /// <inheritdoc />
        public override void ApplyChanges()
        {
            // Base changes are applied first, then the newly added flag is cleared, so IsModified
            // can turn false once the model matches.
            base.ApplyChanges();
            _IsNewlyAdded = false;
            Model.Index = Index;
            Model.Title = Title;
            // Children apply their own changes before GetEntry is read, so the rebuilt entry list
            // holds their updated state.
            foreach (var item in Items)
            {
                item.ApplyChanges();
            }
            // The entry list is rebuilt in Items order, so removed, added and reordered children
            // all reach the model.
            Model.Entries.Clear();
            Model.Entries.AddRange(Items.Select(i => i.GetEntry()));
        }

        /// <inheritdoc />
        public override bool CanAdd(IAttributePropertyGridEntryViewModel entry)
        {
            // Categories cannot be nested, so another category is refused; every other entity kind
            // is accepted.
            return !(entry.Entity == AttributePropertyGridEntity.Category);
        }

        #endregion
    }
}
