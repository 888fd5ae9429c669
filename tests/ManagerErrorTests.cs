/*
 * Drives manager steps into failures against the shared agents and checks one value conversion.
 * Each failure must surface as an ActivityException with its resource message. Being in the agents
 * collection keeps these tests from running in parallel with the other agent-bound classes.
 */
using System.Linq;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.SNMP.Runtime.Activities.SNMP;
using BelveNex.Resources.Plugins.SNMP;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>The error paths and value conversions the manager steps rest on.</summary>
    [Collection("agents")]
    public class ManagerErrorTests
    {
        [Fact]
        public void NoAgentOnThePortGivesNoResponse()
        {
            var binder = Steps.Binder<GetBinder>("sysDescr.0");
            // Nothing listens on this port, and a one-second timeout keeps the wait short.
            binder.RRemortPort = 16169;
            binder.RTimeOutAfter = 1;
            var e = Assert.Throws<ActivityException>(() => Steps.Run(new GetRuntime(), binder));
            Assert.Equal(R.NoResponse, e.Message);
        }

        [Fact]
        public void V1GetOfAMissingObjectGivesNoSuchName()
        {
            // The OID lies under system but has no object behind it. Over v1 the agent answers
            // with a noSuchName error status.
            var binder = Steps.Binder<GetBinder>("1.3.6.1.2.1.1.99.0", VersionType.SNMPV1);
            var e = Assert.Throws<ActivityException>(() => Steps.Run(new GetRuntime(), binder));
            Assert.Equal(R.NoSuchname, e.Message);
        }

        [Fact]
        public void SetOnAReadOnlyObjectGivesItsErrorStatus()
        {
            // The write community is used so that the refusal comes from the object itself and not
            // from access rights.
            var binder = Steps.Binder<SetBinder>("sysDescr.0", community: "private");
            binder.VariableValue = "changed";
            binder.VariableSyntax = VariableSyntax.OctetString;
            var e = Assert.Throws<ActivityException>(() => Steps.Run(new SetRuntime(), binder));
            Assert.Equal(R.ErroStatus17, e.Message);
        }

        [Fact]
        public void TimeTicksBecomeTextWhenAsked()
        {
            var binder = Steps.Binder<GetBinder>("sysUpTime.0");
            // Asks for the raw tick count to be shown in the days-and-clock form matched below.
            // Column 5 still names the TimeTicks syntax.
            binder.TimetickValues = true;
            var row = Steps.Run(new GetRuntime(), binder).Datasets["result"].Rows.Single();
            Assert.Equal("TimeTicks", row[5]);
            Assert.Matches(@"^\d+ days, \d\d:\d\d:\d\d\.\d\d$", (string)row[3]);
        }
    }
}
