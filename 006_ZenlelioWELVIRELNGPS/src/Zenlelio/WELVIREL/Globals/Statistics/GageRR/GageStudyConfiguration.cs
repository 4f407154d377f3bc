/*
 * Holds the settings shared by all gage studies: two measurement attribute keys, a significance
 * level and one nested configuration per study type. Serialize writes the scalar settings as
 * elements and nests each study configuration under its own child node. Deserialize is called per
 * element and dispatches on the element name. It fills the nested configurations in place, because
 * their properties are get-only and created in the constructor. GetConfiguration ties one instance
 * to a report's user data.
 */
using System.ComponentModel;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
    /// <summary>
    /// Represents the user configuration for a gage study.
    /// </summary>
    public class GageStudyConfiguration : ISerializable
    {
        private const double FactorSignificanceLevel99Percent = 5.1516;
        private const double FactorSignificanceLevel9973Percent = 6;

        /// <summary>
        /// These defaults stay in effect until Deserialize overwrites them, so an element absent
        /// from stored data leaves its default in place.
        /// </summary>
        public GageStudyConfiguration()
        {
            PartIdentifierMeasurementAttributeKey = 14;
            OperatorIdentifierMeasurementAttributeKey = 8;
            SignificanceLevel = SignificanceLevel.SignificanceLevel99Percent;

            Type1StudyConfiguration = new Type1GageStudyConfiguration();
            Type2StudyConfiguration = new Type2GageStudyConfiguration();
            Type3StudyConfiguration = new Type3GageStudyConfiguration();
        }

        /// <summary>
        /// The measurement attribute key for the part identifier.
        /// </summary>
        public ushort PartIdentifierMeasurementAttributeKey { get; set; }

        /// <summary>
        /// The measurement attribute key for the operator identifier.
        /// </summary>
        public ushort OperatorIdentifierMeasurementAttributeKey { get; set; }

        /// <summary>
        /// The used significance level.
        /// </summary>
        public SignificanceLevel SignificanceLevel { get; set; }

        /// <summary>
        /// Maps the selected level to its factor. Any enum value other than the two handled cases
        /// falls back to FactorSignificanceLevel9973Percent.
        /// </summary>
        internal double SignificanceLevelFactor
        {
            get 
            { 
                switch (SignificanceLevel) 
                {
                    case SignificanceLevel.SignificanceLevel99Percent: 
                        return FactorSignificanceLevel99Percent;
                    case SignificanceLevel.SignificanceLevel9973Percent:
                        return FactorSignificanceLevel9973Percent;
                }

                return FactorSignificanceLevel9973Percent;
            }
        }

        /// <summary>
        /// The study configuration for the type 1 study.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Type1GageStudyConfiguration Type1StudyConfiguration { get; }

        /// <summary>
        /// The study configuration for the type 2 study.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Type2GageStudyConfiguration Type2StudyConfiguration { get; }

        /// <summary>
        /// The study configuration for the type 3 study.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Type3GageStudyConfiguration Type3StudyConfiguration { get; }

        public void Serialize(IWritableNode node)
        {
            // These element names must stay equal to the property names, because Deserialize
            // matches them with nameof. Renaming a property without keeping its literal stops
            // existing stored elements from matching.
            node.WriteIntegerElement("PartIdentifierMeasurementAttributeKey", PartIdentifierMeasurementAttributeKey);
            node.WriteIntegerElement("OperatorIdentifierMeasurementAttributeKey", OperatorIdentifierMeasurementAttributeKey);
            node.WriteEnumElement("SignificanceLevel", SignificanceLevel);

            // Each PushNode is paired with a PopNode, so the next nested configuration is written
            // as a sibling and not inside the previous one.
            node.PushNode("Type1StudyConfiguration");
            Type1StudyConfiguration.Serialize(node);
            node.PopNode();

            node.PushNode("Type2StudyConfiguration");
            Type2StudyConfiguration.Serialize(node);
            node.PopNode();

            node.PushNode("Type3StudyConfiguration");
            Type3StudyConfiguration.Serialize(node);
            node.PopNode();
        }

        public bool Deserialize(IReadableNode node)
        {
            // Unknown element names return false and change nothing.
            switch (node.Name)
            {
                case nameof(PartIdentifierMeasurementAttributeKey):
                    // The integer read is narrowed to ushort by an explicit cast, and no range
                    // check is applied here.
                    PartIdentifierMeasurementAttributeKey = (ushort)node.ReadIntegerElement();
                    return true;
                case nameof(OperatorIdentifierMeasurementAttributeKey):
                    OperatorIdentifierMeasurementAttributeKey = (ushort)node.ReadIntegerElement();
                    return true;
                case nameof(SignificanceLevel):
                    SignificanceLevel = node.ReadEnumElement<SignificanceLevel>();
                    return true;
                case nameof(Type1StudyConfiguration):
                    // Nested configurations are filled through node.Deserialize, which keeps the
                    // instances created in the constructor.
                    node.Deserialize(Type1StudyConfiguration);
                    return true;
                case nameof(Type2StudyConfiguration):
                    node.Deserialize(Type2StudyConfiguration);
                    return true;
                case nameof(Type3StudyConfiguration):
                    node.Deserialize(Type3StudyConfiguration);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The factory ignores its argument and builds a default configuration under the key
        /// GageRRConfiguration. Whatever is stored under that key is cast directly, so an object of
        /// another type there throws InvalidCastException.
        /// </summary>
        public static GageStudyConfiguration GetConfiguration(Report report)
        {
            return (GageStudyConfiguration)report.UserData.GetOrAdd("GageRRConfiguration", x => new GageStudyConfiguration());
        }
    }
}
