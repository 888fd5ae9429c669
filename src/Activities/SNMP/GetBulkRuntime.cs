/*
 * Runs an SNMP GetBulk request through an IPWorks SNMP manager and turns the returned variable
 * bindings into rows of an optional dataset. ExecuteStep reads every setting from the binder and
 * converts time values to seconds. It then configures the manager in a fixed order: host, port,
 * timeout, version and credentials, and SNMPv3 discovery when authentication is used. After that
 * it adds the requested objects, sends the request and reads the results. The two event handlers
 * share the ErrorStatus field with ExecuteStep, so a failed send can report the error text that
 * the response handler last stored.
 */
using System;
using System.Collections.Generic;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.SNMP.Activities.SNMP;
using nsoftware.IPWorksSSNMP;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Resources.Plugins.SNMP;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Management;

namespace BelveNex.Plugins.SNMP.Runtime.Activities.SNMP
{
    [ActivityRuntime(Executes = typeof(GetBulkActivity))]
    public class GetBulkRuntime : ActivityRuntime
    {
        /// <summary>
        /// Starts as the no-response text and changes only when a response carries a non-zero
        /// status. A send failure at the request reports whatever this holds, so with no response
        /// it reports the no-response text.
        /// </summary>
        public string ErrorStatus = R.NoResponse;

