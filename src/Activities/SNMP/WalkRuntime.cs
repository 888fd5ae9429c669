/*
 * Runs an SNMP walk for the walk activity: it takes the target address, port, OID, community and
 * SNMPv3 credentials from the binder, configures an SNMP manager component, and walks the subtree
 * under the given OID. Timeouts and delays given in minutes or hours are converted before use, and
 * for SNMPv3 with authentication a discovery request runs before the walk under its own timeout.
 * Each returned object becomes a row of IP, error index, name, value, hex string and syntax in a
 * dataset, which is built only when a dataset name is set. The response and bad-packet handlers
 * share the ErrorStatus field with ExecuteStep, which reports it when the walk fails.
 */
using System;
using System.Net.Sockets;
using Am = BelveNex.Plugins.SNMP.Activities.SNMP;
using Ar = BelveNex.Plugins.Runtime;
using At = BelveNex.Plugins.Types;

namespace BelveNex.Plugins.SNMP.Runtime.Activities.SNMP
{
    [Ar.ActivityRuntime(Executes = typeof(Am.WalkActivity))]
    public class WalkRuntime : BelveNex.Plugins.Runtime.ActivityRuntime
    {
        /// <summary>
        /// Starts as the no-response message and is overwritten by snmpmgr1_OnResponse whenever an
        /// agent returns a nonzero error status; ExecuteStep reads it when the walk throws, so a
        /// failure with no error response still reports no response. ExecuteStep never resets it,
        /// so a value set during an earlier run on the same instance stays.
        /// </summary>
        public string ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.NoResponse;
       
        /// <summary>
        /// The steps run in a fixed order: convert the time values, build the dataset, set the
        /// host, port, timeout and protocol version, run SNMPv3 discovery if needed, resolve the
        /// OID, walk, then copy the results into the dataset, raising Progress along the way.
        /// </summary>
        protected override void ExecuteStep(Ar.ExecuteArgs args)
        {
            //get the owning binder
            var binder = (BelveNex.Plugins.SNMP.Binders.SNMP.WalkBinder)args.Binder;
            String license = "YOUR_IPWORKS_LICENSE_KEY";
            using nsoftware.IPWorksSSNMP.Snmpmgr snmpmgr1 = new nsoftware.IPWorksSSNMP.Snmpmgr(license);
            // Both handlers are attached before any request is sent, so responses and malformed
            // packets seen during Discover as well as during Walk reach them.
            snmpmgr1.OnResponse += new nsoftware.IPWorksSSNMP.Snmpmgr.OnResponseHandler(snmpmgr1_OnResponse);
            snmpmgr1.OnBadPacket += new nsoftware.IPWorksSSNMP.Snmpmgr.OnBadPacketHandler(snmpmgr1_OnBadPacket);
            String mgrDataset = binder.RDataset;
            String mgrOID = binder.RVarName;
            String mgrip = binder.RIPAddress;
            string community = binder.Community;
            BelveNex.Plugins.SNMP.Actions.SNMPAgent agent = new BelveNex.Plugins.SNMP.Actions.SNMPAgent();
            Log(BelveNex.Resources.Plugins.SNMP.R.ActivityRunningWalk, mgrip, mgrOID);
            Log(BelveNex.Resources.Plugins.SNMP.R.WaitingResponse);
            // Minutes are multiplied by 60 and hours by 3600; any other measure leaves the number
            // as entered. For example, 2 minutes gives 120 and 1 hour gives 3600.
            int timeoutResolved = binder.RTimeOutAfter;
            if (binder.TimeOutMeasure == BelveNex.Plugins.SNMP.Actions.Measure.Minutes)
            {
                timeoutResolved *= 60;
            }
            if (binder.TimeOutMeasure == BelveNex.Plugins.SNMP.Actions.Measure.Hours)
            {
                timeoutResolved = timeoutResolved * 60 * 60;
            }
            // Converted the same way as the timeout, so both values are in the same unit before
            // they are compared below.
            int broadcastDelayResolved = binder.RBroadCastDelay;
            if (binder.BroadcastMeasure == BelveNex.Plugins.SNMP.Actions.Measure.Minutes)
            {
                broadcastDelayResolved *= 60;
            }
            if (binder.BroadcastMeasure == BelveNex.Plugins.SNMP.Actions.Measure.Hours)
            {
                broadcastDelayResolved = broadcastDelayResolved * 60 * 60;
            }
            int remoteportResolved = binder.RRemortPort;
            // The broadcast delay may not exceed the timeout: a 1 minute timeout (60) with a delay
            // of 90 in the base unit fails here before any network work starts.
            if (broadcastDelayResolved > timeoutResolved)
            {
                throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.NoSuchName, BelveNex.Resources.Plugins.SNMP.R.NotGraterValue);
            }
            At::DataSet ds;
            // With no dataset name, ds stays null, and every later row add checks for null, so
            // results are then only fetched and not stored.
            if (!string.IsNullOrEmpty(mgrDataset))
            {
                ds = new At::DataSet("IP", "ErrorCode", "Name", "Value", "HexString", "Syntax");
            }
            else
            {
                ds = null;
            }

