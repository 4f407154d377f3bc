/*
 * View model for a group in the layout editor. It wraps each of the model's items in an item view
 * model and tracks unsaved changes to title, description and membership. It limits which
 * attributes may join the group. ApplyChanges then writes the title, description, items and their
 * order back to the model.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributePropertyGridGroupViewModel : AttributePropertyGridEntryViewModel<AttributePropertyGridGroup>
	{
		/// <summary>
		/// Keeps a newly created group counted as modified until the first ApplyChanges.
		/// </summary>
		private bool _IsNewlyAdded;

		private string _Description;
		public string Description
		{
			get => _Description;
			set => Set(ref _Description, value);
		}

		private string _Title;
		public override string Title
		{
			get => _Title;
			set => Set(ref _Title, value);
		}

		public AttributePropertyGridGroupViewModel(AttributePropertyGridGroup model, Configuration configuration, IAttributePropertyGridContainerViewModel parent, bool isNewlyAdded = false)
			: base(model, parent)
		{
			_IsNewlyAdded = isNewlyAdded;

			_Title = model.Title;
			_Description = Model.Description;

			foreach (AttributePropertyGridItem item in model.Items)
			{
				Items.Add(new AttributePropertyGridItemViewModel(item, configuration, this));
			}
		}

		/// <summary>
		/// Compares against the model's stored title and description, so editing a field back to
		/// its saved text clears that change.
		/// </summary>
		public override bool IsModified =>
			_IsNewlyAdded 
			|| !string.Equals(Title, Model.Title) || !string.Equals(Description, Model.Description) 
			|| Items.Any(i => i.IsModified) 
			|| base.IsModified;

		public override AttributePropertyGridEntity Entity => AttributePropertyGridEntity.Group;

		public bool CanAdd(ICollection<AttributePropertyGridItemViewModel> items)
		{
			// Without a candidate list there is nothing to check, so adding is allowed.
			if (items is null)
				return true;

			// date and catalog attributes can't be grouped at all
			var incompatibleItemsSelected = items.Any(i => i.Definition.GetDefinitionType() == AttributeDefinitionType.Date ||
				i.Definition.GetDefinitionType() == default(AttributeDefinitionType) ||
				i.Definition.GetDefinitionType() == AttributeDefinitionType.Catalog);

			if (incompatibleItemsSelected)
				return false;

			// Joining the candidates with the current members and grouping them by definition type
			// leaves a single group only when all of them share one type. For example, two members
			// of one type plus a candidate of another type make two groups, and the add is
			// rejected.
			var groupedItemTypes = items.Concat(Items.Cast<AttributePropertyGridItemViewModel>()).GroupBy(i => i.Definition.GetDefinitionType());

			// the group already contains attributes of different types
			// own items are already tested so a different type would be from another item and different types can't be grouped
			if (groupedItemTypes.Count() > 1)
				return false;

			return true;
		}

		/// <summary>
		/// Only attribute items may join a group, and a single item goes through the same type test
		/// as a multiple selection.
		/// </summary>
		public override bool CanAdd(IAttributePropertyGridEntryViewModel entry) => entry is AttributePropertyGridItemViewModel item && CanAdd(new[] { item });

		public override void ApplyChanges()
		{
			// The base reset runs first, so this group's parent and Moved baseline are accepted
			// together with its own fields.
			base.ApplyChanges();

			_IsNewlyAdded = false;
			Model.Description = Description;
			Model.Title = Title;

			foreach(var entry in Items)
			{
				entry.ApplyChanges();
			}

			// Model.Items is rebuilt from the children in their current order, after each child
			// has accepted its changes, so moves and reordering take effect here.
			Model.Items.Clear();
			Model.Items.AddRange(Items.OfType<AttributePropertyGridItemViewModel>().Select(i => i.Model));
		}
	}
}
