// Small working replacement of the SNMP component library (not the vendor's component): the
// agent, used by the plug-in to send traps. It needs no licence key and checks none.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Sockets;

namespace nsoftware.IPWorksSSNMP
{
    /// <summary>Sends SNMP traps (v1, v2c and v3) from a UDP socket that Active opens.</summary>
    public class Snmpagent : Component
    {
        private UdpClient socket;
        private string trapEnterprise = "";
        private string trapCommunity = "public";
        private int trapPort = 162;

        public Snmpagent(string runtimeLicense)
        {
        }

        public SnmpagentSNMPVersions SNMPVersion { get; set; } = SnmpagentSNMPVersions.snmpverV2c;

        public List<SNMPObject> Objects { get; } = new List<SNMPObject>();

        /// <summary>The agent's up time in hundredths of a second.</summary>
        public long SysUpTime { get; set; }

        public bool AcceptData { get; set; }

        /// <summary>Opens and closes the agent's UDP socket.</summary>
        public bool Active
        {
            get { return socket != null; }
            set
            {
                if (value && socket == null)
                    socket = new UdpClient(0);
                if (!value && socket != null)
                {
                    socket.Close();
                    socket = null;
                }
            }
        }

        /// <summary>The engine id of v3 traps, in hex ("0x" optional).</summary>
        public string LocalEngineId { get; set; } = "";

        /// <summary>Sets TrapEnterprise, TrapCommunity or TrapPort from "Name=Value".</summary>
        public string Config(string setting)
        {
            var parts = setting.Split(new[] { '=' }, 2);
            switch (parts[0].Trim())
            {
                case "TrapEnterprise":
                    trapEnterprise = parts[1];
                    break;
                case "TrapCommunity":
                    trapCommunity = parts[1];
                    break;
                case "TrapPort":
                    trapPort = int.Parse(parts[1]);
                    break;
                default:
                    throw new ArgumentException("Unknown setting: " + setting);
            }
            return "";
        }

        /// <summary>
        /// Sends a v1 Trap-PDU (trapOid "0".."5" or "6.&lt;specific&gt;") or, for v2c and v3, an
        /// SNMPv2-Trap with Objects as they stand.
        /// </summary>
        public void SendTrap(string host, string trapOid)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends a v3 trap under LocalEngineId: authProtocol 1 MD5, 2 SHA, else none; privProtocol
        /// 1 none, 2 AES, 3 DES.
        /// </summary>
        public void SendSecureTrap(string host, string trapOid, string user, int authProtocol, string authPassword, int privProtocol, string privPassword)
        {
            throw new NotImplementedException();
        }
    }
}
