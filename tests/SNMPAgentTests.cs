/*
 * Checks SNMPAgent's offline conversion of OID names and its tick formatting, with no agent
 * needed.
 */
using System;
using BelveNex.Plugins.SNMP.Actions;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    public class SNMPAgentTests
    {
        private readonly SNMPAgent agent = new SNMPAgent();

        [Theory]
        [InlineData("sysDescr", "1.3.6.1.2.1.1.1")]
        [InlineData("sysName.0", "1.3.6.1.2.1.1.5.0")]
        [InlineData("SNMPv2-MIB::sysName.0", "1.3.6.1.2.1.1.5.0")]
        public void NamesBecomeNumeric(string name, string oid)
        {
            // Symbolic names, with or without a module prefix, become dotted numeric OIDs.
            Assert.Equal(oid, agent.GetStringDescription(name));
        }

        [Theory]
        [InlineData("1.3.6.1.2.1.1.5.0", "sysName.0")]
        [InlineData(".1.3.6.1.4.1.8072.3", "1.3.6.1.4.1.8072.3")]
        [InlineData("2.5.4", "2.5.4")]
        public void NumericOidsTakeTheLongestKnownPrefix(string oid, string name)
        {
            // A leading dot is dropped, and an OID with no known name comes back numeric.
            Assert.Equal(name, agent.GetStringDescription(oid));
        }

        [Fact]
        public void UnknownNameThrows()
        {
            Assert.ThrowsAny<Exception>(() => agent.GetStringDescription("noSuchObjectName.0"));
        }

        [Fact]
        public void TimeTicksBecomeText()
        {
            // 123456 hundredths of a second is 1234.56 seconds, which is 20 minutes and 34.56
            // seconds.
            Assert.Equal("0 days, 00:20:34.56", agent.GetTime("123456"));
        }
    }
}
