// The host's part, and no more (the real automation host is not available): loads the plug-in,
// reads one step file, runs the step's runtime, then prints the log and each dataset.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using BelveNex.Plugins;
using BelveNex.Plugins.Runtime;

namespace Host
{
    public static class Program
    {
        /// <summary>Usage: Host.exe STEP.xml, where STEP.xml is a serialized binder (e.g. &lt;GetBinder&gt;).</summary>
        public static int Main(string[] args)
        {
            var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BelveNex.Plugins.SNMP.dll"));
            var pluginClass = plugin.GetTypes().Single(t => t.GetCustomAttribute<PluginAttribute>() != null);
            Activator.CreateInstance(pluginClass);

            string root;
            using (var reader = XmlReader.Create(args[0]))
            {
                reader.MoveToContent();
                root = reader.LocalName;
            }
            var binderType = plugin.GetTypes().Single(t => t.Name == root);
            object binder;
            using (var stream = File.OpenRead(args[0]))
            {
                binder = new XmlSerializer(binderType).Deserialize(stream);
            }
            var activityName = root.Substring(0, root.Length - "Binder".Length) + "Activity";
            var runtimeType = plugin.GetTypes().Single(t =>
                t.GetCustomAttribute<ActivityRuntimeAttribute>()?.Executes.Name == activityName);
            var runtime = (ActivityRuntime)Activator.CreateInstance(runtimeType);

            try
            {
                runtime.Execute(new ExecuteArgs { Binder = binder });
            }
            catch (ActivityException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }

            foreach (var dataset in runtime.Datasets)
            {
                Console.WriteLine("Dataset " + dataset.Key + ": " + string.Join(" | ", dataset.Value.Columns));
                foreach (var row in dataset.Value.Rows)
                {
                    Console.WriteLine("  " + string.Join(" | ", row));
                }
            }
            return 0;
        }
    }
}
