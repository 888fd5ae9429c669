/*
 * Runs each manager step against the local snmpd and inspects the rows it writes into the named
 * dataset. As the assertions read them, column 2 holds the OID, column 3 the value, column 4 its
 * hex form and column 5 the syntax name. Set is checked twice: first its own row, then a separate
 * Get that proves the agent stored the value.
 */
using System.Linq;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.SNMP.Runtime.Activities.SNMP;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>The manager steps against snmpd, each read back from the dataset it made.</summary>
    [Collection("agents")]
    public class ManagerJobTests
    {
        [Fact]
        public void GetReadsAnOctetStringGivenByName()
        {
            var row = Steps.Run(new GetRuntime(), Steps.Binder<GetBinder>("sysDescr.0")).Datasets["result"].Rows.Single();
            Assert.Equal("1.3.6.1.2.1.1.1.0", row[2]);
            Assert.Equal("OctetString", row[5]);
            Assert.Contains("Linux", (string)row[3]);
            // Column 4 must hold each character's code as two uppercase hex digits; for example,
            // "Li" gives "4C69".
            Assert.Equal(string.Concat(((string)row[3]).Select(c => ((int)c).ToString("X2"))), row[4]);
        }

        [Fact]
        public void GetNextReadsTheNextObject()
        {
            // GetNext from the bare name returns the first instance beneath it, sysDescr.0.
            var row = Steps.Run(new GetNextRuntime(), Steps.Binder<GetNextBinder>("sysDescr")).Datasets["result"].Rows.Single();
            Assert.Equal("1.3.6.1.2.1.1.1.0", row[2]);
            Assert.Equal("0", row[1]);
        }

        [Fact]
        public void GetBulkReadsNonRepeatersThenRepetitions()
        {
            var binder = Steps.Binder<GetBulkBinder>(null);
            binder.ListItems.Add(new VariableListItem { VariableNames = "sysUpTime" });
            binder.ListItems.Add(new VariableListItem { VariableNames = "ifDescr" });
            // One non-repeater (sysUpTime) plus three repetitions of ifDescr gives the four rows
            // expected below. sysUpTime.0 comes first, then ifDescr.1 onward.
            binder.RFristVarBinding = 1;
            binder.RMaxVarBinding = 3;
            var rows = Steps.Run(new GetBulkRuntime(), binder).Datasets["result"].Rows;
            Assert.Equal(4, rows.Count);
            Assert.Equal(new object[] { "1.3.6.1.2.1.1.3.0", "TimeTicks" }, new[] { rows[0][2], rows[0][5] });
            Assert.Equal("1.3.6.1.2.1.2.2.1.2.1", rows[1][2]);
        }

        [Fact]
        public void WalkReadsTheSystemSubtreeInStringNotation()
        {
            var binder = Steps.Binder<WalkBinder>("system");
            binder.StringNotationOID = true;
            var rows = Steps.Run(new WalkRuntime(), binder).Datasets["result"].Rows;
            // At least seven rows, every one named under sys, shows the walk stayed inside the
            // system subtree.
            Assert.True(rows.Count >= 7);
            Assert.Equal("sysDescr.0", rows[0][2]);
            Assert.Contains(rows, r => (string)r[2] == "sysName.0");
            Assert.All(rows, r => Assert.StartsWith("sys", (string)r[2]));
        }

        [Fact]
        public void SetWritesAnOctetStringThatGetReadsBack()
        {
            // The write uses the private community and a dataset named set, and the row is read
            // back from that dataset.
            var binder = Steps.Binder<SetBinder>("sysContact.0", community: "private");
            binder.Dataset = "set";
            binder.VariableValue = "ops@example.org";
            binder.VariableSyntax = VariableSyntax.OctetString;
            var row = Steps.Run(new SetRuntime(), binder).Datasets["set"].Rows.Single();
            Assert.Equal("ops@example.org", row[3]);

            var read = Steps.Run(new GetRuntime(), Steps.Binder<GetBinder>("sysContact.0")).Datasets["result"].Rows.Single();
            Assert.Equal("ops@example.org", read[3]);
        }
    }
}
