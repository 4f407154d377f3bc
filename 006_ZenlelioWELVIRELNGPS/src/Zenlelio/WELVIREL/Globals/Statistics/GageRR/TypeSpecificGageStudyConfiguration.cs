using Common;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using ISerializable = Zenlelio.WELVIREL.PiWeb.Serialization.Xml.ISerializable;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
    /// <summary>
    /// A check against a single integer capability limit.
    /// </summary>
    public sealed class IntegerCapabilityCheck : ISerializable
    {
        /// <summary>
        /// A check rated only against one integer limit, without a partly capable band.
        /// </summary>
        public IntegerCapabilityCheck(bool active, int capabilityLimit)
        {
            Active = active;
            CapabilityLimit = capabilityLimit;
        }

        /// <summary>
        /// Determines if the check is active and will be displayed.
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// The value that has to be exceeded to be rated as capable.
        /// </summary>
        public int CapabilityLimit { get; set; }

        public void Serialize(IWritableNode node)
        {
            // Writes into a child node named Check; Deserialize accepts only a node of that name.
            node.PushNode("Check");

            node.WriteBooleanAttribute("Active", Active);
            node.WriteIntegerAttribute("CapabilityLimit", CapabilityLimit);

            node.PopNode();
        }

        public bool Deserialize(IReadableNode node)
        {
            if (node.Name == "Check")
            {
                Active = node.ReadBooleanAttribute("Active");
                CapabilityLimit = node.ReadIntegerAttribute("CapabilityLimit");

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// A check whether a value lies within a lower and an upper limit.
    /// </summary>
    public sealed class SimpleRangeCheck : ISerializable
    {
        /// <summary>
        /// Limits are integers, so this check suits counts such as the number of measurements.
        /// </summary>
        public SimpleRangeCheck(bool active, int lowerLimit, int upperLimit)
        {
            Active = active;
            LowerLimit = lowerLimit;
            UpperLimit = upperLimit;
        }

        /// <summary>
        /// Determines if the check is active and will be displayed.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// The lower limit of the check.
        /// </summary>
        public int LowerLimit { get; set; }

        /// <summary>
        /// The upper limit of the check.
        /// </summary>
        public int UpperLimit { get; set; }

        public void Serialize(IWritableNode node)
        {
            // Uses the same Check node name as IntegerCapabilityCheck, so the enclosing node name
            // decides which check is read.
            node.PushNode("Check");

            node.WriteBooleanAttribute("Active", Active);
            node.WriteIntegerAttribute("LowerLimit", LowerLimit);
            node.WriteIntegerAttribute("UpperLimit", UpperLimit);

            node.PopNode();
        }

        public bool Deserialize(IReadableNode node)
        {
            // Nodes with any other name are left for the caller to handle.
            if (node.Name == "Check")
            {
                Active = node.ReadBooleanAttribute("Active");
                LowerLimit = node.ReadIntegerAttribute("LowerLimit");
                UpperLimit = node.ReadIntegerAttribute("UpperLimit");

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Contains common configuration for all different studies.
    /// </summary>
    public abstract partial class TypeSpecificGageStudyConfiguration
    {
        /// <summary>
        /// The key for the geometric element id.
        /// </summary>
        public ushort GeometricElementIdAttributeKey { get; set; } = 82;

        /// <summary>
        /// The nominal value master attribute key.
        /// </summary>
        public ushort CalibrationMasterAttributeKey { get; set; } = 2073;

        /// <summary>
        /// The process variation key.
        /// </summary>
        public ushort ProcessVariationAttributeKey { get; set; } = 2074;

        /// <summary>
        /// Gets the reference range for the given characteristic.
        /// </summary>
        /// <param name="ch">The characteristic.</param>
        /// <returns>The reference range.</returns>
        public abstract Tolerance GetReferenceRange(IInspectionPlanEntity ch);

        /// <summary>
        /// Gets the reference length for the given characteristic.
        /// </summary>
        /// <param name="ch">The characteristic.</param>
        /// <returns>The reference length.</returns>
        public abstract double? GetReferenceLength(IInspectionPlanEntity ch);

        /// <summary>
        /// Gets the reference description texts.
        /// </summary>
        /// <param name="overallReferenceDescriptionText">A text for the whole reference.</param>
        /// <param name="upperReferenceDescriptionText">A text for the upper reference value.</param>
        /// <param name="lowerReferenceDescriptionText">A text for the lower reference value.</param>
        public abstract void GetReferenceRangeDescriptionTexts(out string overallReferenceDescriptionText, out string upperReferenceDescriptionText, out string lowerReferenceDescriptionText);
    }
}
