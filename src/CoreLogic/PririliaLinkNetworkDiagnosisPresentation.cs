namespace SelvoNor.CoreLogic
{
    /// <summary>Hint-only presentation reverse lookup (D228): wire name → localized resource key.
    /// MUST NOT be used on the playback path. Unknown or null wire names return null.</summary>
    public static class PririliaLinkNetworkDiagnosisPresentation
    {
        /// <summary>
        /// Linear scan over all codes; the key is built from the caller's wire name, which equals
        /// the matched code's wire name.
        /// </summary>
        public static string? ResourceKey(string? wireName)
        {
            if (string.IsNullOrEmpty(wireName))
            {
                return null;
            }
            foreach (var code in System.Enum.GetValues<PririliaLinkNetworkDiagnosisCode>())
            {
                // UnreachableUnknown is skipped so its wire name never yields a netdiag key.
                if (code != PririliaLinkNetworkDiagnosisCode.UnreachableUnknown &&
                    PririliaLinkNetworkDiagnosis.WireName(code) == wireName)
                {
                    return "pririlia_link/netdiag/" + wireName;
                }
            }
            return null;
        }

        /// <summary>Resource key for a failed LAN preflight (D232): the DIAGNOSED specific advice
        /// for the top-level dialog. <c>UnreachableUnknown</c> keeps the generic checklist.</summary>
        public static string PreflightFailureResourceKey(PririliaLinkNetworkDiagnosisCode code) =>
            code == PririliaLinkNetworkDiagnosisCode.UnreachableUnknown
                ? "pririlia_link/lan_requirements_hint"
                : "pririlia_link/netdiag/" + PririliaLinkNetworkDiagnosis.WireName(code);
    }
}
