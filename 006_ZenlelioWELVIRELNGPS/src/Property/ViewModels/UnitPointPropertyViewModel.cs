using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    /// <summary>
    ///     Visual Representation of a Point.
    /// </summary>
    public class UnitPointPropertyViewModel : NumericValueListPropertyViewModel
    {
        #region Metadata

        /// <summary>
        ///     NumericPropertyMetadata.
        /// </summary>
        private static readonly NumericPropertyMetadataAttribute DefaultNumericMetadata = new NGPS.Property.Metadata.UnitValuePropertyMetadataAttribute { ResourceType = typeof(UnitPoint) };
        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="UnitPointPropertyViewModel" /> class.
        /// </summary>
        /// <param name="model">
        ///     <see cref="ObjectViewModelBase{T}.Model" />
        /// </param>
        /// <param name="metadata">
        ///     <see cref="PropertyViewModelBase.Metadata" />
        /// </param>
        public UnitPointPropertyViewModel(IPropertyConnector<UnitPoint> model, IPropertyMetadata metadata = null) : base(ToNumericCollectionConnector(model), (metadata as NumericPropertyMetadataAttribute) ?? DefaultNumericMetadata)
        {
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns one value per edited point, in the display unit. Any name other than "X" reads
        /// Y.
        /// </summary>
        private static IEnumerable<double> GetValue(IPropertyConnector<UnitPoint> propertyConnector, string name)
        {
            // ReSharper disable once ImplicitlyCapturedClosure
            return propertyConnector.Values.Select(point => name == nameof(UnitPoint.X) ? point.X.AsDisplayUnit() : point.Y.AsDisplayUnit());
        }

        /// <summary>
        /// Writes the edited coordinate to every selected point and keeps each point's other
        /// coordinate. Both coordinates are rebuilt in the current display unit.
        /// </summary>
        private static void SetValue(IPropertyConnector<UnitPoint> propertyConnector, string name, double value)
        {
            // Read once so that all the new points use the same unit.
            var unit = UnitValue.DisplayUnit;
            // ReSharper disable once ImplicitlyCapturedClosure
            propertyConnector.Values = propertyConnector.Values.Select(
                                     point => name == nameof(UnitPoint.X) ? new UnitPoint(value, point.Y.AsDisplayUnit(), unit) : new UnitPoint(point.X.AsDisplayUnit(), value, unit));
        }

        /// <summary>
        ///     Converts a <see cref="IPropertyConnector{T}" /> to a <see cref="IPropertyConnector" />.
        /// </summary>
        /// <param name="propertyConnector">The <see cref="IPropertyConnector{T}" /> to convert.</param>
        public static IPropertyConnector ToNumericCollectionConnector(IPropertyConnector<UnitPoint> propertyConnector)
        {
            // ReSharper disable once PossiblyImpureMethodCallOnReadonlyVariable
            return new SpecializedPropertyConnector<UnitPoint, double>(propertyConnector, new[] { nameof(UnitPoint.X), nameof(UnitPoint.Y) }, GetValue, SetValue);
        }
        #endregion
    }
}
