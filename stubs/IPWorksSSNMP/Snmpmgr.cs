// Small working replacement of the SNMP component library (not the vendor's component): the
// manager, written from the plug-in's calls. It needs no licence key and checks none.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace nsoftware.IPWorksSSNMP
{
    public class SnmpmgrResponseEventArgs : EventArgs
    {
        public int ErrorStatus { get; set; }
    }

    public class SnmpmgrBadPacketEventArgs : EventArgs
    {
        public string ErrorDescription { get; set; }
    }

    /// <summary>
    /// Sends SNMP requests over UDP and waits for each reply; a reply's variable bindings replace
    /// Objects, and OnResponse is raised for every reply.
    /// </summary>
    public class Snmpmgr : Component
    {
        public delegate void OnResponseHandler(object sender, SnmpmgrResponseEventArgs e);

        public delegate void OnBadPacketHandler(object sender, SnmpmgrBadPacketEventArgs e);

        public event OnResponseHandler OnResponse;

        public event OnBadPacketHandler OnBadPacket;

        private IPAddress address;
        private string remoteHost;
        private int remotePort = 161;
        private int timeout = 60;
        private int requestId = Environment.TickCount & 0xFFFFFF;
        private UdpClient socket;
        private Usm usm;

        public Snmpmgr(string runtimeLicense)
        {
        }

        /// <summary>The agent's host name or address; the setter resolves it and throws when it can't.</summary>
        public string RemoteHost
        {
            get { return remoteHost; }
            set
            {
                address = Ber.Resolve(value);
                remoteHost = value;
            }
        }

        public int RemotePort
        {
            get { return remotePort; }
            set
            {
                if (value < 1 || value > 65535)
                    throw new ArgumentOutOfRangeException("RemotePort", "The port must be between 1 and 65535.");
                remotePort = value;
            }
        }

        /// <summary>Seconds to wait for each reply; 0 waits without limit.</summary>
        public int Timeout
        {
            get { return timeout; }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("Timeout");
                timeout = value;
            }
        }

        public string Community { get; set; } = "public";

        public SnmpmgrSNMPVersions SNMPVersion { get; set; } = SnmpmgrSNMPVersions.snmpverV2c;

        public SnmpmgrAuthenticationProtocols AuthenticationProtocol { get; set; }

        public string User { get; set; } = "";

        public string AuthenticationPassword { get; set; } = "";

        public SnmpmgrEncryptionAlgorithms EncryptionAlgorithm { get; set; }

        public string EncryptionPassword { get; set; } = "";

        public List<SNMPObject> Objects { get; } = new List<SNMPObject>();

        /// <summary>The error index of the last reply.</summary>
        public int ErrorIndex { get; private set; }

        /// <summary>Learns the v3 agent's engine id, boots and time.</summary>
        public void Discover()
        {
            usm = new Usm();
            var id = NextId();
            var probe = usm.Wrap(id, Ber.Pdu(Ber.GetRequest, id, 0, 0, new SNMPObject[0]), true, false);
            var reply = Exchange(probe, id, usm.Unwrap);
            if (usm.EngineId.Length == 0)
                throw new InvalidOperationException("Discovery failed: " + Usm.Describe(reply));
        }

        public void SendGetRequest()
        {
            Request(Ber.GetRequest, 0, 0);
        }

        public void SendGetNextRequest()
        {
            Request(Ber.GetNextRequest, 0, 0);
        }

        public void SendGetBulkRequest(int nonRepeaters, int maxRepetitions)
        {
            Request(Ber.GetBulkRequest, nonRepeaters, maxRepetitions);
        }

        public void SendSetRequest()
        {
            Request(Ber.SetRequest, 0, 0);
        }

        /// <summary>
        /// Get-next from oid, appending each object inside the subtree to Objects; ends quietly at
        /// the first object outside it, at endOfMibView, or at v1's noSuchName end of the MIB. On
        /// a timeout or other failure it throws with what was gathered left in Objects.
        /// </summary>
        public void Walk(string oid)
        {
            var root = oid.Trim().TrimStart('.');
            var current = root;
            while (true)
            {
                var reply = Send(Ber.GetNextRequest, new[] { new SNMPObject(current) }, 0, 0);
                ErrorIndex = reply.ErrorIndex;
                if (reply.ErrorStatus == 2 && SNMPVersion == SnmpmgrSNMPVersions.snmpverV1)
                    return;
                OnResponse?.Invoke(this, new SnmpmgrResponseEventArgs { ErrorStatus = reply.ErrorStatus });
                if (reply.ErrorStatus != 0)
                    throw new InvalidOperationException("The agent answered with error status " + reply.ErrorStatus + ".");
                var next = reply.Bindings.FirstOrDefault();
                if (next == null || next.TypeString == "EndOfMibView" || !next.Oid.StartsWith(root + ".", StringComparison.Ordinal))
                    return;
                Objects.Add(next);
                current = next.Oid;
            }
        }

        /// <summary>Sends Objects in a request; the reply's bindings replace them.</summary>
        private void Request(int type, int errorStatusField, int errorIndexField)
        {
            var reply = Send(type, Objects.ToList(), errorStatusField, errorIndexField);
            Objects.Clear();
            Objects.AddRange(reply.Bindings);
            ErrorIndex = reply.ErrorIndex;
            OnResponse?.Invoke(this, new SnmpmgrResponseEventArgs { ErrorStatus = reply.ErrorStatus });
        }

        /// <summary>Sends one PDU to the agent and returns its reply.</summary>
        private Pdu Send(int type, IEnumerable<SNMPObject> objects, int errorStatusField, int errorIndexField)
        {
            if (address == null)
                throw new InvalidOperationException("RemoteHost is not set.");
            var id = NextId();
            var pdu = Ber.Pdu(type, id, errorStatusField, errorIndexField, objects);
            if (SNMPVersion == SnmpmgrSNMPVersions.snmpverV3)
            {
                if (usm == null)
                    Discover();
                usm.User = User;
                usm.Authentication = string.IsNullOrEmpty(AuthenticationPassword) ? Usm.None
                    : AuthenticationProtocol == SnmpmgrAuthenticationProtocols.authpHMACMD596 ? Usm.MD5 : Usm.SHA;
                usm.AuthenticationPassword = AuthenticationPassword;
                usm.Privacy = string.IsNullOrEmpty(EncryptionPassword) ? (SnmpmgrEncryptionAlgorithms?)null : EncryptionAlgorithm;
                usm.PrivacyPassword = EncryptionPassword;
                var reply = Exchange(usm.Wrap(id, pdu, true), id, usm.Unwrap);
                if (reply.Type == Ber.Report)
                    throw new InvalidOperationException(Usm.Describe(reply));
                return reply;
            }
            var version = SNMPVersion == SnmpmgrSNMPVersions.snmpverV1 ? 0 : 1;
            return Exchange(Ber.CommunityMessage(version, Community, pdu), id, data =>
            {
                var items = Ber.Read(Ber.Read(data, Ber.Sequence)[0].Data, 0x02, 0x04, 0);
                return Ber.ReadPdu(items[2]);
            });
        }

        private int NextId()
        {
            return Interlocked.Increment(ref requestId) & 0x7FFFFFFF;
        }

        /// <summary>
        /// Sends the message and waits up to Timeout seconds for the reply with the same id; a
        /// datagram that can't be decoded raises OnBadPacket.
        /// </summary>
        private Pdu Exchange(byte[] message, int id, Func<byte[], Pdu> decode)
        {
            if (socket == null)
                socket = new UdpClient(new IPEndPoint(address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
            socket.Send(message, message.Length, new IPEndPoint(address, remotePort));
            var deadline = timeout == 0 ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(timeout);
            while (true)
            {
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    throw new TimeoutException("No response from " + remoteHost + ":" + remotePort + ".");
                socket.Client.ReceiveTimeout = timeout == 0 ? 0 : Math.Max(1, (int)Math.Min(left.TotalMilliseconds, int.MaxValue));
                byte[] data;
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    data = socket.Receive(ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                Pdu reply;
                try
                {
                    reply = decode(data);
                }
                catch (Exception e)
                {
                    OnBadPacket?.Invoke(this, new SnmpmgrBadPacketEventArgs { ErrorDescription = "Bad packet: " + e.Message });
                    continue;
                }
                if (reply.RequestId == id)
                    return reply;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && socket != null)
            {
                socket.Close();
                socket = null;
            }
            base.Dispose(disposing);
        }
    }
}
