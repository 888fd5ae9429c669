/*
 * Runs Get, Walk and GetBulk over SNMPv3 as snmpd users with different authentication and privacy
 * settings. It also checks that a wrong password fails quickly. Each case builds a v2c binder
 * through Steps.Binder and converts it with Steps.V3, so only the credentials differ from the
 * plain manager tests.
 */
using System.Diagnostics;
using System.Linq;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.SNMP.Runtime.Activities.SNMP;
using BelveNex.Resources.Plugins.SNMP;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>The manager steps over SNMPv3 against snmpd's users (tests/snmpd.conf).</summary>
    [Collection("agents")]
    public class V3Tests
    {
        [Theory]
        [InlineData(AuthenticationProtocol.MD5, "md5des", "md5despass", PrivacyAlgorithm.DES, "md5desprivacy")]
        [InlineData(AuthenticationProtocol.SHA1, "shaaes", "shaaespass", PrivacyAlgorithm.AESCFB128, "shaaesprivacy")]
        [InlineData(AuthenticationProtocol.None, "noauth", null, PrivacyAlgorithm.None, null)]
        public void Get(AuthenticationProtocol protocol, string user, string password, PrivacyAlgorithm privacy, string privacyPassword)
        {
            var binder = Steps.V3(Steps.Binder<GetBinder>("sysName.0"), protocol, user, password, privacy, privacyPassword);
            var row = Steps.Run(new GetRuntime(), binder).Datasets["result"].Rows.Single();
            Assert.Equal("1.3.6.1.2.1.1.5.0", row[2]);
            Assert.Equal("OctetString", row[5]);
        }

        [Theory]
        [InlineData(AuthenticationProtocol.SHA1, "shaaes192", "shaaespass", PrivacyAlgorithm.AES192, "shaaesprivacy")]
        [InlineData(AuthenticationProtocol.None, "noauth", null, PrivacyAlgorithm.None, null)]
        public void Walk(AuthenticationProtocol protocol, string user, string password, PrivacyAlgorithm privacy, string privacyPassword)
        {
            // Walk and GetBulk cover AES192 and AES256, while Get covers DES and AES128.
            var binder = Steps.V3(Steps.Binder<WalkBinder>("system"), protocol, user, password, privacy, privacyPassword);
            var rows = Steps.Run(new WalkRuntime(), binder).Datasets["result"].Rows;
            Assert.True(rows.Count >= 7);
            // The walk starts at sysDescr.0, the first object under system.
            Assert.Equal("1.3.6.1.2.1.1.1.0", rows[0][2]);
        }

        [Theory]
        [InlineData(AuthenticationProtocol.MD5, "md5only", "md5onlypass", PrivacyAlgorithm.None, null)]
        [InlineData(AuthenticationProtocol.SHA1, "shaaes256", "shaaespass", PrivacyAlgorithm.AES256, "shaaesprivacy")]
        public void GetBulk(AuthenticationProtocol protocol, string user, string password, PrivacyAlgorithm privacy, string privacyPassword)
        {
            var binder = Steps.V3(Steps.Binder<GetBulkBinder>(null), protocol, user, password, privacy, privacyPassword);
            binder.ListItems.Add(new VariableListItem { VariableNames = "ifDescr" });
            // Two repetitions of ifDescr give exactly two rows, and the first is the loopback
            // interface.
            binder.RMaxVarBinding = 2;
            var rows = Steps.Run(new GetBulkRuntime(), binder).Datasets["result"].Rows;
            Assert.Equal(new object[] { "1.3.6.1.2.1.2.2.1.2.1", "lo" }, new[] { rows[0][2], rows[0][3] });
            Assert.Equal(2, rows.Count);
        }

        [Fact]
        public void WrongAuthenticationPasswordFailsWithoutWaitingForTheTimeout()
        {
            // No privacy is set, and the password does not match the md5only user.
            var binder = Steps.V3(Steps.Binder<GetBinder>("sysName.0"), AuthenticationProtocol.MD5, "md5only", "not-the-password");
            var watch = Stopwatch.StartNew();
            var e = Assert.Throws<ActivityException>(() => Steps.Run(new GetRuntime(), binder));
            Assert.Equal(R.NoResponse, e.Message);
            // The agent reports the failed authentication, so the step must end with NoResponse
            // before the three-second timeout. A step that waited out the timeout would fail this
            // check.
            Assert.True(watch.Elapsed.TotalSeconds < binder.RTimeOutAfter, "the agent's report ends the step");
        }
    }
}
