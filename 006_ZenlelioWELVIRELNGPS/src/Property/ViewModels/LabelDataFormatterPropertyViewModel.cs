/*
 * Offers a drop-down of label data formatter types for a property grid, where one or more values
 * may be edited together. The constructor scans for concrete browsable formatter subclasses and
 * drops any type in the metadata filter. It builds one item per remaining type, with
 * DefaultLabelDataFormatter first, and marks the item whose type all values share. Choosing an
 * item replaces each value with an instance of that type and keeps its conditions.
 * RefreshRequested recomputes the mixed state and the selection from the current values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	public class LabelDataFormatterPropertyViewModel : EnumViewModelBase<LabelDataFormatter>
	{
		private class FormatterScanner : Scanner
		{
			protected override Assembly[] ScannableAssemblies
			{
				get
				{
					// Load throws if the named assembly cannot be found, and that exception leaves
					// Scan.
					return new Assembly[2]
					{
						GetType().Assembly,
						AppDomain.CurrentDomain.Load("Report.Elements")
					};
				}
			}

			protected override Type[] ScanAssembly(Assembly assembly)
			{
				List<Type> list = new List<Type>();
				Type[] types = assembly.GetTypes();
				foreach (Type type in types)
				{
					// Abstract types are skipped because the constructor later creates an instance
					// of every returned type through Activator.CreateInstance.
					if (!type.IsAbstract && type.IsSubclassOf(typeof(LabelDataFormatter)))
					{
						BrowsableAttribute browsableAttribute = AttributeCache<BrowsableAttribute>.Get(type);
						// A type with no BrowsableAttribute is left out, so a formatter must carry
						// Browsable(true) to be listed.
						if (browsableAttribute != null && browsableAttribute.Browsable)
						{
							list.Add(type);
						}
					}
				}
				return list.ToArray();
			}
		}

		/// <summary>
		/// A null entry in Values stays null after Cast, and OnSelectedItemChanged handles that
		/// case.
		/// </summary>
		private IEnumerable<LabelDataFormatter> Formatters => base.Model.Values.Cast<LabelDataFormatter>();

		public LabelDataFormatterPropertyViewModel(IPropertyConnector model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			LabelDataFormatter selectedValue;
			// TypeComparer compares formatters by type, so two formatters of the same type with
			// different settings do not count as different values.
			base.HasDifferentValues = !CompareHelper.HasOneDistinctValue(Formatters.Select((LabelDataFormatter formatter) => formatter), out selectedValue, new TypeComparer<LabelDataFormatter>());
			IEnumerable<Type> enumerable = new FormatterScanner().Scan();
			EnumPropertyMetadataAttribute enumMetadata = metadata as EnumPropertyMetadataAttribute;
			if (enumMetadata != null)
			{
				enumerable = enumerable.Where((Type type) => !((IEnumerable<object>)enumMetadata.Filter).Contains((object)type));
			}
			List<IEnumItemViewModel> list = new List<IEnumItemViewModel>();
			foreach (Type type in enumerable)
			{
				// The instance is only created to read its Name for the item's label and tooltip.
				LabelDataFormatter dataFormatter = (LabelDataFormatter)Activator.CreateInstance(type);
				// A null shared value is shown as the default formatter, but only when the values
				// are not mixed.
				bool isSelected = (selectedValue != null && type == selectedValue.GetType()) || (!base.HasDifferentValues && selectedValue == null && type == typeof(DefaultLabelDataFormatter));
				if (type == typeof(DefaultLabelDataFormatter))
				{
					// Inserting at index 0 keeps the default formatter at the top whatever order
					// the scan returns.
					list.Insert(0, new EnumItemViewModel(type, dataFormatter.Name, null, dataFormatter.Name, isSelected));
				}
				else
				{
					list.Add(new EnumItemViewModel(type, dataFormatter.Name, null, dataFormatter.Name, isSelected));
				}
			}
			base.Items = list;
		}

		protected override void OnSelectedItemChanged(IEnumItemViewModel selectedItem)
		{
			Type formatterType = (Type)selectedItem.Model;
			// A null entry gets a fresh instance of the chosen type. An entry of another type is
			// replaced, but its Conditions array is moved to the new instance. An entry that
			// already has the chosen type is kept unchanged.
			base.Model.Values = Formatters.Select((LabelDataFormatter formatter) =>
			{
				if (formatter == null)
				{
					return (LabelDataFormatter)Activator.CreateInstance(formatterType);
				}
				if (formatter.GetType() != formatterType)
				{
					LabelDataCondition[] conditions = formatter.Conditions;
					formatter = (LabelDataFormatter)Activator.CreateInstance(formatterType);
					formatter.Conditions = conditions;
				}
				return formatter;
			});
		}

		protected override void RefreshRequested()
		{
			LabelDataFormatter selectedValue;
			base.HasDifferentValues = !CompareHelper.HasOneDistinctValue(Formatters.Select((LabelDataFormatter formatter) => formatter), out selectedValue, new TypeComparer<LabelDataFormatter>());
			// When the values are mixed, nothing is selected. Otherwise a null value maps to the
			// DefaultLabelDataFormatter item, matching the rule used in the constructor.
			base.SelectedItem = (base.HasDifferentValues ? null : base.Items.FirstOrDefault((IEnumItemViewModel item) => (Type)item.Model == (selectedValue?.GetType() ?? typeof(DefaultLabelDataFormatter))));
		}
	}
}
