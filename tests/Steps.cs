/*
 * Builds binders aimed at the local test agent and runs runtimes the way the host does, through
 * Execute with an ExecuteArgs that carries the binder. Binder sets the shared defaults, and V3
 * switches an existing binder to SNMPv3 credentials. Run returns the runtime so tests can read its
 * datasets.
 */
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Binders.SNMP;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>Builds step settings aimed at the test agent and runs them as the host does.</summary>
    internal static class Steps
    {
        /// <summary>
        /// AgentPort receives requests; TrapPort is where trap tests send.
        /// </summary>
        public const int AgentPort = 16161;
        public const int TrapPort = 16162;

        public static T Binder<T>(string varName, VersionType version = VersionType.SNMPV2C, string community = "public")
            where T : SNMPBinder, new()
        {
            return new T
            {
                RIPAddress = "127.0.0.1",
                RRemortPort = AgentPort,
                Community = community,
                RTimeOutAfter = 3,
                TimeOutMeasure = Measure.Seconds,
                DiscoveryMeasure = Measure.Seconds,
                RDiscoveryTimeout = 3,
                VersionType = version,
                RVarName = varName,
                RDataset = "result",
            };
        }

        public static T V3<T>(T binder, AuthenticationProtocol protocol, string user, string password,
            PrivacyAlgorithm privacy = PrivacyAlgorithm.None, string privacyPassword = null)
            where T : SNMPBinder
        {
            // Changes and returns the same binder, so a call to V3 can wrap a call to Binder.
            binder.VersionType = VersionType.SNMPV3;
            binder.AuthenticationProtocol = protocol;
            binder.AuthUserName = user;
            binder.AuthPassword = password;
            binder.PrivacyAlgorithmType = privacy;
            binder.PrivacyPassword = privacyPassword;
            return binder;
        }

        public static T Run<T>(T runtime, SNMPBinder binder) where T : ActivityRuntime
        {
            runtime.Execute(new ExecuteArgs { Binder = binder });
            return runtime;
        }
    }
}
