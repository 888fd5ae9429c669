/*
 * Runs every manager step kind through checks that must fail before any packet is sent, so these
 * tests need no agent. Steps pairs each runtime with a binder of its own kind. Each theory changes
 * one setting and expects an ActivityException carrying a specific resource message.
 */
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.SNMP.Runtime.Activities.SNMP;
using BelveNex.Resources.Plugins.SNMP;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>The checks each runtime makes before any packet is sent.</summary>
    public class ChecksBeforeSendingTests
    {
        /// <summary>
        /// GetBulk gets a null variable name because its variables come from ListItems. The helper
        /// is written as Tests.Steps because this method's name hides the class.
        /// </summary>
        public static TheoryData<ActivityRuntime, SNMPBinder> Steps()
        {
            return new TheoryData<ActivityRuntime, SNMPBinder>
            {
                { new GetRuntime(), Tests.Steps.Binder<GetBinder>("sysDescr.0") },
                { new GetNextRuntime(), Tests.Steps.Binder<GetNextBinder>("sysDescr") },
                { new GetBulkRuntime(), Tests.Steps.Binder<GetBulkBinder>(null) },
                { new WalkRuntime(), Tests.Steps.Binder<WalkBinder>("system") },
                { new SetRuntime(), Tests.Steps.Binder<SetBinder>("sysContact.0") },
            };
        }

        [Theory]
        [MemberData(nameof(Steps))]
        public void BroadcastDelayLongerThanTimeoutAfterUnitConversionFails(ActivityRuntime runtime, SNMPBinder binder)
        {
            // The timeout unit is seconds, so 90 seconds is compared with 2 minutes, which is 120
            // seconds. The delay is only longer once it has been converted.
            binder.RTimeOutAfter = 90;
            binder.RBroadCastDelay = 2;
            binder.BroadcastMeasure = Measure.Minutes;
            var e = Assert.Throws<ActivityException>(() => Tests.Steps.Run(runtime, binder));
            Assert.Equal(R.NotGraterValue, e.Message);
        }

        [Theory]
        [MemberData(nameof(Steps))]
        public void UnresolvableHostFails(ActivityRuntime runtime, SNMPBinder binder)
        {
            // The .invalid top-level domain is reserved and never resolves.
            binder.RIPAddress = "no-such-host.invalid";
            var e = Assert.Throws<ActivityException>(() => Tests.Steps.Run(runtime, binder));
            Assert.Contains(R.hostnotFound, e.Message);
        }

        [Fact]
        public void GetBulkOverV1IsRefused()
        {
            // GetBulk does not exist in SNMPv1, so the step is expected to refuse it.
            var binder = Tests.Steps.Binder<GetBulkBinder>(null, VersionType.SNMPV1);
            var e = Assert.Throws<ActivityException>(() => Tests.Steps.Run(new GetBulkRuntime(), binder));
            Assert.Equal(R.NotVersionSupported, e.Message);
        }
    }
}
