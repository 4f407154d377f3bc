/*
 * Passes a measurement only when its PartUUID is among PartUuids; the default is an empty set,
 * which rejects all measurements. Setup replaces the set from any Guid sequence, which collapses
 * duplicates. Equality compares the sets regardless of order, and the hash XORs the member hashes,
 * which is also order-independent. Serialization writes the part UUIDs under a Uuids node, the
 * same layout that MeasurementUuidFilterEntry uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement
{
  public class ParentPartFilterEntry : MeasurementFilterEntry
  {
    public HashSet<Guid> PartUuids { get; private set; }

    public ParentPartFilterEntry()
    {
      this.PartUuids = new HashSet<Guid>();
    }

    public ParentPartFilterEntry Setup(IEnumerable<Guid> partUuids)
    {
      this.PartUuids = new HashSet<Guid>(partUuids);
      return this;
    }

    public override bool IsValid(GroupedMeasurement measurement)
    {
      return this.PartUuids.Contains(measurement.PartUUID);
    }

    public override string GetName()
    {
      return "";
    }

    public override bool Equals(object obj)
    {
      var other = obj as ParentPartFilterEntry;
      return other != null && this.PartUuids.SetEquals(other.PartUuids);
    }

    public override int GetHashCode()
    {
      // With an empty set the seed 0 is returned.
      return this.PartUuids.Aggregate(0, (current, uuid) => current ^ uuid.GetHashCode());
    }

    public override void Serialize(IWritableNode node)
    {
      base.Serialize(node);

      node.PushNode("Uuids");
      this.PartUuids.ForEach(uuid => node.WriteGuidElement("Uuid", uuid));
      node.PopNode();
    }

    public override bool Deserialize(IReadableNode node)
    {
      if (base.Deserialize(node))
      {
        return true;
      }

      if (node.Name == "Uuids")
      {
        // The read list replaces the existing part UUIDs instead of adding to them.
        this.PartUuids.Clear();
        this.PartUuids.UnionWith(node.ReadGuidElementList());
        return true;
      }

      return false;
    }
  }
}
