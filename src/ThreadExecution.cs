using System;
using System.Threading;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.SNMP.Runtime
{
    /// <summary>
    /// An execution mechanism that put operations into seperate thread
    /// </summary>
    public class ThreadExecution
    {
        /// <summary>
        /// The calling thread polls every 100 ms, raising progress by one per tick up to 80, and
        /// checks for an abort request.
        /// </summary>
        public delegate void Function();
        public static void Execute(Function function, ActivityRuntime activityRuntime)
        {
            bool threadEnded = false;
            Exception threadException = null;

            Thread newThread = new Thread(() =>
            {
                try
                {
                    function.Invoke();
                }
                catch (Exception exc)
                {
                    // The exception is captured here and rethrown on the calling thread once the
                    // worker has ended.
                    threadException = exc;
                }
                finally
                {
                    // Set in finally so the polling loop always ends, whether the function
                    // returned or threw.
                    threadEnded = true;
                }
            });

            //Start thread and wait
            newThread.Start();
            while (!threadEnded)
            {
                Thread.Sleep(100);

                //Advance progress
                if (activityRuntime.Progress < 80)
                    activityRuntime.Progress++;

                if (activityRuntime.IsTaskAborting)
                {
                    // The worker is aborted before the abort exception is raised, so no work keeps
                    // running after the step stops.
                    newThread.Abort(); // Stop the thread
                    throw new AmAbortException();
                }
            }

            //If we end gracefully but there was an exception...
            if (threadException != null)
                throw threadException;

        }
    }
}
