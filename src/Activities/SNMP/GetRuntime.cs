/*
 * Runs one SNMP Get against a remote agent with the IPWorks Snmpmgr component and can store the
 * reply as a one-row dataset. ExecuteStep reads its settings from the GetBinder and converts the
 * timeouts to seconds. It then sets the host, port and protocol version, running engine discovery
 * first for authenticated v3. A variable name that does not start with a digit goes through
 * GetStringDescription before the request is sent and the returned value is formatted. The two
 * event handlers are attached before any request and receive the agent's reply or a malformed
 * packet. The response handler writes a message into ErrorStatus, which ExecuteStep reuses if the
 * send fails.
 */
using System;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.SNMP.Activities.SNMP;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.Types;
using BelveNex.Plugins;
using nsoftware.IPWorksSSNMP;
using BelveNex.Plugins.SNMP;
using BelveNex.Resources.Plugins.SNMP;

namespace BelveNex.Plugins.SNMP.Runtime.Activities.SNMP
{
    /// <summary>
    /// Defines the run-time behavior of a Get activity.
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetActivity))]
    public class GetRuntime : ActivityRuntime
    {
        /// <summary>
        /// Shared with the response handler. It starts as the no-response message and is
        /// overwritten with a message for the agent's error-status code, so a failed send reports
        /// the last status seen.
        /// </summary>
        public string ErrorStatus = R.NoResponse;
        /// <summary>
        /// Order matters here: the handlers are attached before the send, v3 discovery runs before
        /// the Get, and the request timeout is put back after discovery.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (GetBinder)args.Binder;

            //Getting all the attributes
            var dataTsetName = binder.RDataset;
            var varName = binder.RVarName;
            var rIpaddress = binder.RIPAddress;
            var community = binder.Community;

            var license = "YOUR_IPWORKS_SNMP_RUNTIME_LICENSE";
            // The using declaration disposes the manager on every exit, including the exceptions
            // thrown below.
            using var manager = new Snmpmgr(license);

            manager.OnResponse += snmpmgr1_OnResponse;
            manager.OnBadPacket += snmpmgr1_OnBadPacket;

            Log(R.ActivityRunningGet, rIpaddress, varName);
            Log(R.WaitingResponse);

            //Determine timeout length
            var rTimeOutAfter = binder.RTimeOutAfter;
            // Timeouts are entered with a unit and scaled to seconds, so 5 minutes becomes 300 and
            // 2 hours becomes 7200. Any other unit leaves the value unchanged.
            if (binder.TimeOutMeasure == Measure.Minutes)
            {
                rTimeOutAfter = rTimeOutAfter * 60;
            }
            if (binder.TimeOutMeasure == Measure.Hours)
            {
                rTimeOutAfter = rTimeOutAfter * 60 * 60;
            }

            // The broadcast delay is scaled the same way so it can be compared with the timeout in
            // one unit.
            var rDelay = binder.RBroadCastDelay;
            if (binder.BroadcastMeasure == Measure.Minutes)
            {
                rDelay = rDelay * 60;
            }
            if (binder.BroadcastMeasure == Measure.Hours)
            {
                rDelay = rDelay * 60 * 60;
            }

            var port = binder.RRemortPort;
            // The delay may not exceed the timeout. A 2-minute delay (120) with a 60-second
            // timeout fails here, before any network setup.
            if (rDelay > rTimeOutAfter)
            {
                throw new ActivityException(SNMPError.FailedtoStartSNMP, R.NotGraterValue);
            }


            DataSet dataset;
            // The six-column dataset is built only when an output name is given. Otherwise it
            // stays null, and the row insertion at the end is skipped by the same test.
            if (!string.IsNullOrEmpty(dataTsetName))
            {
                dataset = new DataSet("IP", "ErrorCode", "Name", "Value", "HexString", "Syntax");
            }
            else
            {
                dataset = null;
            }
            try
            {
                // Any exception while setting the host is reported as a name resolution error.
                manager.RemoteHost = rIpaddress;
            }
            catch (Exception e)
            {
                throw new ActivityException(SNMPError.NameresolutionError, R.hostnotFound);
            }

            Progress = 30;
            //Call the method
            try
            {
                manager.RemotePort = port;
            }
            catch (Exception)
            {
                throw new ActivityException(SNMPError.SocketError, R.SocketError);
            }

            // This is the request timeout; for v3 with authentication discovery runs under its own
            // timeout, and this one is set again before the Get.
            manager.Timeout = rTimeOutAfter;

            // v1 and v2c authenticate with the community string only. v3 ignores it and uses the
            // user name instead.
            if (binder.VersionType == VersionType.SNMPV1)
            {
                manager.Community = community;
                manager.SNMPVersion = SnmpmgrSNMPVersions.snmpverV1;
            }

            if (binder.VersionType == VersionType.SNMPV2C)
            {
                manager.Community = community;
                manager.SNMPVersion = SnmpmgrSNMPVersions.snmpverV2c;
            }

            if (binder.VersionType == VersionType.SNMPV3)
            {
                manager.SNMPVersion = SnmpmgrSNMPVersions.snmpverV3;
                manager.User = binder.AuthUserName;

                // Discovery and all authentication and privacy settings apply only when an
                // authentication protocol is chosen. v3 without one sends the Get with just the
                // user name.
                if (binder.AuthenticationProtocol != AuthenticationProtocol.None)
                {
                    string discoverError;

                    if (binder.AuthenticationProtocol == AuthenticationProtocol.MD5)
                    {
                        manager.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACMD596;
                    }
                    if (binder.AuthenticationProtocol == AuthenticationProtocol.SHA1)
                    {
                        manager.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACSHA96;
                    }

                    manager.AuthenticationPassword = binder.AuthPassword;
                    // Privacy settings sit inside the authentication branch, so an encryption
                    // choice without authentication is never applied.
                    if (binder.PrivacyAlgorithmType != PrivacyAlgorithm.None)
                    {
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.DES)
                        {
                            manager.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraDES;
                        }
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.AESCFB128)
                        {
                            manager.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraAES;
                        }
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.R3DES)
                        {
                            manager.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encra3DES;
                        }
                        manager.EncryptionPassword = binder.PrivacyPassword;
                    }

                    // Discovery has its own timeout, scaled to seconds like the others. It
                    // replaces the request timeout only for the Discover call and is swapped back
                    // right after.
                    var rTimeoutforDiscovery = binder.RDiscoveryTimeout;
                    if (binder.DiscoveryMeasure == Measure.Minutes)
                    {
                        rTimeoutforDiscovery = rTimeoutforDiscovery * 60;
                    }
                    if (binder.DiscoveryMeasure == Measure.Hours)
                    {
                        rTimeoutforDiscovery = rTimeoutforDiscovery * 60 * 60;
                    }
                    manager.Timeout = rTimeoutforDiscovery;
                    discoverError = R.SNMPDiscoverError;
                    try
                    {
                        manager.Discover();
                    }
                    catch (AmAbortException)
                    {
                        // An abort during discovery is reported as a connection error, and any
                        // other discovery failure carries the discovery message. Both go through
                        // Muffle instead of being thrown directly.
                        Muffle(() =>
                        {
                            throw new ActivityException(SNMPError.FailedtoStartSNMP, R.ConnectionError);
                        });
                    }
                    catch (Exception ex)
                    {
                        Muffle(() =>
                        {
                            throw new ActivityException(SNMPError.NoSuchName, R.SNMPErrorGen, discoverError);
                        });
                    }
                    // Puts back the request timeout that discovery replaced.
                    manager.Timeout = rTimeOutAfter;
                }
            }

            try
            {
                // A name whose first character parses as a digit, such as 1.3.6.1.2.1.1.1.0, is
                // used as given, while a name like sysDescr goes through GetStringDescription. An
                // empty or null name throws here and lands in the catch as a no-such-name error.
                var firstChar = varName.Substring(0, 1);
                double number;
                bool result = double.TryParse(firstChar, out number);
                if (!result)
                {
                    SNMPAgent s = new SNMPAgent();
                    varName = s.GetStringDescription(varName);
                }
            }
            catch (Exception e)
            {
                Muffle(() =>
                {
                    throw new ActivityException(SNMPError.FailedtoStartSNMP, R.NoSuchname);
                });
            }


            // Clearing first makes the request carry exactly one object, which the reads below
            // index as Objects[0].
            manager.Objects.Clear();
            manager.Objects.Add(new SNMPObject(varName));



            Progress = 60;
            try
            {
                // An abort during the send becomes a connection error. Any other failure uses
                // ErrorStatus, which holds the no-response message unless the response handler has
                // set another.
                manager.SendGetRequest();
            }
            catch (AmAbortException)
            {
                Muffle(() =>
                {
                    throw new ActivityException(SNMPError.FailedtoStartSNMP, R.ConnectionError);
                });
            }
            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(SNMPError.FailedtoStartSNMP, ErrorStatus);
                });
            }
            PumpMessages();
            Progress = 80;
            string value;
            string tv;
            string oid;
            string ei;
            string hexValue = string.Empty;

            value = manager.Objects[0].Value;
            tv = manager.Objects[0].TypeString;
            oid = manager.Objects[0].Oid;
            ei = manager.ErrorIndex.ToString();
            SNMPAgent agent = new SNMPAgent();
            // For octet strings the raw bytes are also kept as hex. BitConverter gives 0A-FF for
            // the bytes 0x0A and 0xFF, and removing the dashes leaves 0AFF. For other types
            // HexString stays empty.
            if (tv.Equals("octetstring", StringComparison.InvariantCultureIgnoreCase))
            {

                byte[] myBytes = manager.Objects[0].ValueB;
                hexValue = BitConverter.ToString(myBytes, 0);
                hexValue = hexValue.Replace("-", string.Empty);    
            }

            // Unlike the octet-string test, this comparison and the ObjectId one are
            // case-sensitive.
            if (tv.Equals("TimeTicks"))
            {

                // TimeTicks are reformatted through GetTime only when the binder asks for it;
                // otherwise the raw value is kept.
                if (binder.TimetickValues)
                    value = agent.GetTime(value);
            }

            if (tv.Equals("ObjectId"))
            {
                if (binder.StringNotationOID)
                    value = agent.GetStringDescription(value);
            }

            // With string notation on, both an ObjectId value and the response OID itself go
            // through GetStringDescription.
            if (binder.StringNotationOID)
            {
                    oid = agent.GetStringDescription(oid);
                    
            }
            if (!string.IsNullOrEmpty(dataTsetName))
            {
                // The arguments follow the column order declared above: IP, ErrorCode (the error
                // index), Name, Value, HexString, Syntax.
                dataset.Rows.Add(dataset.CreateRow(rIpaddress, ei, oid, value, hexValue, tv));
                CreateDataset(dataTsetName, dataset);
            }
            manager.Dispose();
            Progress = 90;
        }

        /// <summary>
        /// Raised by the manager for a reply. It maps error-status codes 1 to 18 to resource
        /// messages in ErrorStatus. Code 0 leaves the field unchanged. Codes above 18 are not
        /// mapped but still raise the error below with the previous message.
        /// </summary>
        private void snmpmgr1_OnResponse(object sender, SnmpmgrResponseEventArgs e)
        {
            switch (e.ErrorStatus)
            {
                case 0:
                    break;
                case 1:
                    ErrorStatus = R.ErroStatus1;
                    break;
                case 2:
                    ErrorStatus = R.NoSuchname;   //No such Name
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
            {
                Muffle(() => { throw new ActivityException(SNMPError.NoSuchName, ErrorStatus); });
            }
        }
        /// <summary>
        /// Raised when the manager receives a packet it cannot parse. The component's own
        /// description becomes the error message.
        /// </summary>
        private void snmpmgr1_OnBadPacket(object sender, SnmpmgrBadPacketEventArgs e)
        {
            Muffle(() =>
            {
                throw new ActivityException(SNMPError.NoSuchName, e.ErrorDescription);
            });
        }
    }
}
