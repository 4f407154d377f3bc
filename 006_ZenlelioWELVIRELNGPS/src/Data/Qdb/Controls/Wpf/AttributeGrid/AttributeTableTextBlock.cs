/*
 * Draws the text of one attribute's cell for a table row. The data context is first mapped to a
 * row through the optional extractor. The row is then indexed by the attribute's key to get the
 * cell. The cell is shown as its own string form unless it holds no value, and its style comes
 * from the base class helper.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Table;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.AttributeGrid
{
    public class AttributeTableTextBlock : TableTextBlockBase
    {
        private readonly AbstractAttributeDefinition _AttributeDefinition;
        private readonly Func<object, IAttributeValueProviderViewModel> _Extractor;

        public AttributeTableTextBlock(AbstractAttributeDefinition attributeDefinition, Func<object, IAttributeValueProviderViewModel> extractor)
        {
            _AttributeDefinition = attributeDefinition;
            _Extractor = extractor;
        }

        protected override object GetRowContext(object dataContext)
        {
            // Without an extractor, the data context itself is the row.
            if (_Extractor == null)
                return dataContext;

            return _Extractor(dataContext);
        }

        protected override object GetCellContext(object rowContext)
        {
            // If the row is not a value provider, there is no cell and null is returned.
            return (rowContext as IAttributeValueProviderViewModel)?[_AttributeDefinition.Key];
        }

        protected override string GetCellValue(object cellContext)
        {
            // Returns null when the cell is not an AttributeValueViewModel, when its Value is null
            // (the comparison is then null == false, which is false), or when Value is DBNull.
            // Otherwise it uses the view model's ToString, not Value's.
            return (cellContext as AttributeValueViewModel)?.Value?.Equals(DBNull.Value) == false
                ? cellContext.ToString()
                : null;
        }

        protected override TableCellStyle GetCellStyle(object cellContext)
        {
            return SyncStateToCellStyle(cellContext);
        }
    }
}
