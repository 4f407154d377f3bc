/*
 * Leaf entry for one attribute. Its definition is looked up once by key from the configuration,
 * and its title, name and data type all come from that definition.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributePropertyGridItemViewModel : AttributePropertyGridEntryViewModel<AttributePropertyGridItem>
	{
		public AbstractAttributeDefinition Definition { get; }
		public string Name => Definition.Key.ToString();

		public override string Title
		{
			get => Definition.Description;
			// The title always comes from the definition and can't be edited here, so setting it
			// throws.
			set => throw new System.InvalidOperationException();
		}

		public AttributeDefinitionType DataType => Definition.GetDefinitionType();

		public override AttributePropertyGridEntity Entity => AttributePropertyGridEntity.Attribute;

		public AttributePropertyGridItemViewModel(AttributePropertyGridItem model, Configuration configuration, IAttributePropertyGridContainerViewModel parent)
			: base(model, parent)
		{
			// Leaving the item collection null makes this entry a leaf; the base Insert tolerates
			// a null Items when it moves the entry away.
			ItemCollection = null;
			Definition = configuration.GetDefinition(model.Key);
		}
	}
}
