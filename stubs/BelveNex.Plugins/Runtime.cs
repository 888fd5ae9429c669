// Plain stand-in of the automation host's runtime API (not the real host): just enough for the
// plug-in's runtimes to run outside it, with the host's part done by example/.
using System;
using System.Collections.Generic;
using BelveNex.Plugins.Types;

namespace BelveNex.Plugins.Runtime
{
    /// <summary>Base of every activity runtime: the host calls Execute for one step.</summary>
    public abstract class ActivityRuntime
    {
        public int Progress { get; set; }

        /// <summary>Set by the host when the user aborts the task.</summary>
        public bool IsTaskAborting { get; set; }

        /// <summary>The datasets the step created, by name.</summary>
        public Dictionary<string, DataSet> Datasets { get; } = new Dictionary<string, DataSet>();

        public void Execute(ExecuteArgs args)
        {
            ExecuteStep(args);
        }

        protected abstract void ExecuteStep(ExecuteArgs args);

        /// <summary>Writes one line of the task log (the console here).</summary>
        protected void Log(string format, params object[] args)
        {
            Console.WriteLine(args.Length > 0 ? string.Format(format, args) : format);
        }

        /// <summary>Runs the action; an exception it throws fails the step.</summary>
        protected void Muffle(Action action)
        {
            action();
        }

        /// <summary>Nothing to pump: the SNMP replacement answers inside each call.</summary>
        protected void PumpMessages()
        {
        }

        protected void CreateDataset(string name, DataSet dataset)
        {
            Datasets[name] = dataset;
        }

        /// <summary>The stand-in has no expression language: the text is returned as it is.</summary>
        protected string Evaluate(string expression)
        {
            return expression;
        }
    }

    public class RuntimeEventArgs : EventArgs
    {
        public object Binder { get; set; }
    }

    public class ExecuteArgs : RuntimeEventArgs
    {
    }

    /// <summary>Base of the class the host loads for a plug-in.</summary>
    public class AmRuntime
    {
    }

    /// <summary>Raised when the task is aborted.</summary>
    public class AmAbortException : Exception
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityRuntimeAttribute : Attribute
    {
        public Type Executes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public Type DefinedBy { get; set; }
    }
}
