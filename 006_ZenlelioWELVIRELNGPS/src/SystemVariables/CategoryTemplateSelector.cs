/*
 * Chooses between two data templates for grouped items: bottom-level groups, groups with a null
 * name and groups whose name converts to an empty string get SubCategoryTemplate, and only named
 * upper-level groups get CategoryTemplate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Zenlelio.WELVIREL.NGPS.SystemVariables
{
	// Template selector to select DataTemplate according to the Hierarchical level
	internal class CategoryTemplateSelector : DataTemplateSelector
	{
		public DataTemplate CategoryTemplate { get; set; }
		public DataTemplate SubCategoryTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			var collectionGroup = item as CollectionViewGroup;
			if (collectionGroup.IsBottomLevel)
				return SubCategoryTemplate;

			if (collectionGroup.Name == null)
				return SubCategoryTemplate;

			if (Convert.ToString(collectionGroup.Name) == "")
				return SubCategoryTemplate;

			return CategoryTemplate;
		}
	}
}
