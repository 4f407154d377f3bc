/*
 * A column of the attribute grid: its attribute definition, an extractor that turns a row object
 * into a value provider view model, and the element that draws it.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid {

	public interface IAttributeColumn {
		AbstractAttributeDefinition Attribute { get; }

		Func<object, IAttributeValueProviderViewModel> Extractor { get; }

		AttributeTableTextBlock GetElement();
	}
}
