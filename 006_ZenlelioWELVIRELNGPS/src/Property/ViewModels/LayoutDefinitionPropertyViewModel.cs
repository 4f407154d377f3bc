/*
 * Lets the user pick a layout definition type from the types the layout scanner finds. Each type
 * is shown with its localized description, a frozen 16-pixel icon and a tooltip. Items are sorted
 * with the default layout first and the rest ordinally by name. A null value counts as the default
 * layout. Picking an item stores a new instance of that type as the model value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class LayoutDefinitionPropertyViewModel : EnumViewModelBase<LayoutDefinition>
	{
		private class LayoutComparer : IComparer<IEnumItemViewModel>
		{
			private static int LayoutTypeToIndex(object modelType)
			{
				// Gives 0 for the default layout and 1 for every other type, so the default layout
				// sorts before all others.
				if (typeof(DefaultLayoutDefinition) != (Type)modelType)
				{
					return 1;
				}
				return 0;
			}

			public int Compare(IEnumItemViewModel x, IEnumItemViewModel y)
			{
				int num = LayoutTypeToIndex(x.Model) - LayoutTypeToIndex(y.Model);
				if (num == 0)
				{
					// An ordinal comparison sorts by character codes, not by culture rules, so "Z"
					// comes before "a".
					num = string.CompareOrdinal(x.Name, y.Name);
				}
				return num;
			}
		}

		public LayoutDefinitionPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			object selectedItem;
			// HasDifferentValues has to be set before the items are built, because MakeItem reads
			// it to decide selection.
			base.HasDifferentValues = !CompareHelper.HasOneDistinctValue(base.Model.Values, out selectedItem);
			base.Items = new LayoutDefinitionScanner().Scan()
				.Select((Type type) => MakeItem(type, selectedItem))
				.OrderBy((IEnumItemViewModel item) => item, new LayoutComparer())
				.ToList();
		}

		private IEnumItemViewModel MakeItem(Type layoutType, object selectedItem)
		{
			// Every scanned type needs an I18NDescriptionAttribute, or this line throws.
			string description = ((DescriptionAttribute)layoutType.GetCustomAttribute<I18NDescriptionAttribute>()).Description;
			// A frozen image is read-only and can be shared without being copied.
			ImageSource image = (ImageSource)IconAttribute.GetIconFor(layoutType).IconWpf16.GetAsFrozen();
			string toolTip = I18NTooltipAttribute.GetTooltip(layoutType);
			bool isSelected = !base.HasDifferentValues && CheckIsSelected(layoutType, selectedItem);
			return new EnumItemViewModel(layoutType, description, image, toolTip, isSelected);
		}

		private static bool CheckIsSelected(Type layoutType, object selectedItem)
		{
			if (selectedItem == null && layoutType == typeof(DefaultLayoutDefinition))
			{
				return true;
			}
			// Only an exact type match counts, so an instance of a subclass does not select its
			// base type's item.
			return selectedItem?.GetType() == layoutType;
		}

		protected override void RefreshRequested()
		{
			object selectedItem;
			base.HasDifferentValues = !CompareHelper.HasOneDistinctValue(base.Model.Values, out selectedItem);
			base.SelectedItem = (base.HasDifferentValues ? null : base.Items.FirstOrDefault((IEnumItemViewModel item) => CheckIsSelected(item.Model as Type, selectedItem)));
		}

		protected override void OnSelectedItemChanged(IEnumItemViewModel selectedItem)
		{
			// A new instance with default settings replaces the old value, so no settings carry
			// over from the previous layout.
			base.Model.Value = Activator.CreateInstance((Type)selectedItem.Model);
		}
	}
}
