/*
 * Configures deviation display, either from nominal values or from a list of reference measurement
 * IDs with optional lower and upper tolerances. Activation depends on the chosen mode having what
 * it needs. The config can be read and written as XML elements, and BeginDeserialization resets
 * part of its state before elements are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class ShowDeviationsConfig : IExtendedSerializable
    {
        private readonly List<Guid> _ReferenceMeasurements = new List<Guid>();

        private bool _IsActive;

        public ShowDeviationsConfig()
        {
            ShowDeviationsMode = ShowDeviationsMode.DeviationFromNominalValue;
        }

        /// <summary>
        /// Met in nominal mode, or in reference mode when at least one reference measurement is
        /// set. Any other mode never meets it.
        /// </summary>
        private bool ArePrerequisitesMet =>
            ShowDeviationsMode == ShowDeviationsMode.DeviationFromNominalValue || HasReferenceMeasurements;

        public bool HasReferenceMeasurements =>
            ShowDeviationsMode == ShowDeviationsMode.DeviationFromReferenceMeasurement &&
            ReferenceMeasurements.Length > 0;

        public bool IsActive
        {
            // The stored flag is checked against the prerequisites again on every read. It reads
            // false while reference mode has no measurements, even if it was stored true.
            get => _IsActive && ArePrerequisitesMet;

            // The stored flag is also masked on write. For example, setting true in reference mode
            // with no measurements stores false, and adding measurements later does not turn it
            // back on until IsActive is set again.
            set => _IsActive = value && ArePrerequisitesMet;
        }

        public Guid[] ReferenceMeasurements
        {
            // Returns a copy, so changing the array does not change the config. Only the setter
            // replaces the list.
            get => _ReferenceMeasurements.ToArray();
            set
            {
                _ReferenceMeasurements.Clear();
                // Null clears the list instead of throwing.
                if (value != null)
                {
                    _ReferenceMeasurements.AddRange(value);
                }
            }
        }

        public double? LowerReferenceTolerance { get; set; }

        public double? UpperReferenceTolerance { get; set; }

        public ShowDeviationsMode ShowDeviationsMode { get; set; }

        public override bool Equals(object obj)
        {
            var config = obj as ShowDeviationsConfig;
            // IsActive is compared as the effective value, and reference measurements must match
            // in the same order. Tolerances use object.Equals, so two nulls count as equal.
            return config != null && IsActive == config.IsActive &&
                   ShowDeviationsMode == config.ShowDeviationsMode &&
                   ReferenceMeasurements.SequenceEqual(config.ReferenceMeasurements) &&
                   Equals(LowerReferenceTolerance, config.LowerReferenceTolerance) &&
                   Equals(UpperReferenceTolerance, config.UpperReferenceTolerance);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so only the count of measurements is scaled
            // by -33. Every field used here is also compared in Equals, so equal configs hash the
            // same.
            return IsActive.GetHashCode() ^ ShowDeviationsMode.GetHashCode() ^ ReferenceMeasurements.Length * -33;
        }

        public void Serialize(IWritableNode node)
        {
            node.WriteBooleanElement("IsActive", IsActive);

            node.WriteEnumElement("ShowDeviationsMode", ShowDeviationsMode);

            // Tolerances and the measurement list are written only when set. A missing element on
            // read leaves the value set by BeginDeserialization.
            if (LowerReferenceTolerance != null)
            {
                node.WriteDoubleElement("LowerReferenceTolerance", (double) LowerReferenceTolerance);
            }

            if (UpperReferenceTolerance != null)
            {
                node.WriteDoubleElement("UpperReferenceTolerance", (double) UpperReferenceTolerance);
            }

            if (!ReferenceMeasurements.IsNullOrEmpty())
            {
                node.PushNode("ReferenceMeasurements");

                foreach (var measurement in ReferenceMeasurements)
                {
                    node.WriteGuidElement("Guid", measurement);
                }

                node.PopNode();
            }
        }

        public bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case "IsActive":
                    // Evaluated against the mode and measurements present at this moment. Elements
                    // read later, such as the mode, do not change the stored flag, but they do
                    // change what the getter returns.
                    IsActive = node.ReadBooleanElement();
                    return true;

                case "ReferenceMeasurements":
                    ReferenceMeasurements = node.ReadGuidElementList();
                    return true;

                case "ShowDeviationsMode":
                    ShowDeviationsMode = node.ReadEnumElement<ShowDeviationsMode>();
                    return true;

                case "LowerReferenceTolerance":
                    LowerReferenceTolerance = node.ReadDoubleElement();
                    return true;

                case "UpperReferenceTolerance":
                    UpperReferenceTolerance = node.ReadDoubleElement();
                    return true;

                default:
                    return false;
            }
        }

        public void BeginDeserialization(Version version)
        {
            // Backwards compatibility. In older versions this element was optional,
            // so reset all properties now.
            IsActive = true;
            // Tolerances are cleared so absent elements read as null. The mode and reference
            // measurements are not reset here.
            LowerReferenceTolerance = null;
            UpperReferenceTolerance = null;
        }

        public void EndDeserialization(Version version)
        {
        }
    }
}
