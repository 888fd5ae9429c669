/*
 * Runs one SNMP get-next request for a single variable and can store the reply as one row in a
 * named dataset. ExecuteStep reads host, port, version, credentials and timeouts from the binder,
 * sets up the Snmpmgr manager, runs V3 engine discovery when authentication is chosen, sends the
 * request and then reads the returned object's name, value and type. Two event handlers report
 * protocol error statuses and malformed packets. They share the ErrorStatus field with
 * ExecuteStep, which uses it as the message when sending fails. Progress rises from 30 to 90 as
 * the steps complete.
 */
namespace BelveNex.Plugins.SNMP.Runtime.Activities.SNMP
{
    #region Using

    using System;
    using BelveNex.Plugins.Runtime;
    using BelveNex.Plugins.SNMP.Activities.SNMP;
    using BelveNex.Plugins.SNMP.Actions;
    using nsoftware.IPWorksSSNMP;


    using BelveNex.Plugins.SNMP.Binders.SNMP;

    using BelveNex.Plugins.Types;
    using System.Threading;

    using System.Management;
    using System.Net.NetworkInformation;
    using BelveNex.Resources.Plugins.SNMP;

    #endregion

    /// <summary>
    /// Snmp get Next runtime
    /// </summary>
    [ActivityRuntime(Executes=typeof(GetNextActivity))]
    public class GetNextRuntime : ActivityRuntime
    {
        #region Variables

        /// <summary>
        /// Holds the message for the last SNMP error status. It starts as R.NoResponse, OnResponse
        /// overwrites it for statuses 1 to 18, and ExecuteStep reads it when SendGetNextRequest
        /// throws.
        /// </summary>
        public string ErrorStatus = R.NoResponse;

        #endregion

        #region Overrides

        /// <summary>
        /// Execute step method of activity runtime base
        /// </summary>
        /// <param name="args"></param>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The binder must be a GetNextBinder, or this cast throws InvalidCastException before
            // any network work is done.
            var binder = (GetNextBinder)args.Binder;

            //// SNMP Function Implementation Vars
            string radarDefinitionString = "RUNTIME_LICENSE_PLACEHOLDER";

            using var snmpmgr1 = new Snmpmgr(radarDefinitionString);

            // The handlers are attached before Discover and SendGetNextRequest, so events raised
            // during either call reach them.
            snmpmgr1.OnResponse += snmpmgr1_OnResponse;
            snmpmgr1.OnBadPacket += snmpmgr1_OnBadPacket;

            string dataset = binder.RDataset;
            string varName = binder.RVarName;
            string ipaddress = binder.RIPAddress;
            string communityc = binder.Community;

            Log(R.ActivityRunningGetNext, ipaddress, varName);
            Log(R.WaitingResponse);

            int timeout = binder.RTimeOutAfter;

            // The timeout is converted to seconds. Any unit other than Minutes or Hours is taken as
            // seconds, so 2 with Minutes gives 120.
            if (binder.TimeOutMeasure == Measure.Minutes)
            {
                timeout = timeout * 60;
            }

            if (binder.TimeOutMeasure == Measure.Hours)
            {
                timeout = timeout * 60 * 60;
            }

            // The broadcast delay is converted the same way as the timeout. In this method it is
            // used only for the check against the timeout below.
            int broadcastdelay = binder.RBroadCastDelay;

            if (binder.BroadcastMeasure == Measure.Minutes)
            {
                broadcastdelay = broadcastdelay * 60;
            }

            if (binder.BroadcastMeasure == Measure.Hours)
            {
                broadcastdelay = broadcastdelay * 60 * 60;
            }

            int remortport = binder.RRemortPort;

            // Both values are in seconds at this point. For example, a broadcast delay of 2
            // Minutes (120) against a timeout of 90 Seconds throws.
            if (broadcastdelay > timeout)
            {
                throw new ActivityException(
                    SNMPError.SnmpGeneralError,
                    R.NotGraterValue);
            }

            DataSet newDS;

            // A row is built only when a dataset name is given. Otherwise newDS stays null, and
            // both the row insert and CreateDataset are skipped.
            if (!String.IsNullOrEmpty(dataset))
            {
                newDS = new DataSet(
                    "IP", "ErrorCode", "Name", "Value", "HexString", "Syntax");
            }
            else
            {
                newDS = null;
            }

            ////     SNMPGETNEXT Function Implementation Details Start

            try
            {
                // A failure while setting the host is reported as HostNotFound, and the original
                // exception is not passed on.
                snmpmgr1.RemoteHost = ipaddress;
            }
            catch (Exception ex)
            {
                throw new ActivityException(
                    SNMPError.HostNotFound,
                    R.SNMPErrorGen,
                    R.hostnotFound);
            }

