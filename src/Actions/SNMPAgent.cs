using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// Converts object identifiers between their numeric and named forms with a small built-in
    /// table of standard names, and TimeTicks to readable text.
    /// </summary>
    public class SNMPAgent
    {
        private static readonly Dictionary<string, string> NameToOid = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> OidToName = new Dictionary<string, string>();

        static SNMPAgent()
        {
            Add("1", "iso");
            Add("1.3", "org");
            Add("1.3.6", "dod");
            Add("1.3.6.1", "internet");
            Add("1.3.6.1.2", "mgmt");
            Add("1.3.6.1.2.1", "mib-2");
            Add("1.3.6.1.4", "private");
            Add("1.3.6.1.4.1", "enterprises");
            Add("1.3.6.1.6", "snmpV2");
            Add("1.3.6.1.6.3", "snmpModules");
            AddChildren("1.3.6.1.2.1", "system interfaces at ip icmp tcp udp");
            Add("1.3.6.1.2.1.11", "snmp");
            AddChildren("1.3.6.1.2.1.1", "sysDescr sysObjectID sysUpTime sysContact sysName sysLocation sysServices sysORLastChange sysORTable");
            AddChildren("1.3.6.1.2.1.2", "ifNumber ifTable");
            Add("1.3.6.1.2.1.2.2.1", "ifEntry");
            AddChildren("1.3.6.1.2.1.2.2.1", "ifIndex ifDescr ifType ifMtu ifSpeed ifPhysAddress ifAdminStatus ifOperStatus ifLastChange ifInOctets ifInUcastPkts ifInNUcastPkts ifInDiscards ifInErrors ifInUnknownProtos ifOutOctets ifOutUcastPkts ifOutNUcastPkts ifOutDiscards ifOutErrors ifOutQLen ifSpecific");
            Add("1.3.6.1.6.3.1.1.4", "snmpTrap");
            Add("1.3.6.1.6.3.1.1.4.1", "snmpTrapOID");
            Add("1.3.6.1.6.3.1.1.4.3", "snmpTrapEnterprise");
            Add("1.3.6.1.6.3.1.1.5", "snmpTraps");
            AddChildren("1.3.6.1.6.3.1.1.5", "coldStart warmStart linkDown linkUp authenticationFailure egpNeighborLoss");
        }

        private static void Add(string oid, string name)
        {
            NameToOid[name] = oid;
            OidToName[oid] = name;
        }

        /// <summary>Names the arcs 1, 2, 3... under parent, in order.</summary>
        private static void AddChildren(string parent, string names)
        {
            var list = names.Split(' ');
            for (int i = 0; i < list.Length; i++)
            {
                Add(parent + "." + (i + 1), list[i]);
            }
        }

        /// <summary>
        /// A numeric OID written with a leading '.' comes back in dotted form without the dot. One
        /// without it becomes the name of its longest known prefix plus the remaining arcs, or
        /// stays unchanged with no known prefix. A name, optionally with "MODULE::" before it and
        /// ".arcs" after it, becomes its numeric form; an unknown name throws.
        /// </summary>
        public string GetStringDescription(string text)
        {
            var trimmed = text.Trim();
            var numeric = trimmed.TrimStart('.');
            if (numeric.Length > 0 && char.IsDigit(numeric[0]))
            {
                if (numeric.Length < trimmed.Length)
                {
                    return numeric;
                }
                var arcs = numeric.Split('.');
                for (int length = arcs.Length; length > 0; length--)
                {
                    string name;
                    if (OidToName.TryGetValue(string.Join(".", arcs.Take(length)), out name))
                    {
                        return string.Join(".", new[] { name }.Concat(arcs.Skip(length)));
                    }
                }
                return text;
            }

            var module = trimmed.IndexOf("::", StringComparison.Ordinal);
            if (module >= 0)
            {
                trimmed = trimmed.Substring(module + 2);
            }
            var dot = trimmed.IndexOf('.');
            var key = dot < 0 ? trimmed : trimmed.Substring(0, dot);
            string oid;
            if (!NameToOid.TryGetValue(key, out oid))
            {
                throw new ArgumentException("Unknown object name: " + text);
            }
            return dot < 0 ? oid : oid + trimmed.Substring(dot);
        }

        /// <summary>
        /// Turns TimeTicks (hundredths of a second) into text: "123456" gives "0 days, 00:20:34.56".
        /// </summary>
        public string GetTime(string timeTicks)
        {
            var ticks = long.Parse(timeTicks, CultureInfo.InvariantCulture);
            var time = TimeSpan.FromMilliseconds(ticks * 10);
            return string.Format(CultureInfo.InvariantCulture, "{0} days, {1:00}:{2:00}:{3:00}.{4:00}",
                time.Days, time.Hours, time.Minutes, time.Seconds, time.Milliseconds / 10);
        }
    }
}
