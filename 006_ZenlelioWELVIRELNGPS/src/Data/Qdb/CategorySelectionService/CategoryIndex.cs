/*
 * Identifies a measured value by pairing a measurement UUID with a characteristic UUID, for use as
 * a dictionary key. The data item factory maps null input, or any missing or empty UUID, to the
 * shared empty index. The measurement value factory copies both UUIDs without checks.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.PlotData;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService
{
    public struct CategoryIndex
    {
        private Guid _MeasurementUuid;
        private Guid _CharacteristicUuid;

        public CategoryIndex(Guid measurementUuid, Guid characteristicUuid)
        {
            _MeasurementUuid = measurementUuid;
            _CharacteristicUuid = characteristicUuid;
        }

        public static CategoryIndex Create(IMeasurementDataItem measurementDataItem)
        {
            if (measurementDataItem == null)
                return Empty;

            var measurementUuid = measurementDataItem.Measurement?.UUID ?? Guid.Empty;
            var characteristicUuid = measurementDataItem.MeasurementValue?.Characteristic?.Uuid ?? Guid.Empty;

            // Both parts must be set. A measurement with a known UUID but no characteristic still
            // yields the empty index, so all such items share one key.
            if (measurementUuid == Guid.Empty || characteristicUuid == Guid.Empty)
                return Empty;

            return new CategoryIndex(measurementUuid, characteristicUuid);
        }

        public static CategoryIndex Create(MeasurementService.MeasurementValue value)
        {
            // Reads value.Characteristic directly, so a value without a characteristic throws
            // instead of yielding the empty index.
            return new CategoryIndex(value.MeasurementUuid, value.Characteristic.Uuid);
        }

        static CategoryIndex Empty = new CategoryIndex(Guid.Empty, Guid.Empty);
    }
}