            Progress = 30;

            try
            {
                snmpmgr1.RemotePort = remortport;
            }
            catch (Exception ex)
            {
                // A rejected port value is reported as SocketError.
                throw new ActivityException(
                    SNMPError.SocketError,
                    R.SNMPErrorGen,
                    R.SocketError);
            }

            // This is the request timeout in seconds. For V3 with authentication discovery runs
            // under the discovery timeout, and this one is set again before the get-next.
            snmpmgr1.Timeout = timeout;

            Progress = 45;

            // Only V1 and V2c set the community string. Any VersionType other than the three
            // checked here leaves the manager's version and credentials at their defaults.
            if (binder.VersionType == BelveNex.Plugins.SNMP.Actions.VersionType.SNMPV1)
            {
                snmpmgr1.Community = communityc;
                snmpmgr1.SNMPVersion = SnmpmgrSNMPVersions.snmpverV1;
            }

            if (binder.VersionType == BelveNex.Plugins.SNMP.Actions.VersionType.SNMPV2C)
            {
                snmpmgr1.Community = communityc;
                snmpmgr1.SNMPVersion = SnmpmgrSNMPVersions.snmpverV2c;
            }

            if (binder.VersionType == VersionType.SNMPV3)
            {
                snmpmgr1.SNMPVersion = SnmpmgrSNMPVersions.snmpverV3;
                snmpmgr1.User = binder.AuthUserName;
                // With AuthenticationProtocol.None, V3 sends with only the user name, with no
                // privacy settings and no discovery.
                if (binder.AuthenticationProtocol != AuthenticationProtocol.None)
                {
                    // Any protocol other than None and MD5 selects HMAC-SHA-96.
                    if (binder.AuthenticationProtocol == AuthenticationProtocol.MD5)
                    {
                        snmpmgr1.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACMD596;
                    }
                    else
                    {
                        snmpmgr1.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACSHA96;
                    }

                    snmpmgr1.AuthenticationPassword = binder.AuthPassword;

                    // Incase for privacy algorithm selected 
                    if (binder.PrivacyAlgorithmType != PrivacyAlgorithm.None)
                    {
                        // The algorithm is set only for AESCFB128, DES and R3DES.
                        // EncryptionPassword is set for any value other than None. Privacy is
                        // configured only inside the authentication branch.
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.AESCFB128)
                        {
                            snmpmgr1.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraAES;
                        }

                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.DES)
                        {
                            snmpmgr1.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraDES;
                        }

                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.R3DES)
                        {
                            snmpmgr1.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encra3DES;
                        }

                        snmpmgr1.EncryptionPassword = binder.PrivacyPassword;
                    }

                    // The discovery timeout is converted to seconds like the others, so 1 Hours
                    // gives 3600.
                    int discoveryTimeout = binder.RDiscoveryTimeout;

                    if (binder.DiscoveryMeasure == Measure.Minutes)
                    {
                        discoveryTimeout = discoveryTimeout * 60;
                    }

                    if (binder.DiscoveryMeasure == Measure.Hours)
                    {
                        discoveryTimeout = discoveryTimeout * 60 * 60;
                    }