        protected override void ExecuteStep(ExecuteArgs args)
        {
            // Requires args.Binder to be a GetBulkBinder; with any other type the cast yields null
            // and the first member access fails.
            GetBulkBinder binder = args.Binder as GetBulkBinder;

            string license = "YOUR_IPWORKS_RUNTIME_LICENSE";
            using Snmpmgr snmpmgr1 = new Snmpmgr(license);
            // Both handlers are attached before Discover and the bulk request, so responses and
            // bad packets from either call reach them.
            snmpmgr1.OnResponse += new Snmpmgr.OnResponseHandler(snmpmgr1_OnResponse);
            snmpmgr1.OnBadPacket += new Snmpmgr.OnBadPacketHandler(snmpmgr1_OnBadPacket);

            String IPAddress = binder.RIPAddress;
            String Community = binder.Community;
            String dataset = binder.RDataset;
            // Names are copied in list order, and that order is the order of the objects added to
            // the request.
            List<string>  Objects = new List<string> ();

            foreach (VariableListItem item in binder.ListItems)
            {
                Objects.Add(item.VariableNames);
            }        
            Log(R.ActivityRunningGetBulk, IPAddress);
            Log(R.WaitingResponse);
            // Timeout values are brought to a single unit before use. For example, 2 with Minutes
            // gives 120 and 2 with Hours gives 7200. Any other measure leaves the entered value
            // unchanged.
            int iTimeOutAfter = binder.RTimeOutAfter;
            if (binder.TimeOutMeasure == Measure.Minutes)
                iTimeOutAfter = iTimeOutAfter * 60;
            if (binder.TimeOutMeasure == Measure.Hours)
                iTimeOutAfter = iTimeOutAfter * 60 * 60;

            // Converted to seconds like the timeout; the converted value is used only for the
            // check against the timeout below.
            int iBroadCastDelay = binder.RBroadCastDelay;
            if (binder.BroadcastMeasure == Measure.Minutes)
                iBroadCastDelay = iBroadCastDelay * 60;
            if (binder.BroadcastMeasure == Measure.Hours)
                iBroadCastDelay = iBroadCastDelay * 60 * 60;

            int RemotePort = binder.RRemortPort;
            // Per the SNMP GetBulk rules, the first iNonRepeaters objects return one successor
            // each and the rest up to imaxRepeaters each. With 1 and 5 and three OIDs, that gives
            // up to 1 + 2×5 = 11 bindings.
            int iNonRepeaters = binder.RFristVarBinding;
            int imaxRepeaters = binder.RMaxVarBinding;

            // Both values are in seconds here. For example, a delay of 2 minutes (120) with a
            // timeout of 90 seconds fails the step.
            if (iBroadCastDelay > iTimeOutAfter)
            {
                throw new ActivityException(SNMPError.ConnectionError, R.NotGraterValue);
            }
            DataSet myds;
            // when needed
            if (!string.IsNullOrEmpty(dataset))
            {
                // Column order matches the CreateRow arguments below: IP, error index, OID, value,
                // hex value, syntax.
                myds = new DataSet("IP", "ErrorCode", "Name", "Value", "HexString", "Syntax");
            }
            else
            {
                // With no dataset name, no rows are collected, although the values are still read
                // and converted.
                myds = null;
            }
            try
            {
                snmpmgr1.RemoteHost = IPAddress;
            }
            catch (Exception x)
            {
                // Any exception from setting the host is reported as HostNotFound, whatever its
                // cause.
                throw new ActivityException(SNMPError.HostNotFound, R.hostnotFound);                
            }
            Progress = 30;            
            try
            {
                snmpmgr1.RemotePort = RemotePort;
            }
            catch (Exception x)
            {
                // Any exception from setting the port is reported as a socket error.
                throw new ActivityException(SNMPError.SocketError, R.SocketError);                               
            }
            // This holds the converted seconds; for SNMPv3 with authentication it is replaced
            // during discovery and then restored.
            snmpmgr1.Timeout = iTimeOutAfter;
            // SNMPv1 has no GetBulk PDU, so a v1 setting always ends the step here.
            if (binder.VersionType == VersionType.SNMPV1)
            {
                snmpmgr1.Community = Community;
                throw new ActivityException(SNMPError.NotVersionSupported, R.NotVersionSupported);                                  
            }
            if (binder.VersionType == VersionType.SNMPV2C)
            {
                snmpmgr1.Community = Community;
                snmpmgr1.SNMPVersion = SnmpmgrSNMPVersions.snmpverV2c;
            }
            // SNMPv3 identifies the caller by user name instead of the community string.
            if (binder.VersionType == VersionType.SNMPV3)
            {
                snmpmgr1.SNMPVersion = SnmpmgrSNMPVersions.snmpverV3;
                snmpmgr1.User = binder.AuthUserName;
                // Discovery, passwords and privacy settings are applied only when an
                // authentication protocol is chosen. Privacy is nested inside, so it is never set
                // without authentication.
                if (binder.AuthenticationProtocol != AuthenticationProtocol.None)
                {
                    // Passed as the detail of the general error if discovery fails.
                    string discoverError = R.SNMPDiscoverError;
                    // MD5 maps to HMAC-MD5-96 and SHA1 to HMAC-SHA-96; any other value leaves the
                    // component's protocol setting unchanged, though the password is still set.
                    if (binder.AuthenticationProtocol == AuthenticationProtocol.MD5)
                    {
                        snmpmgr1.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACMD596;
                    }
                    if (binder.AuthenticationProtocol == AuthenticationProtocol.SHA1)
                    {
                        snmpmgr1.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACSHA96;
                    }
                    snmpmgr1.AuthenticationPassword = binder.AuthPassword;
                    // The privacy password is set for any non-None algorithm, even one that
                    // matches none of the three branches below.
                    if (binder.PrivacyAlgorithmType != PrivacyAlgorithm.None)
                    {
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.DES)
                        {
                            snmpmgr1.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraDES;
                        }
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.AESCFB128)
                        {
                            snmpmgr1.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraAES;
                        }
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.AES256)
                        {
                            snmpmgr1.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraAES256;
                        }
                        snmpmgr1.EncryptionPassword = binder.PrivacyPassword;
                    }
                    // Discovery has its own timeout and measure, converted to seconds the same way
                    // as the request timeout.
                    int iDiscoverTimeout = binder.RDiscoveryTimeout;
                    if (binder.DiscoveryMeasure == Measure.Minutes)
                        iDiscoverTimeout = iDiscoverTimeout * 60;
                    if (binder.DiscoveryMeasure == Measure.Hours)
                        iDiscoverTimeout = iDiscoverTimeout * 60 * 60;
                    // This replaces the request timeout set earlier until discovery is done; the
                    // request timeout is then set again for the bulk request.
                    snmpmgr1.Timeout = iDiscoverTimeout;
                    // An abort is reported as a connection error, and any other failure as a
                    // general SNMP error carrying the discovery message.
                    try
                    {
                        snmpmgr1.Discover();
                    }
                    catch (AmAbortException)
                    {
                        Muffle(() => { throw new ActivityException(SNMPError.ConnectionError, R.ConnectionError); });
                    }
                    catch (Exception x)
                    {
                        Muffle(() => { throw new ActivityException(SNMPError.SnmpGeneralError, R.SNMPErrorGen, discoverError); });
                    } 
                    snmpmgr1.Timeout = iTimeOutAfter;
                }
            }
            // Clearing first means the request carries only the objects from this step's list.
            snmpmgr1.Objects.Clear();
            Progress = 40;
            // A name whose first character parses as a number, such as "1.3.6.1.2.1.1.1.0", is
            // used as it is. Any other name, such as "sysDescr", is passed through
            // GetStringDescription first. An empty name makes Substring throw, which is reported
            // as NoSuchname.
            for (int i = 0; i < Objects.Count; i++)
            {
                String oid = Objects[i];
                try
                {
                    double value;
                    String sSubstring = Objects[i].Substring(0, 1);
                    bool result = Double.TryParse(sSubstring, out value);
                    if (result != true)
                    {
                        SNMPAgent sNMPAgent = new SNMPAgent();
                        oid = sNMPAgent.GetStringDescription(Objects[i]);
                    }
                }
                catch (Exception x)
                {
                    Muffle(() => { throw new ActivityException(SNMPError.ConnectionError, R.NoSuchname); });
                }
                snmpmgr1.Objects.Add(new SNMPObject(oid));
            }
            try
            {
                // Sends the request with the non-repeater and max-repetition counts read from the
                // binder.
                snmpmgr1.SendGetBulkRequest(iNonRepeaters, imaxRepeaters);
            }
            catch (AmAbortException)
            {           
                Muffle(() => { throw new ActivityException(SNMPError.ConnectionError, R.ConnectionError); });
            }
            catch (Exception)
            {
                Muffle(() => { throw new ActivityException(SNMPError.ConnectionError, ErrorStatus); });
            }
            // Pump messages.
            PumpMessages();
            Progress = 80;
            // Each entry in the manager's object collection becomes one row, read in collection
            // order.
            for (int i = 0; i < snmpmgr1.Objects.Count; ++i)
            {
                string valuehex = string.Empty;
                string value = snmpmgr1.Objects[i].Value;
                string syntax = snmpmgr1.Objects[i].TypeString;
                string oid = snmpmgr1.Objects[i].Oid;
                // The error index belongs to the whole response, so every row repeats the same
                // value in its ErrorCode column.
                string snmpErrIndex = snmpmgr1.ErrorIndex.ToString();
                SNMPAgent sNMPAgent = new SNMPAgent();
                // Octet strings also keep their raw bytes as uppercase hex without dashes; bytes
                // 0x48 0x69 give "48-69" and then "4869". This test ignores case, but the
                // TimeTicks and ObjectId tests below are case-sensitive.
                if (syntax.Equals("octetstring", StringComparison.InvariantCultureIgnoreCase))
                {
                    byte[] valueb = snmpmgr1.Objects[i].ValueB;
                    valuehex = BitConverter.ToString(valueb, 0);
                    valuehex = valuehex.Replace("-", string.Empty);
                }
                // TimeTicks values are replaced by GetTime output only when TimetickValues is set.
                if (syntax.Equals("TimeTicks"))
                {
                    if (binder.TimetickValues == true)
                    {
                        value = sNMPAgent.GetTime(value);
                    }
                }
                if (syntax.Equals("ObjectId"))
                {
                    if (binder.StringNotationOID == true)
                    {
                        value = sNMPAgent.GetStringDescription(value);
                    }
                }
                // With StringNotationOID set, every row's OID goes through GetStringDescription,
                // and so does the value of an ObjectId binding.
                if (binder.StringNotationOID == true)
                {
                    oid = sNMPAgent.GetStringDescription(oid);
                }

                if (myds != null)
                {
                    myds.Rows.Add(myds.CreateRow(IPAddress, snmpErrIndex, oid, value, valuehex, syntax));
                }
            }
            // create the dataset
            if (!string.IsNullOrEmpty(dataset))
            {
                // This is the same condition under which myds was created, so a filled dataset is
                // passed here.
                CreateDataset(dataset, myds);
            }
            // The using declaration also disposes it when an exception ends the step earlier.
            snmpmgr1.Dispose();
            Progress = 90;
        }
        /// <summary>
        /// Maps the SNMP error-status code (0 is noError, 2 is noSuchName, up to 18) to a resource
        /// message in ErrorStatus. A code outside 0–18 keeps the earlier text but is still raised
        /// below. A later zero status does not reset the field.
        /// </summary>
        void snmpmgr1_OnResponse(object sender, SnmpmgrResponseEventArgs e)
        {
            switch (e.ErrorStatus)
            { 
                case 0: 
                    break;
                case 1:
                    ErrorStatus = R.ErroStatus1; 
                    break;
                case 2:
                    ErrorStatus = R.NoSuchname; 
                    break;
                case 3:
                    ErrorStatus = R.ErroStatus3; 
                    break;
                case 4:
                    ErrorStatus = R.ErroStatus4; 
                    break;
                case 5:
                    ErrorStatus = R.ErroStatus5; 
                    break;
                case 6:
                    ErrorStatus = R.ErroStatus6; 
                    break;
                case 7:
                    ErrorStatus = R.ErroStatus7; 
                    break;
                case 8:
                    ErrorStatus = R.ErroStatus8; 
                    break;
                case 9:
                    ErrorStatus = R.ErroStatus9; 
                    break;
                case 10:
                    ErrorStatus = R.ErroStatus10; 
                    break;
                case 11:
                    ErrorStatus = R.ErroStatus11; 
                    break;
                case 12:
                    ErrorStatus = R.ErroStatus12; 
                    break;
                case 13:
                    ErrorStatus = R.ErroStatus13; 
                    break;
                case 14:
                    ErrorStatus = R.ErroStatus14; 
                    break;
                case 15:
                    ErrorStatus = R.ErroStatus15; 
                    break;
                case 16:
                    ErrorStatus = R.ErroStatus16; 
                    break;
                case 17:
                    ErrorStatus = R.ErroStatus17; 
                    break;
                case 18:
                    ErrorStatus = R.ErroStatus18; 
                    break;
            }
            if (e.ErrorStatus != 0)
                Muffle(() => { throw new ActivityException(SNMPError.SnmpGeneralError, ErrorStatus); });
        }
        /// <summary>
        /// Raises a general SNMP error that carries the component's own description of the rejected
        /// packet.
        /// </summary>
        void snmpmgr1_OnBadPacket(object sender, SnmpmgrBadPacketEventArgs e)
        {
            Muffle(() => { throw new ActivityException(SNMPError.SnmpGeneralError, e.ErrorDescription); });
        }
    }
}
