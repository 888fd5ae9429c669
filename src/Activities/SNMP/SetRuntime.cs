/*
 * Sends one SNMP set request. The target, credentials, timeouts and value come from the step's
 * SetBinder and are applied to an IPWorks Snmpmgr. Version 3 with authentication runs a discovery
 * first. If a dataset name is given, one row describing the returned object is stored. The
 * response and bad-packet handlers are attached before any traffic, so an error status reported
 * during the exchange is written into the ErrorStatus field, which the send's catch then uses as
 * its message. Progress advances to 30, 60, 80 and 90 as the stages complete.
 */
using System;
using System.Windows.Forms;
using BelveNex.Plugins.Runtime;
using BelveNex.Plugins.SNMP.Activities.SNMP;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Activities;
using BelveNex.Resources.Plugins;
using BelveNex.Resources.Plugins.SNMP;
using nsoftware.IPWorksSSNMP;
using Snmpmgr = nsoftware.IPWorksSSNMP.Snmpmgr;
using S = BelveNex.Plugins.SNMP.Actions.SNMPError;
using BelveNex.Plugins.Types;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using System.Text;


namespace BelveNex.Plugins.SNMP.Runtime.Activities.SNMP
{
    /// <summary>
    /// Ties this runtime to SetActivity, so steps of that activity are executed by ExecuteStep
    /// below.
    /// </summary>
    [ActivityRuntime(Executes = typeof(SetActivity))]
    public class SetRuntime : ActivityRuntime
    {

        /// <summary>
        /// Starts as the no-response text, so a send that fails before any response reaches the
        /// handler reports that text; the response handler overwrites it with the text for the
        /// agent's error status.
        /// </summary>
        public string ErrorStatus = R.NoResponse;

        /// <summary>
        /// The order of steps matters: handlers first, then host, port, timeout and version, then
        /// discovery, then the single object, then the send, and only then the results are read
        /// back.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {


            var binder = (SetBinder)args.Binder;
            string LIC = "YOUR_IPWORKS_SNMP_RUNTIME_LICENSE";
            using var snmpmgr = new Snmpmgr(LIC);

            // Attached before Discover and SendSetRequest so that responses and bad packets from
            // either exchange reach the handlers.
            snmpmgr.OnResponse += snmpmgr1_OnResponse;
            snmpmgr.OnBadPacket += snmpmgr1_OnBadPacket;

            var dataset = binder.Dataset;
            var oidvalues = binder.RVarName;
            var ip = binder.RIPAddress;
            var comunity = binder.Community;
            var varvalue = binder.VariableValue;

            Log(R.ActivityRunningSet, ip, oidvalues);
            Log(R.WaitingResponse);

            // A minutes value is multiplied by 60 and an hours value by 3600, so 2 minutes becomes
            // 120 and 1 hour becomes 3600; any other measure is used unchanged.
            var timeoutAfter = binder.RTimeOutAfter;

            if (binder.TimeOutMeasure == Measure.Minutes)
                timeoutAfter = (timeoutAfter * 60);

            if (binder.TimeOutMeasure == Measure.Hours)
                timeoutAfter = (timeoutAfter * 60 * 60);

            var broadcast = binder.RBroadCastDelay;

            if (binder.BroadcastMeasure == Measure.Minutes)
                broadcast = (broadcast * 60);

            if (binder.BroadcastMeasure == Measure.Hours)
                broadcast = (broadcast * 60 * 60);

            var remoteport = binder.RRemortPort;
            // Both values have been converted by the same rule, so a broadcast delay of 120
            // against a timeout of 90 stops the step here; equal values pass.
            if (broadcast > timeoutAfter)
            {
                throw new ActivityException(S.SocketError, R.NotGraterValue);
            }
            DataSet ds;

            // The five-column table exists only when a dataset name is set; ds stays null
            // otherwise, and every later use of it sits behind the same check.
            if (!string.IsNullOrEmpty(dataset))
            {
                ds = new DataSet("IP", "ErrorCode", "Name", "Value", "Syntax");
            }
            else
            {
                ds = null;
            }

            try
            {
                // If the component rejects the host value, the step fails with a NetworkError and
                // host-not-found text.
                snmpmgr.RemoteHost = ip;
            }
            catch (Exception ex)
            {
                throw new ActivityException(S.NetworkError, R.hostnotFound);
            }

            Progress = 30;

