/*
 * Supplies the type 1 study settings: five checks with default limits, the choice of reference
 * figure and the factors for Cg and Cgk. GetReferenceLength turns either the tolerance width or
 * the process variation attribute of an entity into a reference length. GetReferenceRange centres
 * that length on the calibration master attribute, and the calculator uses the same length with
 * CgDeviationFactor. GetReferenceRangeDescriptionTexts builds display formulas from the same
 * factors. Serialize and Deserialize persist all settings and checks under matching element names.
 */
using Common;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
    /// <summary>
    /// Represents the configuration for the type 1 study.
    /// </summary>
    public sealed class Type1GageStudyConfiguration : TypeSpecificGageStudyConfiguration, ISerializable

    {
        /// <summary>
        /// Each capability check is given two equal limits, so PartlyCapable cannot occur with
        /// these defaults. The checks are created only here and are later filled by Deserialize,
        /// since their properties are get-only.
        /// </summary>
        public Type1GageStudyConfiguration()
        {
            BiasCheck = new CapabilityRangeCheck(true, 0.05, 0.05);
            ResolutionCheck = new CapabilityRangeCheck(true, 0.05, 0.05);
            NumberMeasurementsCheck = new SimpleRangeCheck(true, 20, 100);
            CgCheck = new CapabilityRangeCheck(true, 1.33, 1.33);
            CgkCheck = new CapabilityRangeCheck(true, 1.33, 1.33);

            ProcessVariationFactor = 6;
            ReferenceFigure = ReferenceFigure.Tolerance;
            CgDeviationFactor = 4;
            CgReferenceFigureFactor = 0.2;
        }

        /// <summary>
        /// The check configuration for the number of measurements.
        /// </summary>
        public SimpleRangeCheck NumberMeasurementsCheck { get; }

        /// <summary>
        /// The check configuration for the bias.
        /// </summary>
        public CapabilityRangeCheck BiasCheck { get; }

        /// <summary>
        /// The check configuration for the resolution.
        /// </summary>
        public CapabilityRangeCheck ResolutionCheck { get; }

        /// <summary>
        /// The check configuration for CG.
        /// </summary>
        public CapabilityRangeCheck CgCheck { get; }

        /// <summary>
        /// The check configuration for CGK.
        /// </summary>
        public CapabilityRangeCheck CgkCheck { get; }
        
        /// <summary>
        /// Defines which reference figure is used to calculate the reference length.
        /// </summary>
        public ReferenceFigure ReferenceFigure { get; set; }

        /// <summary>
        /// The multiplication factor to calculate the process variation.
        /// </summary>
        public double ProcessVariationFactor { get; set; }

        /// <summary>
        /// The multiplication factor to calculate cg/cgk.
        /// </summary>
        public double CgDeviationFactor { get; set; }
        
        /// <summary>
        /// The factor to calculate the reference figure for the cg calculation.
        /// </summary>
        public double CgReferenceFigureFactor { get; set; }

        /// <inheritdoc/>
        public override Tolerance GetReferenceRange(IInspectionPlanEntity ch)
        {
            if (ch == null)
            {
                return Tolerance.Unbounded;
            }

            var nominalValue = ch.GetNumber(CalibrationMasterAttributeKey);
            var length = GetReferenceLength(ch);

            // Example: a master of 10 with a length of 0.02 gives the range 9.99 to 10.01. A null
            // entity, or a missing master value or length, yields an unbounded range.
            if (nominalValue.HasValue && length.HasValue)
            {
                return new Tolerance(nominalValue.Value - length.Value / 2, nominalValue.Value + length.Value / 2);
            }

            return Tolerance.Unbounded;
        }

        /// <inheritdoc />
        public override double? GetReferenceLength(IInspectionPlanEntity ch)
        {
            if (ch == null)
            {
                return null;
            }

            var tolerances = ch.GetTolerances();
            // With defaults, a width of 0.1 gives 0.2 × 0.1 = 0.02. If Tolerance is selected but
            // the tolerance is unbounded, the next test also fails and the method returns null.
            if (ReferenceFigure == ReferenceFigure.Tolerance && !tolerances.IsUnbounded)
            {
                return CgReferenceFigureFactor * tolerances.Length;
            }

            // Process variation is scaled by both factors: with defaults and an attribute of 0.05,
            // 0.2 × 6 × 0.05 = 0.06. A missing attribute, or any other ReferenceFigure value,
            // returns null.
            if (ReferenceFigure == ReferenceFigure.ProcessVariation)
            {
                var pv = ch.GetNumber(ProcessVariationAttributeKey);
                if (pv.HasValue)
                {
                    return CgReferenceFigureFactor * ProcessVariationFactor * pv.Value;
                }
            }

            return null;
        }

        /// <inheritdoc />
        public override void GetReferenceRangeDescriptionTexts(out string overallReferenceDescriptionText,
            out string upperReferenceDescriptionText, out string lowerReferenceDescriptionText)
        {
            // Half of CgReferenceFigureFactor is shown because the range extends that far on each
            // side of the master; with the default 0.2 the text reads xᴹ ± 0.1T. String
            // interpolation formats these numbers with the current culture.
            if (ReferenceFigure == ReferenceFigure.Tolerance)
            {
                overallReferenceDescriptionText = $"{ResourceHelper.Get<Type1GageStudyConfiguration>("CalibrationMaster")} ± {CgReferenceFigureFactor / 2} x {ResourceHelper.Get<Type1GageStudyConfiguration>("ToleranceWidth")} [xᴹ ± {CgReferenceFigureFactor / 2}T]";
                upperReferenceDescriptionText = $"xᴹ + {CgReferenceFigureFactor / 2}T";
                lowerReferenceDescriptionText = $"xᴹ - {CgReferenceFigureFactor / 2}T";
                return;
            }

            // Any ReferenceFigure other than Tolerance gets this process variation wording. With
            // defaults, the bracket reads xᴹ ± 0.1x3σ.
            overallReferenceDescriptionText =
                $"{ResourceHelper.Get<Type1GageStudyConfiguration>("CalibrationMaster")} ± {CgReferenceFigureFactor / 2} x {ProcessVariationFactor / 2}*{ResourceHelper.Get<Type1GageStudyConfiguration>("ProcessVariation")} [xᴹ ± {CgReferenceFigureFactor / 2}x{ProcessVariationFactor / 2}σ]";
            upperReferenceDescriptionText = $"xᴹ + {CgReferenceFigureFactor / 2} x {ProcessVariationFactor / 2}σ";
            lowerReferenceDescriptionText = $"xᴹ - {CgReferenceFigureFactor / 2} x {ProcessVariationFactor / 2}σ";
        }

        /// <inheritdoc />
        public void Serialize(IWritableNode node)
        {
            // Scalar settings are written as elements before the nested checks. Each check sits in
            // its own child node, and Deserialize must match that node's name.
            node.WriteEnumElement("ReferenceFigure", ReferenceFigure);
            node.WriteDoubleElement("ProcessVariationFactor", ProcessVariationFactor);
            node.WriteDoubleElement("CgDeviationFactor", CgDeviationFactor);
            node.WriteDoubleElement("CgReferenceFigureFactor", CgReferenceFigureFactor);
            // The number-of-measurements check is stored as CheckNumberMeasurements rather than
            // under its property name, and Deserialize matches that literal.
            node.PushNode("CheckNumberMeasurements");
            NumberMeasurementsCheck.Serialize(node);
            node.PopNode();
            node.PushNode("CgCheck");
            CgCheck.Serialize(node);
            node.PopNode();
            node.PushNode("CgkCheck");
            CgkCheck.Serialize(node);
            node.PopNode();
            node.PushNode("ResolutionCheck");
            ResolutionCheck.Serialize(node);
            node.PopNode();
            node.PushNode("BiasCheck");
            BiasCheck.Serialize(node);
            node.PopNode();
        }

        /// <inheritdoc />
        public bool Deserialize(IReadableNode node)
        {
            // Elements are dispatched by name, so their order in stored data does not matter, and
            // unknown names return false. Checks are filled in place through node.Deserialize.
            switch (node.Name)
            {
                case nameof(ReferenceFigure):
                    ReferenceFigure = node.ReadEnumElement<ReferenceFigure>();
                    return true;
                case nameof(ProcessVariationFactor):
                    ProcessVariationFactor = node.ReadDoubleElement();
                    return true;
                case nameof(CgDeviationFactor):
                    CgDeviationFactor = node.ReadDoubleElement();
                    return true;
                case nameof(CgReferenceFigureFactor):
                    CgReferenceFigureFactor = node.ReadDoubleElement();
                    return true;
                case "CheckNumberMeasurements":
                    node.Deserialize(NumberMeasurementsCheck);
                    return true;
                case nameof(CgCheck):
                    node.Deserialize(CgCheck);
                    return true;
                case nameof(CgkCheck):
                    node.Deserialize(CgkCheck);
                    return true;
                case nameof(BiasCheck):
                    node.Deserialize(BiasCheck);
                    return true;
                case nameof(ResolutionCheck):
                    node.Deserialize(ResolutionCheck);
                    return true;
                default:
                    return false;
            }
        }
    }
}
