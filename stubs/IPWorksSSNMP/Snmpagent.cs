// Small working replacement of the SNMP component library (not the vendor's component): the
// agent, used by the plug-in to send traps. It needs no licence key and checks none.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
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
            if (SNMPVersion == SnmpagentSNMPVersions.snmpverV3)
            {
                SendSecureTrap(host, trapOid, "", 0, "", 1, "");
                return;
            }
            var target = Target(host);
            byte[] pdu;
            if (SNMPVersion == SnmpagentSNMPVersions.snmpverV1)
            {
                var numbers = trapOid.Split('.');
                byte[] local;
                using (var probe = new Socket(target.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    probe.Connect(target);
                    local = ((IPEndPoint)probe.LocalEndPoint).Address.MapToIPv4().GetAddressBytes();
                }
                pdu = Ber.Encode(Ber.TrapV1, Ber.Oid(trapEnterprise), Ber.Encode(0x40, local),
                    Ber.Integer(int.Parse(numbers[0])), Ber.Integer(numbers.Length > 1 ? int.Parse(numbers[1]) : 0),
                    Ber.Unsigned(0x43, (ulong)SysUpTime), Ber.Bindings(Objects));
            }
            else
            {
                pdu = Ber.Pdu(Ber.TrapV2, Environment.TickCount & 0x7FFFFFFF, 0, 0, Objects);
            }
            var version = SNMPVersion == SnmpagentSNMPVersions.snmpverV1 ? 0 : 1;
            Send(Ber.CommunityMessage(version, trapCommunity, pdu), target);
        }

        /// <summary>
        /// Sends a v3 trap under LocalEngineId: authProtocol 1 MD5, 2 SHA, else none; privProtocol
        /// 1 none, 2 AES, 3 DES.
        /// </summary>
        public void SendSecureTrap(string host, string trapOid, string user, int authProtocol, string authPassword, int privProtocol, string privPassword)
        {
            var hex = LocalEngineId.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? LocalEngineId.Substring(2) : LocalEngineId;
            var usm = new Usm
            {
                EngineId = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray(),
                User = user,
                Authentication = authProtocol == 1 ? Usm.MD5 : authProtocol == 2 ? Usm.SHA : Usm.None,
                AuthenticationPassword = authPassword,
                Privacy = privProtocol == 2 ? SnmpmgrEncryptionAlgorithms.encraAES
                    : privProtocol == 3 ? SnmpmgrEncryptionAlgorithms.encraDES : (SnmpmgrEncryptionAlgorithms?)null,
                PrivacyPassword = privPassword,
            };
            var id = Environment.TickCount & 0x7FFFFFFF;
            Send(usm.Wrap(id, Ber.Pdu(Ber.TrapV2, id, 0, 0, Objects), false), Target(host));
        }

        private IPEndPoint Target(string host)
        {
            return new IPEndPoint(Ber.Resolve(host), trapPort);
        }

        private void Send(byte[] message, IPEndPoint target)
        {
            if (socket == null)
                throw new InvalidOperationException("The agent is not active.");
            socket.Send(message, message.Length, target);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Active = false;
            base.Dispose(disposing);
        }
    }
}