            try
            {
                snmpmgr.RemotePort = remoteport;
            }
            catch (Exception ex)
            {
                throw new ActivityException(S.GeneralError, R.SocketError);
            }

            // This is the step timeout. For version 3 with authentication it is replaced during
            // discovery and restored afterwards.
            snmpmgr.Timeout = timeoutAfter;

            // Versions 1 and 2c authenticate with the community string only; version 3 sets a user
            // name instead and leaves Community untouched. A VersionType matching none of the
            // three leaves the component's own version setting.
            if (binder.VersionType == VersionType.SNMPV1)
            {
                snmpmgr.Community = comunity;
                snmpmgr.SNMPVersion = SnmpmgrSNMPVersions.snmpverV1;

            }


            if (binder.VersionType == VersionType.SNMPV2C)
            {
                snmpmgr.Community = comunity;
                snmpmgr.SNMPVersion = SnmpmgrSNMPVersions.snmpverV2c;
            }

            if (binder.VersionType == VersionType.SNMPV3)
            {
                snmpmgr.SNMPVersion = SnmpmgrSNMPVersions.snmpverV3;
                snmpmgr.User = binder.AuthUserName;

                // With version 3 and no authentication, Discover is never called. The request
                // goes out with the step timeout either way.
                if (binder.AuthenticationProtocol != AuthenticationProtocol.None)
                {
                    // MD5 maps to HMAC-MD5-96 and SHA1 to HMAC-SHA-96; any other value keeps the
                    // component's default protocol while the password is still applied.
                    if (binder.AuthenticationProtocol == AuthenticationProtocol.MD5)
                    {
                        snmpmgr.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACMD596;
                    }
                    if (binder.AuthenticationProtocol == AuthenticationProtocol.SHA1)
                    {
                        snmpmgr.AuthenticationProtocol = SnmpmgrAuthenticationProtocols.authpHMACSHA96;
                    }
                    snmpmgr.AuthenticationPassword = binder.AuthPassword;


                    // Privacy is nested inside the authentication block, so it is only configured
                    // when authentication is on. AESCFB128 maps to AES, DES to DES and Ide to
                    // IDEA.
                    if (binder.PrivacyAlgorithmType != PrivacyAlgorithm.None)
                    {
                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.AESCFB128)
                            snmpmgr.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraAES;

                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.DES)
                            snmpmgr.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraDES;

                        if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.Ide)
                            snmpmgr.EncryptionAlgorithm = SnmpmgrEncryptionAlgorithms.encraIDEA;

                        snmpmgr.EncryptionPassword = binder.PrivacyPassword;
                    }

                    // Converted with the same rule as the step timeout, using the discovery
                    // measure, so 3 minutes becomes 180.
                    var discoveryTimeout = binder.RDiscoveryTimeout;

                    if (binder.DiscoveryMeasure == Measure.Minutes)
                    {
                        discoveryTimeout = (discoveryTimeout * 60);
                    }
                    if (binder.DiscoveryMeasure == Measure.Hours)
                    {
                        discoveryTimeout = (discoveryTimeout * 60 * 60);
                    }

                    // Discovery runs with the discovery timeout; the step timeout is set again
                    // after it for the set request.
                    snmpmgr.Timeout = discoveryTimeout;

