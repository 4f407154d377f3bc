/*
 * Passes a measurement only when its UUID is in the Uuids set, so an empty set rejects every
 * measurement. Equality is set equality, and the hash uses only the count, so equal sets hash
 * alike. Serialization writes each UUID under a Uuids node, which Deserialize reads back,
 * replacing the current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.PlotData.Filter.Measurement
{
  public class MeasurementUuidFilterEntry : MeasurementFilterEntry
  {
    public MeasurementUuidFilterEntry()
    {
      this.Uuids = new HashSet<Guid>();
    }

    public MeasurementUuidFilterEntry(params Guid[] uuids)
    {
      // Null and empty arguments both give an empty set.
      if (uuids == null || uuids.Length == 0)
      {
        this.Uuids = new HashSet<Guid>();
      }
      else
      {
        this.Uuids = new HashSet<Guid>(uuids);
      }
    }

    public HashSet<Guid> Uuids { get; }

    public override bool IsValid(GroupedMeasurement measurement)
    {
      return this.Uuids.Contains(measurement.UUID);
    }

    public override string GetName()
    {
      return "";
    }

    public override bool Equals(object obj)
    {
      var other = obj as MeasurementUuidFilterEntry;
      return other != null && this.Uuids.SetEquals(other.Uuids);
    }

    public override int GetHashCode()
    {
      return this.Uuids.Count;
    }

    public override void Serialize(IWritableNode node)
    {
      base.Serialize(node);

      node.PushNode("Uuids");
      this.Uuids.ForEach(uuid => node.WriteGuidElement("Uuid", uuid));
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
        // Clears first so that the read list replaces, rather than merges into, the set built by
        // the constructor.
        this.Uuids.Clear();
        this.Uuids.UnionWith(node.ReadGuidElementList());
        return true;
      }

      return false;
    }
  }
}
