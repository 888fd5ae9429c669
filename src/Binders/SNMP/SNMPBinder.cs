using BelveNex.Plugins.SNMP.Actions;

namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// The step settings that every SNMP runtime reads: the agent, the timeouts and their units,
    /// the version with its v3 security, and where and how the result is stored.
    /// </summary>
    public class SNMPBinder
    {
        public string RIPAddress { get; set; }
        public string Community { get; set; }
        public int RRemortPort { get; set; }
        public int RTimeOutAfter { get; set; }
        public int RBroadCastDelay { get; set; }
        public int RDiscoveryTimeout { get; set; }
        public Measure TimeOutMeasure { get; set; }
        public Measure BroadcastMeasure { get; set; }
        public Measure DiscoveryMeasure { get; set; }
        public VersionType VersionType { get; set; }
        public AuthenticationProtocol AuthenticationProtocol { get; set; }
        public string AuthUserName { get; set; }
        public string AuthPassword { get; set; }
        public PrivacyAlgorithm PrivacyAlgorithmType { get; set; }
        public string PrivacyPassword { get; set; }
        public string RVarName { get; set; }
        public string RDataset { get; set; }
        public bool TimetickValues { get; set; }
        public bool StringNotationOID { get; set; }
    }
}
