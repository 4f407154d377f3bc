/*
 * Pairs a build phase with its loaded bundle data and audit part paths. Null lists become empty
 * ones, so callers can enumerate Bundles and AuditParts directly. Name reads through to the phase
 * and needs a non-null phase.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit {
    [DebuggerDisplay("{Name} (Bundles: {Bundles.Count})")]
    public class AuditBuildPhaseData {
        public AuditBuildPhaseData(AuditBuildPhase phase, List<AuditBundleData> bundleData, PathInformation[] auditParts) {
            this.BuildPhase = phase;
            this.Bundles = bundleData ?? new List<AuditBundleData>();
            this.AuditParts = auditParts ?? new PathInformation[0];
        }

        public string Name => this.BuildPhase.BuildPhaseName;

        public AuditBuildPhase BuildPhase { get; private set; }

        public PathInformation[] AuditParts { get; private set; }

        public List<AuditBundleData> Bundles { get; private set; }
    }
}
