#region using

using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

#endregion

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
    /// <summary>
    /// A capability check which is specified with a lower and an upper partial capability limit as well as a lower capability limit.
    /// </summary>
    public sealed class CapabilityRangeCheck : ISerializable
    {
        #region Constructor methods

        /// <summary>
        /// Initializes a new instance of the <see cref="CapabilityRangeCheck" /> class.
        /// </summary>
        /// <param name="active">if set to <c>true</c> the check is active.</param>
        /// <param name="partlyCapabilityLimit">The partly capability limit.</param>
        /// <param name="capabilityLimit">The capability limit.</param>
        public CapabilityRangeCheck(bool active, double partlyCapabilityLimit, double capabilityLimit)
        {
            this.Active = active;
            this.CapabilityLimit = capabilityLimit;
            this.PartlyCapabilityLimit = partlyCapabilityLimit;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets if this check is active.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the lower capability limit.
        /// </summary>
        public double CapabilityLimit { get; set; }

        /// <summary>
        /// Gets or sets the lower partial capability limit.
        /// </summary>
        public double PartlyCapabilityLimit { get; set; }

        #endregion

        /// <summary>Serializes the specified node.</summary>
        /// <param name="node">The node.</param>
        public void Serialize(IWritableNode node)
        {
            // Each check writes its own Check node; attribute names must match those read in
            // Deserialize.
            node.PushNode(@"Check");
            node.WriteBooleanAttribute(@"Active", this.Active);
            node.WriteDoubleAttribute(@"CapabilityLimit", this.CapabilityLimit);
            node.WriteDoubleAttribute(@"PartlyCapabilityLimit", this.PartlyCapabilityLimit);
            node.PopNode();
        }

        /// <summary>Deserializes the specified node.</summary>
        /// <param name="node">The node.</param>
        /// <returns>A value indicating whether something was deserialized.</returns>
        public bool Deserialize(IReadableNode node)
        {
            // Returning false for other node names tells the caller this node was not consumed.
            if (node.Name == @"Check")
            {
                this.Active = node.ReadBooleanAttribute(@"Active");
                // Active and CapabilityLimit are read without a presence check and are expected in
                // every Check node.
                this.CapabilityLimit = node.ReadDoubleAttribute(@"CapabilityLimit");
                // PartlyCapabilityLimit is optional on read, so data without it keeps the value
                // already set on this instance.
                if (node.HasAttribute(@"PartlyCapabilityLimit"))
                {
                    this.PartlyCapabilityLimit = node.ReadDoubleAttribute(@"PartlyCapabilityLimit");
                }

                return true;
            }

            return false;
        }
    }
}
