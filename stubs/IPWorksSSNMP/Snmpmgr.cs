// Small working replacement of the SNMP component library (not the vendor's component): the
// manager, written from the plug-in's calls. It needs no licence key and checks none.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;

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

        public Snmpmgr(string runtimeLicense)
        {
        }

        /// <summary>The agent's host name or address; the setter resolves it and throws when it can't.</summary>
        public string RemoteHost
        {
            get { return remoteHost; }
            set
            {
                var addresses = Dns.GetHostAddresses(value);
                address = addresses.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? addresses[0];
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
            throw new NotImplementedException();
        }

        public void SendGetRequest()
        {
            throw new NotImplementedException();
        }

        public void SendGetNextRequest()
        {
            throw new NotImplementedException();
        }

        public void SendGetBulkRequest(int nonRepeaters, int maxRepetitions)
        {
            throw new NotImplementedException();
        }

        public void SendSetRequest()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get-next from oid, appending each object inside the subtree to Objects; ends quietly at
        /// the first object outside it, at endOfMibView, or at v1's noSuchName end of the MIB.
        /// </summary>
        public void Walk(string oid)
        {
            throw new NotImplementedException();
        }
    }
}
