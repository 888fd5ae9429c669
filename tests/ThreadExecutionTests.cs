/*
 * Checks ThreadExecution.Execute in three ways. The delegate must run on a thread other than the
 * caller's while the runtime's Progress moves. Its exception must reach the caller. An aborting
 * runtime must end the call with AmAbortException.
 */
using System;
using System.Threading;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.SNMP.Runtime;
using BelveNex.Plugins.SNMP.Runtime.Activities.SNMP;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    public class ThreadExecutionTests
    {
        [Fact]
        public void FunctionRunsOnAWorkerWhileProgressMoves()
        {
            var runtime = new SetRuntime();
            var caller = Thread.CurrentThread.ManagedThreadId;
            var worker = caller;
            // The 350 ms sleep leaves time for Progress to move, and it must end between 2 and 80.
            ThreadExecution.Execute(() => { Thread.Sleep(350); worker = Thread.CurrentThread.ManagedThreadId; }, runtime);
            Assert.NotEqual(caller, worker);
            Assert.InRange(runtime.Progress, 2, 80);
        }

        [Fact]
        public void ExceptionIsRethrownOnTheCaller()
        {
            var e = Assert.Throws<InvalidOperationException>(() =>
                ThreadExecution.Execute(() => { throw new InvalidOperationException("failed"); }, new SetRuntime()));
            Assert.Equal("failed", e.Message);
        }

        [Fact]
        public void AbortStopsTheWorker()
        {
            var runtime = new SetRuntime { IsTaskAborting = true };
            var finished = false;
            Assert.Throws<AmAbortException>(() =>
                ThreadExecution.Execute(() => { Thread.Sleep(1000); finished = true; }, runtime));
            // Waiting past the one-second sleep shows the worker was stopped rather than left to
            // finish.
            Thread.Sleep(1200);
            Assert.False(finished);
        }
    }
}