            // Any failure while assigning the host is reported as a parsing error with the
            // host-not-found message.
            try
            {
                snmpmgr1.RemoteHost = mgrip;
            }
            catch (Exception ise)
            {
                throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.ParsingError, BelveNex.Resources.Plugins.SNMP.R.hostnotFound);
            }
            Progress = 30;
            // Any failure while assigning the port is reported as a socket error.
            try
            {
                snmpmgr1.RemotePort = remoteportResolved;
            }
            catch (Exception ex)
            {
                throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.SocketError, BelveNex.Resources.Plugins.SNMP.R.SocketError);
            }
            snmpmgr1.Timeout = timeoutResolved;
            // SNMPv1 and SNMPv2c both send the community string; if the version matches none of
            // the three cases, the component keeps its own version and community.
            if (binder.VersionType == BelveNex.Plugins.SNMP.Actions.VersionType.SNMPV1)
            {
                snmpmgr1.Community = community;
                snmpmgr1.SNMPVersion = nsoftware.IPWorksSSNMP.SnmpmgrSNMPVersions.snmpverV1;
            }
            if (binder.VersionType == BelveNex.Plugins.SNMP.Actions.VersionType.SNMPV2C)
            {
                snmpmgr1.Community = community;
                snmpmgr1.SNMPVersion = nsoftware.IPWorksSSNMP.SnmpmgrSNMPVersions.snmpverV2c;
            }
            // SNMPv3 uses the user name and optional authentication and privacy settings instead
            // of a community string.
            if (binder.VersionType == BelveNex.Plugins.SNMP.Actions.VersionType.SNMPV3)
            {
                snmpmgr1.SNMPVersion = nsoftware.IPWorksSSNMP.SnmpmgrSNMPVersions.snmpverV3;
                snmpmgr1.User = binder.AuthUserName;
                // Authentication, privacy and discovery are all configured only when an
                // authentication protocol is chosen, so privacy settings are never applied without
                // authentication.
                if (binder.AuthenticationProtocol != BelveNex.Plugins.SNMP.Actions.AuthenticationProtocol.None)
                {
                    string discoverError = BelveNex.Resources.Plugins.SNMP.R.SNMPDiscoverError;
                    // MD5 maps to HMAC-MD5-96 and SHA1 to HMAC-SHA-96; any other value leaves the
                    // component's protocol unchanged.
                    if (binder.AuthenticationProtocol == BelveNex.Plugins.SNMP.Actions.AuthenticationProtocol.MD5)
                    {
                        snmpmgr1.AuthenticationProtocol = nsoftware.IPWorksSSNMP.SnmpmgrAuthenticationProtocols.authpHMACMD596;
                    }
                    if (binder.AuthenticationProtocol == BelveNex.Plugins.SNMP.Actions.AuthenticationProtocol.SHA1)
                    {
                        snmpmgr1.AuthenticationProtocol = nsoftware.IPWorksSSNMP.SnmpmgrAuthenticationProtocols.authpHMACSHA96;
                    }
                    snmpmgr1.AuthenticationPassword = binder.AuthPassword;
                    if (binder.PrivacyAlgorithmType != BelveNex.Plugins.SNMP.Actions.PrivacyAlgorithm.None)
                    {
                        // DES, AESCFB128 and AES192 each map to a component algorithm; AESCFB128
                        // maps to the plain AES setting.
                        if (binder.PrivacyAlgorithmType == BelveNex.Plugins.SNMP.Actions.PrivacyAlgorithm.DES)
                        {
                            snmpmgr1.EncryptionAlgorithm = nsoftware.IPWorksSSNMP.SnmpmgrEncryptionAlgorithms.encraDES;
                        }
                        if (binder.PrivacyAlgorithmType == BelveNex.Plugins.SNMP.Actions.PrivacyAlgorithm.AESCFB128)
                        {
                            snmpmgr1.EncryptionAlgorithm = nsoftware.IPWorksSSNMP.SnmpmgrEncryptionAlgorithms.encraAES;
                        }
                        if (binder.PrivacyAlgorithmType == BelveNex.Plugins.SNMP.Actions.PrivacyAlgorithm.AES192)
                        {
                            snmpmgr1.EncryptionAlgorithm = nsoftware.IPWorksSSNMP.SnmpmgrEncryptionAlgorithms.encraAES192;
                        }
                        snmpmgr1.EncryptionPassword = binder.PrivacyPassword;
                    }

                    // Converted with the same minutes and hours rule as the walk timeout.
                    int discoveryTimeoutResolved = binder.RDiscoveryTimeout;
                    if (binder.DiscoveryMeasure == BelveNex.Plugins.SNMP.Actions.Measure.Minutes)
                    {
                        discoveryTimeoutResolved *= 60;
                    }
                    if (binder.DiscoveryMeasure == BelveNex.Plugins.SNMP.Actions.Measure.Hours)
                    {
                        discoveryTimeoutResolved = discoveryTimeoutResolved * 60 * 60;
                    }

                    // This replaces the walk timeout set earlier for discovery only; the walk
                    // timeout is set again after it.
                    snmpmgr1.Timeout = discoveryTimeoutResolved;
                    // An abort exception is caught first and reported as a connection error; any
                    // other discovery failure is reported as timed out with the discovery error
                    // text.
                    try
                    { snmpmgr1.Discover(); }
                    catch (Ar.AmAbortException ae_discover)
                    {
                        Muffle(() => { throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.NoSuchName, BelveNex.Resources.Plugins.SNMP.R.ConnectionError); });
                    }
                    catch (Exception exgencatch)
                    {
                        Muffle(() => { throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.TimedOut, BelveNex.Resources.Plugins.SNMP.R.SNMPErrorGen, discoverError); });
                    }
                    snmpmgr1.Timeout = timeoutResolved;
                }
            }
            try
            {
                // Only the first character decides the form: "1.3.6.1.2.1.1" starts with '1',
                // which parses as a number, so the OID is kept; "sysDescr" starts with 's', so it
                // is converted by GetStringDescription. An empty or null OID throws here and is
                // handled by the catch below.
                string firstChar = mgrOID.Substring(0, 1);
                double num;
                bool isNum = double.TryParse(firstChar, out num);
                if (!isNum)
                {
                    BelveNex.Plugins.SNMP.Actions.SNMPAgent agent1 = new BelveNex.Plugins.SNMP.Actions.SNMPAgent();
                    mgrOID = agent1.GetStringDescription(mgrOID);
                }
            }
            catch (Exception oidex)
            {
                Muffle(() => { throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.NoSuchName, BelveNex.Resources.Plugins.SNMP.R.NoSuchname); });

            }

            // Clearing the object list first means that the loops below read only what this walk
            // returns.
            snmpmgr1.Objects.Clear();
            Progress = 45;

            try
            {
                // The walk uses the resolved numeric OID and fills snmpmgr1.Objects with the
                // objects it receives.
                snmpmgr1.Walk(mgrOID);
            }
            catch (Ar.AmAbortException ae)
            {
                Muffle(() => { throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.NoSuchName, BelveNex.Resources.Plugins.SNMP.R.ConnectionError); });


            }
            catch (Exception exgencatch)
            {
                // When the walk throws, the objects gathered before the failure are still written
                // to the dataset, with an empty hex string column, before the error is raised.
                for (int i = 0; i < snmpmgr1.Objects.Count; i++)
                {
                    string Value = snmpmgr1.Objects[i].Value;
                    string TypeString = snmpmgr1.Objects[i].TypeString;
                    string ObjOID = snmpmgr1.Objects[i].Oid;
                    // ErrorIndex belongs to the manager, not to one object, so every row of one
                    // walk gets the same value.
                    string errorIndex = snmpmgr1.ErrorIndex.ToString();


                    //also convert timeticks and object id results
                    if (TypeString.Equals("TimeTicks"))
                    {
                        if (binder.TimetickValues)
                        {
                            Value = agent.GetTime(Value);
                        }
                    }
                    if (TypeString.Equals("ObjectId"))
                    {
                        if (binder.StringNotationOID)
                        {
                            Value = agent.GetStringDescription(Value);
                        }

                    }
                    // The object's own OID is converted to its name only when string notation is
                    // requested, regardless of the value's type.
                    if (binder.StringNotationOID)
                    {
                        ObjOID = agent.GetStringDescription(ObjOID);
                    }
                    if (ds != null)
                    {
                        ds.Rows.Add(ds.CreateRow(mgrip, errorIndex, ObjOID, Value, string.Empty, TypeString));
                    }


                }
                if (!string.IsNullOrEmpty(mgrDataset))
                {
                    CreateDataset(mgrDataset, ds);
                }

                // The message is ErrorStatus, so it is the last agent error text if a response
                // reported one, or the no-response text if none did.
                Muffle(() => { throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.NoSuchName, ErrorStatus); });
            }


            PumpMessages();
            Progress = 80;
            // Copies each walked object into a row, applying the same time and OID conversions as
            // the failure path and adding a hex form for octet strings.
            for (int i = 0; i < snmpmgr1.Objects.Count; i++)
            {
                String hexvalue = string.Empty;
                String Value = snmpmgr1.Objects[i].Value;
                String TypeString = snmpmgr1.Objects[i].TypeString;
                String ObjOID = snmpmgr1.Objects[i].Oid;
                string Errorcodes = snmpmgr1.ErrorIndex.ToString();

                // This check ignores case, while the TimeTicks and ObjectId checks below are
                // exact, case-sensitive matches.
                if (TypeString.Equals("octetstring", StringComparison.InvariantCultureIgnoreCase))
                {
                    byte[] hexvalue1 = snmpmgr1.Objects[i].ValueB;
                    // BitConverter writes bytes as hyphen-separated pairs, so bytes 0x0A and 0xFF
                    // give "0A-FF", and removing the hyphens leaves "0AFF".
                    hexvalue = BitConverter.ToString(hexvalue1, 0);
                    hexvalue = hexvalue.Replace("-", string.Empty);
                }
                //also convert timeticks and object id results
                if (TypeString.Equals("TimeTicks"))
                {
                    if (binder.TimetickValues)
                    {
                        Value = agent.GetTime(Value);
                    }
                }
                if (TypeString.Equals("ObjectId"))
                {
                    if (binder.StringNotationOID)
                    {
                        Value = agent.GetStringDescription(Value);
                    }

                }
                if (binder.StringNotationOID)
                {
                    ObjOID = agent.GetStringDescription(ObjOID);
                }
                if (ds != null)
                {
                    ds.Rows.Add(ds.CreateRow(mgrip, Errorcodes, ObjOID, Value, hexvalue, TypeString));
                }

            }
            // The dataset is handed over only after every row is added, under the name taken from
            // the binder.
            if (!string.IsNullOrEmpty(mgrDataset))
            {
                CreateDataset(mgrDataset, ds);
            }

            snmpmgr1.Dispose();

            Progress = 90;
        }

        /// <summary>
        /// Runs for each SNMP response and turns its error status into a localized message held in
        /// ErrorStatus.
        /// </summary>
        private void snmpmgr1_OnResponse(object sender, nsoftware.IPWorksSSNMP.SnmpmgrResponseEventArgs e)
        {
            // The cases cover the SNMP error status codes 0 to 18; case 2 uses the same
            // no-such-name text as a failed OID lookup, and a code outside that range leaves
            // ErrorStatus unchanged.
            switch (e.ErrorStatus)
            {
                // Zero means no error, so the previous message is kept and nothing is raised.
                case 0:
                    break;
                case 1:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus1;
                    break;
                case 2:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.NoSuchname;
                    break;
                case 3:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus3;
                    break;
                case 4:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus4;
                    break;
                case 5:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus5;
                    break;
                case 6:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus6;
                    break;
                case 7:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus7;
                    break;
                case 8:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus8;
                    break;
                case 9:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus9;
                    break;
                case 10:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus10;
                    break;
                case 11:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus11;
                    break;
                case 12:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus12;
                    break;
                case 13:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus13;
                    break;
                case 14:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus14;
                    break;
                case 15:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus15;
                    break;
                case 16:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus16;
                    break;
                case 17:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus17;
                    break;
                case 18:
                    ErrorStatus = BelveNex.Resources.Plugins.SNMP.R.ErroStatus18;
                    break;

            }
            // Any nonzero status is passed to Muffle as a timed-out activity error carrying the
            // message just chosen, or the earlier one if the code had no case.
            if (e.ErrorStatus != 0)
            {
                Muffle(() => { throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.TimedOut, ErrorStatus); });
            }
        }

        /// <summary>
        /// A malformed packet is reported as a timed-out activity error with the component's own
        /// error description.
        /// </summary>
        private void snmpmgr1_OnBadPacket(object sender, nsoftware.IPWorksSSNMP.SnmpmgrBadPacketEventArgs e)
        {
            Muffle(() => { throw new ActivityException(BelveNex.Plugins.SNMP.Actions.SNMPError.TimedOut, e.ErrorDescription); });
        }
    }
}
