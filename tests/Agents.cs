/*
 * Runs net-snmp's two daemons as child processes for the life of an xUnit test collection. The
 * constructor starts both and waits for each to log its start-up banner. Tests poll the trap log
 * through Trap. Dispose kills both processes, then deletes the folder holding their logs, pid file
 * and persistent state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace BelveNex.Plugins.SNMP.Tests
{
    /// <summary>
    /// Starts Debian's snmpd and snmptrapd on the tests' configs, each with its own persistent dir
    /// under a temp folder, and stops them when the tests end.
    /// </summary>
    public class Agents : IDisposable
    {
        /// <summary>
        /// The Guid gives each fixture instance its own folder, so concurrent runs never share logs
        /// or state.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "snmp-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process snmpd;
        private readonly Process snmptrapd;

        public Agents()
        {
            Directory.CreateDirectory(folder);
            snmpd = Start("/usr/sbin/snmpd", "snmpd.conf", "-p " + Path.Combine(folder, "snmpd.pid"), "snmpd.log");
            // -On makes snmptrapd log OIDs in numeric form.
            snmptrapd = Start("/usr/sbin/snmptrapd", "snmptrapd.conf", "-On", "traps.log");
        }

        /// <summary>
        /// Waits for the trap that holds marker to reach snmptrapd's log, and returns its entry.
        /// </summary>
        public string Trap(string marker)
        {
            // Polls 50 times, 100 ms apart (about 5 seconds), and returns null rather than
            // throwing when no entry matches.
            for (var i = 0; i < 50; i++)
            {
                var log = File.ReadAllText(Path.Combine(folder, "traps.log"));
                // The lookahead splits the log just before each line that begins with a yyyy-mm-dd
                // date stamp, so each piece is one logged trap together with its continuation
                // lines.
                var entry = Regex.Split(log, @"(?m)^(?=\d{4}-\d\d-\d\d )").FirstOrDefault(e => e.Contains(marker));
                if (entry != null)
                    return entry;
                Thread.Sleep(100);
            }
            return null;
        }

        private Process Start(string program, string config, string options, string log)
        {
            var logPath = Path.Combine(folder, log);
            // -f keeps the daemon in the foreground, so the Process handle tracks it; -C skips the
            // default config files, so only the given config is read; -Lf sends its log to
            // logPath.
            var start = new ProcessStartInfo(program,
                "-f -C -c " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config) + " -Lf " + logPath + " " + options)
            {
                UseShellExecute = false,
            };
            var persistent = Path.Combine(folder, Path.GetFileNameWithoutExtension(config));
            start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = persistent;
            start.EnvironmentVariables["MIBS"] = "";
            var process = Process.Start(start);
            // Waits up to 100 × 100 ms (10 seconds) for the "NET-SNMP version" banner, and returns
            // the process even if the banner never appears.
            for (var i = 0; i < 100 && !(File.Exists(logPath) && File.ReadAllText(logPath).Contains("NET-SNMP version")); i++)
                Thread.Sleep(100);
            return process;
        }

        public void Dispose()
        {
            foreach (var process in new[] { snmpd, snmptrapd })
            {
                if (!process.HasExited)
                    process.Kill();
                // Waiting for exit ensures the daemons have stopped before their folder is
                // deleted.
                process.WaitForExit();
            }
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// xUnit creates one Agents instance and shares it across every test class marked with the
    /// "agents" collection.
    /// </summary>
    [CollectionDefinition("agents")]
    public class AgentsCollection : ICollectionFixture<Agents>
    {
    }
}
