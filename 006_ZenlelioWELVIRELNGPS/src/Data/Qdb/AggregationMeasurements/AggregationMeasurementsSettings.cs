/*
 * Holds the aggregation options for measurements (on or off, value selection type, interval), with
 * value equality and node-based serialization. Serialize writes three named elements. Deserialize
 * is called once per child node and returns true only for those three names, which leaves unknown
 * nodes to the caller. A new instance is inactive, uses the Daily interval and the default
 * selection type.
 */
using static Zenlelio.WELVIREL.PiWeb.Api.Common.Data.WellKnownCatalogEntries;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.AggregationMeasurements;

public class AggregationMeasurementsSettings : ISerializable
{
    /// <summary>
    /// One shared instance, and its properties are settable.
    /// </summary>
    public static readonly AggregationMeasurementsSettings Empty = new AggregationMeasurementsSettings();

    public AggregationMeasurementsSettings()
    {
        AggregationInterval = Measurement.AggregationInterval.Daily;
    }

    public bool IsActive { get; set; }
    public AggregatedValueSelectionType AggregatedValueSelectionType { get; set; }
    public Measurement.AggregationInterval AggregationInterval { get; set; }

    public override bool Equals(object? obj)
    {
        return obj is AggregationMeasurementsSettings other &&
               IsActive == other.IsActive &&
               AggregatedValueSelectionType == other.AggregatedValueSelectionType &&
               AggregationInterval == other.AggregationInterval;
    }

    public override int GetHashCode()
    {
        // XOR of the same three fields that Equals compares, so equal settings always hash alike.
        return IsActive.GetHashCode() ^ AggregatedValueSelectionType.GetHashCode() ^ AggregationInterval.GetHashCode();
    }

    public void Serialize(IWritableNode node)
    {
        node.WriteBooleanElement("IsActive", IsActive);
        node.WriteEnumElement("AggregatedValueSelectionType", AggregatedValueSelectionType);
        node.WriteEnumElement("AggregationInterval", AggregationInterval);
    }

    /// <summary>
    /// The element names must match those written by Serialize, or the value is skipped and false
    /// is returned.
    /// </summary>
    public bool Deserialize(IReadableNode node)
    {
        switch (node.Name)
        {
            case "IsActive":
                IsActive = node.ReadBooleanElement();
                return true;

            case "AggregatedValueSelectionType":
                AggregatedValueSelectionType = node.ReadEnumElement<AggregatedValueSelectionType>();
                return true;

            case "AggregationInterval":
                AggregationInterval = node.ReadEnumElement<Measurement.AggregationInterval>();
                return true;

            default:
                return false;
        }
    }
}
