/*
 * Formats a row's date and time attribute for display as local time in the current culture, giving
 * null for a missing, null or DBNull value.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
	public class DateTimeAttributeTextBlock : AttributeTableTextBlock
	{
		public DateTimeAttributeTextBlock(AbstractAttributeDefinition definition, Func<object, IAttributeValueProviderViewModel> extractor) : base(definition, extractor)
		{
		}

		protected override string GetCellValue(object cellContext)
		{
			if (!(cellContext is AttributeValueViewModel attribute) || attribute.Value == null || attribute.Value == DBNull.Value)
			{
				return null;
			}

			// Any other non-null value must unbox as a DateTime or this cast throws; a DateTime of
			// Unspecified kind is taken as UTC by ToLocalTime.
			var time = (DateTime?) attribute.Value;
			if (!time.HasValue) return null;

			// Convert the time to local, so that the grid displays all DateTimes as local time...
			return time.Value.ToLocalTime().ToString(CultureInfo.CurrentCulture);
		}

	}
}
