/*
 * Sorts the nullable GUID equal to MasterGuid ahead of all others and treats any other pair as
 * equal.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService
{
    using System;
    using System.Collections.Generic;

    public class MasterGuidComparer : IComparer<Guid?>
    {
        public MasterGuidComparer(Guid? masterGuid)
        {
            MasterGuid = masterGuid;
        }

        public Guid? MasterGuid { get; }

        /// <summary>
        /// Example: with master M, Compare(M, X) is -1, Compare(X, M) is 1, and Compare(X, Y) is 0.
        /// When the master is null, a null value counts as the master.
        /// </summary>
        public int Compare(Guid? p1, Guid? p2)
        {
            if (Equals(p1, MasterGuid) && !Equals(p2, MasterGuid))
            {
                return -1;
            }

            if (!Equals(p1, MasterGuid) && Equals(p2, MasterGuid))
            {
                return 1;
            }

            return 0;
        }
    }
}