                    var discoverError = R.SNMPDiscoverError;
                    try
                    {
                        // An AmAbortException is reported as a connection error; any other failure
                        // is reported with the overall SNMP error and the discovery error text.
                        // Both are raised inside Muffle.
                        snmpmgr.Discover();
                    }
                    catch (AmAbortException ex)
                    {
                        Muffle(() =>
                        {
                            throw new ActivityException(S.SocketError, R.ConnectionError);
                        });
                    }
                    catch (Exception ex)
                    {
                        Muffle(() =>
                        {
                            throw new ActivityException(S.SNMPOverallError, R.SNMPErrorGen, discoverError);
                        });
                    }
                    snmpmgr.Timeout = timeoutAfter;


                }


            }

            try
            {
                // Only the first character decides. "1.3.6.1.2.1.1.5.0" starts with "1", parses as
                // a number and is sent as it is, while "sysName" starts with "s" and is passed to
                // SNMPAgent.GetStringDescription. An empty OID makes Substring throw, which ends
                // in the NoSuchname catch.
                var firstcharater = oidvalues.Substring(0, 1);
                double number;

                var isnumber = (double.TryParse(firstcharater, out number));

                if (isnumber == false)
                {
                    var agent = new SNMPAgent();
                    oidvalues = agent.GetStringDescription(oidvalues);
                }
            }
            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(S.SocketError, R.NoSuchname);
                });

            }

            // Cleared so that the request carries exactly the one object added below.
            snmpmgr.Objects.Clear();
            Progress = 60;
            // Whatever syntax is chosen, the payload is the UTF-8 bytes of the entered text; the
            // syntax only sets the object's type tag. For example, "42" becomes the two bytes 0x34
            // 0x32.
            var value = Encoding.UTF8.GetBytes(varvalue);
            try
            {

                // A syntax value not listed here adds no object.
                switch (binder.VariableSyntax)
                {

                    case VariableSyntax.Integer32:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otInteger));
                        break;
                    case VariableSyntax.OctetString:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otOctetString));
                        break;
                    case VariableSyntax.Counter32://65
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otCounter32));
                        break;
                    case VariableSyntax.Counter64://70
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otCounter64));
                        break;
                    case VariableSyntax.Gauge32:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otGauge32));
                        break;
                    case VariableSyntax.IPAddress:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otIPAddress));
                        break;
                    case VariableSyntax.Null:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otNull));
                        break;
                    case VariableSyntax.NumericOID:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otObjectID));
                        break;
                    case VariableSyntax.Opaque:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otOpaque));
                        break;
                    case VariableSyntax.TimeTicks:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otTimeTicks));
                        break;
                    case VariableSyntax.UnsignedInteger32:
                        snmpmgr.Objects.Add(new SNMPObject(oidvalues, value, SNMPObjectTypes.otUnsignedInteger32));
                        break;
                }
            }

            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(S.NoSuchName, R.NoSuchname);
                });

            }

            try
            {
                // The send runs through ThreadExecution.Execute with this runtime. An abort is
                // rethrown unchanged so cancellation reaches the caller, while any other failure
                // is reported with ErrorStatus, holding either the default no-response text or the
                // text set by the response handler.
                ThreadExecution.Execute(() => snmpmgr.SendSetRequest(), this);
            }
            catch (AmAbortException ex)
            {
                throw;
            }

            catch (Exception ex)
            {
                Muffle(() =>
                {
                    throw new ActivityException(S.SocketError, ErrorStatus);
                });

            }
            PumpMessages();
            Progress = 80;
            // The results are read from the first entry of Objects after the exchange; ErrorIndex
            // is stored as text in the ErrorCode column.
            var setvalue = snmpmgr.Objects[0].Value;
            var settype = snmpmgr.Objects[0].TypeString;
            var setname = snmpmgr.Objects[0].Oid;
            var seterror = snmpmgr.ErrorIndex.ToString();

            if (!string.IsNullOrEmpty(dataset))
            {
                // One row in column order: target address, error index, OID, returned value and
                // its type string.
                ds.Rows.Add(ds.CreateRow(ip, seterror, setname, setvalue, settype));

            }

            if (!string.IsNullOrEmpty(dataset))
            {
                // Hands the filled table to CreateDataset under the name from the binder.
                CreateDataset(dataset, ds);
            }
            // Disposed after the table has been handed to CreateDataset; the using declaration
            // also disposes it when an exception ends the step earlier.
            snmpmgr.Dispose();
            Progress = 90;

        }


        /// <summary>
        /// Maps SNMP error-status codes to resource texts, for example 2 to NoSuchname. Status 0
        /// leaves ErrorStatus unchanged. A code above 18 matches no case, so the previous text
        /// stays but the check below still raises.
        /// </summary>
        private void snmpmgr1_OnResponse(object sender, SnmpmgrResponseEventArgs e)
        {
            switch (e.ErrorStatus)
            {
                case 0: break;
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

            // Any nonzero status raises an overall SNMP error carrying the text chosen above,
            // inside Muffle.
            if (e.ErrorStatus != 0)
            {
                Muffle(() =>
                {
                    throw new ActivityException(S.SNMPOverallError, ErrorStatus);
                });
            }
        }

        /// <summary>
        /// Every bad packet raises an overall SNMP error carrying the component's own description,
        /// inside Muffle.
        /// </summary>
        private void snmpmgr1_OnBadPacket(object sender, SnmpmgrBadPacketEventArgs e)
        {
            Muffle(() =>
            {
                throw new ActivityException(S.SNMPOverallError, e.ErrorDescription);
            });

        }

    }
}
