/*
 * Pairs one attribute definition with its value view model as a single row of an attribute list.
 * The row passes on the value's sync state and raises SyncState again whenever the value changes.
 * Translate replaces the description of a fixed set of keys with localized resource text.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Resources;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	public class AttributeListViewModelItem : ViewModelBase, ISyncState
	{
		public AttributeValueViewModel Value { get; }

		public AbstractAttributeDefinitionViewModel Definition { get; }

		public AttributeListViewModelItem(AbstractAttributeDefinitionViewModel definition, AttributeValueViewModel value)
		{
			Definition = definition ?? throw new ArgumentNullException("definition");
			Value = value ?? throw new ArgumentNullException("value");
			// Subscribing here makes every value change raise SyncState, so anything bound to the
			// row's state refreshes without reading the value again.
			Value.ValueChanged += OnValueChanged;
		}

		private void OnValueChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged("SyncState");
		}

		public void Translate()
		{
			// Only the six keys below are relabelled, each with the resource string named in its
			// case; any other key keeps its current Definition.Description.
			switch (Definition.Key)
			{
			case 2101:
				Definition.Description = ResourceHelper.Get<AttributeValueProviderEditorViewModel>("NominalValue");
				break;
			case 2021:
				Definition.Description = ResourceHelper.Get<AttributeValueProviderEditorViewModel>("LogicalOperationString");
				break;
			case 2112:
				Definition.Description = ResourceHelper.Get<AttributeValueProviderEditorViewModel>("LowerTolerance");
				break;
			case 2113:
				Definition.Description = ResourceHelper.Get<AttributeValueProviderEditorViewModel>("UpperTolerance");
				break;
			case WellKnownKeys.Characteristic.LowerSpecificationLimit:
				Definition.Description = ResourceHelper.Get<AttributeValueProviderEditorViewModel>("LowerSpecificationLimit");
				break;
			case WellKnownKeys.Characteristic.UpperSpecificationLimit:
				Definition.Description = ResourceHelper.Get<AttributeValueProviderEditorViewModel>("UpperSpecificationLimit");
				break;
			}
		}

		public DataChange SyncState => Value.SyncState;

		public override string ToString()
		{
			// A null value is shown as an empty string, never as null.
			return Value.Value?.ToString() ?? "";
		}
	}
}
