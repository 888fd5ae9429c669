using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>
    /// Starts Debian's snmpd on the tests' config, each with its own persistent dir under a temp
    /// folder, and stops it when the tests end.
    /// </summary>
    public class Agents : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "snmp-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process snmpd;

        public Agents()
        {
            Directory.CreateDirectory(folder);
            snmpd = Start("/usr/sbin/snmpd", "snmpd.conf", "-p " + Path.Combine(folder, "snmpd.pid"), "snmpd.log");
        }

        private Process Start(string program, string config, string options, string log)
        {
            var logPath = Path.Combine(folder, log);
            var start = new ProcessStartInfo(program,
                "-f -C -c " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config) + " -Lf " + logPath + " " + options)
            {
                UseShellExecute = false,
            };
            var persistent = Path.Combine(folder, Path.GetFileNameWithoutExtension(config));
            start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = persistent;
            start.EnvironmentVariables["MIBS"] = "";
            var process = Process.Start(start);
            for (var i = 0; i < 100 && !(File.Exists(logPath) && File.ReadAllText(logPath).Contains("NET-SNMP version")); i++)
                Thread.Sleep(100);
            return process;
        }

        public void Dispose()
        {
            if (!snmpd.HasExited)
                snmpd.Kill();
            snmpd.WaitForExit();
            Directory.Delete(folder, true);
        }
    }

    [CollectionDefinition("agents")]
    public class AgentsCollection : ICollectionFixture<Agents>
    {
    }
}
