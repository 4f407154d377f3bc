using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data
{
    /// <summary>
    /// Represents settings information for <see cref="ToleranceExceedanceClassification"/>.
    /// </summary>
    [EditorProperty(PresenterType = typeof(Property.ViewModels.ToleranceExceedanceClassificationSettingsPropertyViewModel))]
    public sealed class ToleranceExceedanceClassificationSettings : IExtendedSerializable {
        /// <summary>
        /// Creates an instance.
        /// </summary>
        public ToleranceExceedanceClassificationSettings() {
            // Four limits give five colours.
            RangeLimits = new[]{0.5, 1.0, 1.5, 2.0}.ToList();
        }
        /// <summary>
        /// Creates an instance with the provided parameters.
        /// </summary>
        public ToleranceExceedanceClassificationSettings(List<double> rangeLimits) {
            // The list is stored, not copied, so deserializing clears and sorts the caller's list
            // too. A null list makes NumberOfColors throw.
            RangeLimits = rangeLimits;
        }

        /// <summary>
        ///     Gets the number of colors for the exceedance diff based classification.
        /// </summary>
        /// <remarks>
        /// Number of colors = Number of limits + 1
        /// </remarks>
        public int NumberOfColors => RangeLimits.Count + 1;

        /// <summary>
        /// Gets limits for the classification of deviation to exceedance of the tolerance.
        /// The values do not consider direction.
        /// </summary>
        public List<double> RangeLimits { get; }

        /// <inheritdoc />
        public bool Equals(ToleranceUsageClassificationSettings other)
        {
            bool result = false;
            if (other != null)
            {
                result = (other.NumberOfColors == NumberOfColors);
                if (result)
                {
                    result = RangeLimits.SequenceEqual(other.RangeLimits);
                }
            }
            return result;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var other = obj as ToleranceExceedanceClassificationSettings;
            return other != null && RangeLimits.SequenceEqual(other.RangeLimits);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Only the count is hashed, and instances with equal limits always share it.
            return 0
                 ^ NumberOfColors.GetHashCode();
        }

        /// <inheritdoc />
        public void Serialize(IWritableNode node) {
            node.PushNode(nameof(RangeLimits));
            // One Threshold element per limit, in list order.
            RangeLimits.ForEach(ItemToSerialize => node.WriteDoubleElement("Threshold", ItemToSerialize));
            node.PopNode();
        }

        /// <inheritdoc />
        public bool Deserialize(IReadableNode node) {
            if (node.Name == nameof(RangeLimits)) {
                // A second RangeLimits node replaces the limits read before rather than adding to
                // them.
                RangeLimits.Clear();
                RangeLimits.AddRange(node.ReadNodes().Select(limitNode => limitNode.ReadDoubleElement()));
                // Keeps the ascending order even if the file holds the limits unsorted; duplicates
                // are kept.
                RangeLimits.Sort();
                return true;
            }
            return false;
        }

        /// <inheritdoc />
        public void BeginDeserialization(Version version) {
            // A file without a RangeLimits node leaves the list empty: zero limits and one colour,
            // not the four defaults.
            RangeLimits.Clear();
        }

        /// <inheritdoc />
        public void EndDeserialization(Version version) {
        }
    }
}