                    // Discovery reuses the same Timeout property, so the request timeout is set
                    // again after it.
                    snmpmgr1.Timeout = discoveryTimeout;
                    // The message is read into a local before the try so the lambda below can use
                    // it.
                    var discoverError = R.SNMPDiscoverError;
                    try
                    {
                        // The V3 engine discovery runs only when an authentication protocol is
                        // chosen. With V3 and no authentication, the user is set above and no
                        // discovery takes place here.
                        snmpmgr1.Discover();
                    }
                    catch (AmAbortException)
                    {
                        // An abort during discovery is reported as a connection error, and any
                        // other failure as a discovery error. Both are passed to Muffle as
                        // throwing lambdas, so whether the step stops here depends on Muffle.
                        Muffle(
                            () =>
                            {
                                throw new ActivityException(
                                    SNMPError.SnmpGeneralError, R.ConnectionError);
                            });
                    }
                    catch (Exception ex)
                    {
                        Muffle(() => { throw new ActivityException(SNMPError.SummationError, R.SNMPErrorGen, discoverError); });
                    }
                    // The request timeout is restored, so a discovery timeout of 60 does not limit
                    // the get-next request.
                    snmpmgr1.Timeout = timeout;
                }
            }

            try
            {
                string firstChar = varName.Substring(0, 1);
                double r;
                bool result = Double.TryParse(firstChar, out r);
                if (result == false)
                {
                    var agent = new SNMPAgent();
                    varName = agent.GetStringDescription(varName);
                }
            }
            catch (Exception ex)
            {
                // An empty or null varName makes Substring throw. That case, like a failed
                // conversion, is reported as NoSuchname through Muffle.
                Muffle(() => { throw new ActivityException(SNMPError.SnmpGeneralError, R.NoSuchname); });
            }

            // Clearing the list first leaves exactly one object, so Objects[0] below refers to
            // this variable.
            snmpmgr1.Objects.Clear();
            snmpmgr1.Objects.Add(new SNMPObject(varName));
            Progress = 60;

            try
            {
                // An abort is reported as a connection error. Any other failure uses ErrorStatus,
                // which still holds R.NoResponse unless OnResponse has set a status message.
                snmpmgr1.SendGetNextRequest();
            }
            catch (AmAbortException)
            {
                Muffle(
                    () =>
                    {
                        throw new ActivityException(
                            SNMPError.SnmpGeneralError, R.ConnectionError);
                    });
            }
            catch (Exception)
            {
                Muffle(() => { throw new ActivityException(SNMPError.SnmpGeneralError, ErrorStatus); });
             
            }

            // The result fields below are read only after this call returns.
            PumpMessages();

            Progress = 80;
            string hexString = string.Empty;
            string outputValue = snmpmgr1.Objects[0].Value;
            string typeString = snmpmgr1.Objects[0].TypeString;
            string outputName = snmpmgr1.Objects[0].Oid;
            // The ErrorIndex, not the error status, fills the ErrorCode column.
            string errorIndex = snmpmgr1.ErrorIndex.ToString();
            var agent1 = new SNMPAgent();

            // Condition check to validate the octet string oid type
            if (typeString.Equals("octetstring", StringComparison.InvariantCultureIgnoreCase))
            {
                // The raw bytes are shown as uppercase hex without separators. For example, bytes
                // 0x48 and 0x65 become "48-65" and then "4865". For other types, hexString stays
                // empty.
                byte[] HexOutput = snmpmgr1.Objects[0].ValueB;
                hexString = BitConverter.ToString(HexOutput, 0);
                hexString = hexString.Replace("-", String.Empty);
            }

            // Condition check to convert value in timeticks
            if (typeString.Equals("TimeTicks"))
            {
                // Unlike the octetstring check, which ignores case, this match and the ObjectId
                // match are exact and case-sensitive.
                if (binder.TimetickValues)
                {
                    outputValue = agent1.GetTime(outputValue);
                }
            }

            // Condition check to convert value in string description
            if (typeString.Equals("ObjectId"))
            {
                if (binder.StringNotationOID)
                {
                    outputValue = agent1.GetStringDescription(outputValue);
                }
            }

            // Condition check to convert name in string notation
            if (binder.StringNotationOID)
            {
                // The name is converted whenever StringNotationOID is set, whatever the value's
                // type.
                outputName = agent1.GetStringDescription(outputName);
            }

            if (newDS != null)
            {
                // The argument order matches the column order given when newDS was built: IP,
                // ErrorCode, Name, Value, HexString, Syntax.
                newDS.Rows.Add(newDS.CreateRow(ipaddress, errorIndex, outputName, outputValue, hexString, typeString));
            }

            // Create dataset
            if (!String.IsNullOrEmpty(dataset))
            {
                // This runs only when dataset is non-empty, which is the same case in which newDS
                // was created.
                CreateDataset(dataset, newDS);
            }

            // The using declaration also disposes it when an exception ends the step earlier.
            snmpmgr1.Dispose();

            ////     SNMPGETNEXT Function Implementation Details End

            Progress = 90;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Response event of the SNMP manager
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void snmpmgr1_OnResponse(object sender, SnmpmgrResponseEventArgs e)
        {
            // Maps the SNMP error status code to a resource message stored in ErrorStatus, so
            // ExecuteStep can report it later.
            switch (e.ErrorStatus)
            {
                // Status 0 means no error and leaves ErrorStatus unchanged.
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

            // Any nonzero status is reported, including codes above 18. An unmatched code carries
            // whatever message ErrorStatus already held, which is R.NoResponse when none was set
            // before.
            if (e.ErrorStatus != 0)
            {
                Muffle(() => { throw new ActivityException(SNMPError.SummationError, ErrorStatus); });
            }
        }

        /// <summary>
        /// Event of bad packet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void snmpmgr1_OnBadPacket(object sender, SnmpmgrBadPacketEventArgs e)
        {
            // The library's description of the malformed packet becomes the message, with
            // SummationError as the code.
            Muffle(() =>
            {
                throw new ActivityException(SNMPError.SummationError, e.ErrorDescription);
            });
        }

        #endregion
    }
}
