using System;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
	/// <summary>
	/// Filter view model used to filter a collection of attribute items.
	/// </summary>
	public class AttributeValueFilterViewModel : ValueFilterViewModel<object>
	{
		/// <summary>
		/// Gets the attribue this filter view model is used to filter.
		/// </summary>
		public AbstractAttributeDefinition Attribute { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AttributeValueFilterViewModel"/> class.
		/// </summary>
		/// <param name="attribute">The attribue this filter view model is used to filter.</param>
		/// <param name="converter">A optional function used to convert filter values to strings.</param>
		public AttributeValueFilterViewModel(AbstractAttributeDefinition attribute, Func<object, string> converter = null) : base(converter)
		{
			// The attribute is kept for callers to know which column this filter applies to;
			// filtering itself lives in the base class.
			Attribute = attribute;
		}
	}
}
