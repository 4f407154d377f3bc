/*
 * Rates one numeric study figure against a configured check and returns Unknown, Capable,
 * PartlyCapable or NotCapable. Each overload first returns Unknown for an inactive check, so a
 * switched-off check stays distinct from a failed one. The capability overload works in either
 * direction through lowerIsBetter. The range overload tests two inclusive bounds, and the integer
 * overload compares against one inclusive limit.
 */
namespace Zenlelio.WELVIREL.Globals.Statistics.GageRR
{
    internal static class GageStudyCheckExtensions
    {
        public static GageStudyResult CalculateStatus(this CapabilityRangeCheck check, bool lowerIsBetter,
            double value)
        {
            if (!check.Active)
            {
                return GageStudyResult.Unknown;
            }

            if (lowerIsBetter)
            {
                // Written as inclusive comparisons so that NaN fails every test and ends as
                // NotCapable. Example: limits 0.05 and 0.05, value 0.04 gives Capable, 0.06 gives
                // NotCapable.
                if (value <= check.PartlyCapabilityLimit)
                {
                    if (value <= check.CapabilityLimit)
                    {
                        return GageStudyResult.Capable;
                    }

                    return GageStudyResult.PartlyCapable;
                }

                return GageStudyResult.NotCapable;
            }

            // This mirrors the branch above for higher-is-better values. For example, limits of
            // 1.33 and 1.33 give Capable for 1.40 and NotCapable for 1.20. PartlyCapable is
            // reachable here only when CapabilityLimit is above PartlyCapabilityLimit.
            if (value >= check.PartlyCapabilityLimit)
            {
                if (value >= check.CapabilityLimit)
                {
                    return GageStudyResult.Capable;
                }

                return GageStudyResult.PartlyCapable;
            }

            return GageStudyResult.NotCapable;
        }

        public static GageStudyResult CalculateStatus(this SimpleRangeCheck check, double value)
        {
            if (!check.Active)
            {
                return GageStudyResult.Unknown;
            }

            // Both bounds are inclusive. With limits 20 and 100, the values 20 and 100 are
            // Capable, while 19 or 101 is NotCapable. This overload never returns PartlyCapable.
            if (value < check.LowerLimit || value > check.UpperLimit)
            {
                return GageStudyResult.NotCapable;
            }

            return GageStudyResult.Capable;
        }

        /// <summary>
        /// Calculates the status by using integers to be able to determine the status correctly if the values are well within the bounds.
        /// </summary>
        public static GageStudyResult CalculateStatus(this IntegerCapabilityCheck check, bool lowerIsBetter,
            int value)
        {
            if (!check.Active)
            {
                return GageStudyResult.Unknown;
            }

            if (lowerIsBetter)
            {
                // The limit itself counts as Capable in both directions, and this overload has no
                // PartlyCapable outcome.
                if (value <= check.CapabilityLimit)
                    return GageStudyResult.Capable;
                return GageStudyResult.NotCapable;
            }

            if (value >= check.CapabilityLimit)
                return GageStudyResult.Capable;
            return GageStudyResult.NotCapable;
        }
    }
}
