/*
 * Sends traps of each SNMP version to snmptrapd and finds the resulting log entry by a marker
 * string. Trap builds the common binder: it is aimed at the trap port and carries one OctetString
 * binding holding the marker. Each test adds its own settings and runs SendTrapRuntime. It then
 * asks the agents fixture for the log entry containing the marker and checks its text.
 */
using System;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.SNMP.Runtime.Activities.SNMP;
using BelveNex.Resources.Plugins.SNMP;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>SendTrap for each version, read back from snmptrapd's log.</summary>
    [Collection("agents")]
    public class SendTrapTests
    {
        private readonly Agents agents;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh GUID. A
        /// lookup therefore cannot match another test's trap.
        /// </summary>
        private readonly string marker = Guid.NewGuid().ToString("N");

        public SendTrapTests(Agents agents)
        {
            this.agents = agents;
        }

        private SendTrapBinder Trap(VersionType version, GenericType type)
        {
            // The variable name serves as the trap's enterprise OID, as the v1 log line shows.
            var binder = Steps.Binder<SendTrapBinder>("enterprises.8072.9999", version);
            binder.RRemortPort = Steps.TrapPort;
            binder.GenericType = type;
            binder.ParamBinder.Add(new ParametersBinder { VariableNames = "1.3.6.1.2.1.1.5.0", VariableValues = marker, Syntax = VariableSyntax.OctetString });
            return binder;
        }

        [Fact]
        public void V1EnterpriseSpecific()
        {
            var binder = Trap(VersionType.SNMPV1, GenericType.EnterpriseSpecific);
            binder.TrapSpecificNo = 17;
            Steps.Run(new SendTrapRuntime(), binder);
            var entry = agents.Trap(marker);
            Assert.Contains("SNMP v1, community public", entry);
            // In v1 the enterprise and the specific number travel in the trap header, shown here
            // with the 17 set above.
            Assert.Contains(".1.3.6.1.4.1.8072.9999 Enterprise Specific Trap (17)", entry);
            Assert.Contains(".1.3.6.1.2.1.1.5.0 = STRING: \"" + marker + "\"", entry);
        }

        [Fact]
        public void V2cLinkDownWithTwoSyntaxes()
        {
            var binder = Trap(VersionType.SNMPV2C, GenericType.LinkDown);
            binder.ParamBinder.Add(new ParametersBinder { VariableNames = "1.3.6.1.2.1.2.2.1.1.1", VariableValues = "42", Syntax = VariableSyntax.Integer32 });
            Steps.Run(new SendTrapRuntime(), binder);
            var entry = agents.Trap(marker);
            // In v2c the trap type is carried as the snmpTrapOID.0 binding, and linkDown is its
            // standard OID.
            Assert.Contains(".1.3.6.1.6.3.1.1.4.1.0 = OID: .1.3.6.1.6.3.1.1.5.3", entry);
            Assert.Contains(".1.3.6.1.2.1.1.5.0 = STRING: \"" + marker + "\"", entry);
            Assert.Contains(".1.3.6.1.2.1.2.2.1.1.1 = INTEGER: 42", entry);
        }

        [Fact]
        public void V3WithSHAAndAESUnderTheEngineId()
        {
            var binder = Steps.V3(Trap(VersionType.SNMPV3, GenericType.ColdStart), AuthenticationProtocol.SHA1,
                "trapuser", "trapuserpass", PrivacyAlgorithm.AESCFB128, "trapuserprivacy");
            // A v3 trap is sent by the authoritative engine, so the sender's engine ID is set
            // explicitly here.
            binder.EngineID = "0x8000000001020304";
            Steps.Run(new SendTrapRuntime(), binder);
            var entry = agents.Trap(marker);
            Assert.Contains(".1.3.6.1.6.3.1.1.4.1.0 = OID: .1.3.6.1.6.3.1.1.5.1", entry);
        }

        [Fact]
        public void EmptyEnterpriseNameFails()
        {
            var binder = Trap(VersionType.SNMPV1, GenericType.ColdStart);
            // Blanking the enterprise name is expected to fail with NoSuchname.
            binder.RVarName = "";
            var e = Assert.Throws<ActivityException>(() => Steps.Run(new SendTrapRuntime(), binder));
            Assert.Equal(R.NoSuchname, e.Message);
        }
    }
}
