/*
 * Sends one SNMP trap for SendTrapActivity, using the settings in a SendTrapBinder. ExecuteStep
 * first reads the binder and evaluates the user's variable bindings. It then works out the uptime
 * value, resolves the enterprise name and picks a trap identifier for the generic type and SNMP
 * version. Next it fills an Snmpagent with header and user bindings, sets the enterprise, port and
 * either a community or v3 credentials, and sends the trap, while an Snmpmgr only holds the host,
 * port and community. GetUptime gives the default uptime by asking WMI for the local boot time,
 * and failures surface as ActivityException, some thrown directly and some passed through Muffle.
 */
using System;
using System.Management;
using System.Collections.Generic;
using BelveNex.Plugins.SNMP.Activities.SNMP;
using BelveNex.Plugins.SNMP.Actions;
using BelveNex.Plugins.SNMP.Binders.SNMP;
using BelveNex.Plugins.Runtime;
using nsoftware.IPWorksSSNMP;
using BelveNex.Resources.Plugins.SNMP;

namespace BelveNex.Plugins.SNMP.Runtime.Activities.SNMP
{
    /// <summary>
    /// Registers this class as the runtime for SendTrapActivity; all of its work happens in a
    /// single ExecuteStep call.
    /// </summary>
    [ActivityRuntime(Executes = typeof(SendTrapActivity))]
    public class SendTrapRuntime : ActivityRuntime
    {
        /// <summary>
        /// Works in a fixed order: gather inputs, compute the uptime, set host and port, apply
        /// version settings, build bindings, then send and release both components. Later steps
        /// read locals set by earlier ones (timeStamp, varName, sendType and the credential
        /// strings), so moving a step can leave one of them unset.
        /// </summary>
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (SendTrapBinder)args.Binder;
            var license = "YOUR_IPWORKS_RUNTIME_LICENSE";
            // The manager only receives RemoteHost, RemotePort and, for v1 and v2c, Community; the
            // trap itself is sent by the agent created further down.
            using var mgr = new Snmpmgr(license);
            string varName = binder.RVarName;
            string remoteHost = binder.RIPAddress;
            string community = binder.Community;
            List<string> oids = new List<string>();
            List<string> values = new List<string>();
            List<VariableSyntax> syntaxes = new List<VariableSyntax>();
            // Builds three parallel lists with one entry per parameter: names and values pass
            // through Evaluate, and the syntax is copied as is. An empty ParamBinder leaves all
            // three lists empty, so no user bindings are added later.
            foreach (ParametersBinder parameter in binder.ParamBinder)
            {
                oids.Add(Evaluate(parameter.VariableNames));
                values.Add(Evaluate(parameter.VariableValues));
                syntaxes.Add(parameter.Syntax);
            }
            Log(R.ActivityRunningSendTrap, binder.GenericType.ToString(), remoteHost, varName);
            // Stays 0 until either the custom branch or the system-uptime branch below sets it.
            long timeStamp = 0;
            // The same port is set on the manager and is later passed to the agent as TrapPort.
            int remortPort = binder.RRemortPort;
            // TimeTicks count hundredths of a second, so the custom value is scaled to that unit.
            // For example, 5 minutes becomes 5 * 60 * 100 = 30000. The product is a long, so it
            // does not overflow past 248 days as an int would.
            if (binder.CutomTimeStamp)
            {
                timeStamp = binder.RTimeStamp;
                // A TimeOutMeasure other than Seconds, Minutes or Hours leaves RTimeStamp
                // unscaled, so it is used as hundredths of a second directly.
                if (binder.TimeOutMeasure == Measure.Seconds)
                {
                    timeStamp = timeStamp * 100;
                }
                if (binder.TimeOutMeasure == Measure.Minutes)
                {
                    timeStamp = ((timeStamp * 60) * 100);
                }
                if (binder.TimeOutMeasure == Measure.Hours)
                {
                    timeStamp = (((timeStamp * 60) * 60) * 100);
                }
            }
            try
            {
                // Any exception from setting RemoteHost becomes a NetworkError with
                // R.hostnotFound, and the original exception is dropped.
                mgr.RemoteHost = remoteHost;
            }
            catch (Exception ex)
            {
                throw new ActivityException(SNMPError.NetworkError, R.hostnotFound);
            }
            // Progress moves to 30 only once the host has been accepted.
            Progress = 30;
            try
            {
                // A failure when setting the port is reported as a SocketError, again without the
                // original exception.
                mgr.RemotePort = remortPort;
            }
            catch (Exception ex)
            {
                throw new ActivityException(SNMPError.SocketError, R.SocketError);
            }
            // The agent uses the same license string and is the component that holds the bindings
            // and sends the trap.
            using var agent = new Snmpagent(license);
            // For v1 and v2c the only differences are the agent's SNMPVersion and the community
            // given to the manager; the agent gets the community later through TrapCommunity.
            if (binder.VersionType == VersionType.SNMPV1)
            {
                agent.SNMPVersion = SnmpagentSNMPVersions.snmpverV1;
                mgr.Community = community;
            }
            if (binder.VersionType == VersionType.SNMPV2C)
            {
                agent.SNMPVersion = SnmpagentSNMPVersions.snmpverV2c;
                mgr.Community = community;
            }
            // These credential defaults stay as empty strings and zero codes unless the v3 branch
            // fills them; only the v3 send path reads them.
            var userName = string.Empty;
            var passwordVal = string.Empty;
            var privacyPasswordVal = string.Empty;
            int authProtocol = 0;
            int privProtocol = 0;
            if (binder.VersionType == VersionType.SNMPV3)
            {
                
                agent.SNMPVersion = SnmpagentSNMPVersions.snmpverV3;
                // Both passwords are taken only when a user name is present, so a privacy password
                // without a user name is ignored and userName stays empty.
                if (!string.IsNullOrEmpty(binder.AuthUserName))
                {
                    userName = binder.AuthUserName;
                    passwordVal = binder.AuthPassword;
                    if (!string.IsNullOrEmpty(binder.PrivacyPassword))
                    {
                        privacyPasswordVal = binder.PrivacyPassword;
                    }
                }
                // authProtocol and privProtocol are the protocol codes passed to SendSecureTrap.
                // They stay 0 when the enum matches none of the listed values.
                if (binder.AuthenticationProtocol == AuthenticationProtocol.MD5)
                {
                    authProtocol = 1;
                }
                if (binder.AuthenticationProtocol == AuthenticationProtocol.SHA1)
                {
                    authProtocol = 2;
                }
                // The authentication and privacy settings are checked separately, so any
                // authentication code can be paired with any privacy code.
                if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.None)
                {
                    privProtocol = 1;
                }
                if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.AESCFB128)
                {
                    privProtocol = 2;
                }
                if (binder.PrivacyAlgorithmType == PrivacyAlgorithm.DES)
                {
                    privProtocol = 3;
                }
            }
            if (!binder.CutomTimeStamp)
            {
                try
                {
                    // With no custom value the system uptime is used. For example, a TotalSeconds
                    // of 3600.4 is rounded by Convert.ToInt32 to 3600 and then scaled to 360000
                    // hundredths. If GetUptime throws, or Convert.ToInt32 overflows, timeStamp
                    // stays 0 and SysUpTime is set to 0.
                    timeStamp = Convert.ToInt32(this.GetUptime().TotalSeconds);
                    timeStamp *= 100;
                    agent.SysUpTime = timeStamp;
                }
                catch(Exception ex)
                {
                    agent.SysUpTime = 0;
                }
            }
            else
            {
                // The custom value has already been scaled to hundredths above.
                agent.SysUpTime = timeStamp;
            }

            try
            {
                // If the first character parses as a number, varName is kept as given (for example
                // "1.2.3"). Otherwise, as with a name like "myEnterprise", the result of
                // GetStringDescription replaces it. An empty or null varName throws here and is
                // passed to Muffle with R.NoSuchname.
                var firstChar = varName.Substring(0, 1);
                double tempDouble;
                var result = double.TryParse(firstChar, out tempDouble);
                if (!result)
                {
                    var sNMPAgent = new SNMPAgent();
                    varName = sNMPAgent.GetStringDescription(varName);
                }
            }
            catch(Exception ex)
            {
                Muffle(() => { throw new ActivityException(SNMPError.Notraphost, R.NoSuchname); });
            }
            // This identifier is handed to SendTrap or SendSecureTrap; it stays empty if
            // GenericType matches no case below.
            var sendType = string.Empty;
            try
            {
                // For v1, sendType is the generic trap number "0" to "5", or "6." plus the
                // specific number. For v2c and v3 it is a dotted OID, and two header bindings are
                // added before any user binding: a TimeTicks binding holding timeStamp as text and
                // an ObjectID binding holding sendType.
                switch (binder.GenericType)
                {
                    case GenericType.ColdStart:
                        if (binder.VersionType == VersionType.SNMPV1)
                        {
                            sendType = "0";
                        }
                        if ((binder.VersionType == VersionType.SNMPV2C) || (binder.VersionType == VersionType.SNMPV3))
                        {
                            sendType = "1.3.6.1.6.3.1.1.5.1";
                            agent.Objects.Add(new SNMPObject("1.3.6.1.2.1.1.3.0", System.Text.Encoding.UTF8.GetBytes(timeStamp.ToString()), SNMPObjectTypes.otTimeTicks));
                            agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.1.0", System.Text.Encoding.UTF8.GetBytes(sendType), SNMPObjectTypes.otObjectID));
                        }
                        break;

                    case GenericType.WarmStart:
                        if (binder.VersionType == VersionType.SNMPV1)
                        {
                            sendType = "1";
                        }
                        if ((binder.VersionType == VersionType.SNMPV2C) || (binder.VersionType == VersionType.SNMPV3))
                        {
                            sendType = "1.3.6.1.6.3.1.1.5.2";
                            agent.Objects.Add(new SNMPObject("1.3.6.1.2.1.1.3.0", System.Text.Encoding.UTF8.GetBytes(timeStamp.ToString()), SNMPObjectTypes.otTimeTicks));
                            agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.1.0", System.Text.Encoding.UTF8.GetBytes(sendType), SNMPObjectTypes.otObjectID));
                        }
                        break;

                    case GenericType.LinkDown:
                        if (binder.VersionType == VersionType.SNMPV1)
                        {
                            sendType = "2";
                        }
                        if ((binder.VersionType == VersionType.SNMPV2C) || (binder.VersionType == VersionType.SNMPV3))
                        {
                            sendType = "1.3.6.1.6.3.1.1.5.3";
                            agent.Objects.Add(new SNMPObject("1.3.6.1.2.1.1.3.0", System.Text.Encoding.UTF8.GetBytes(timeStamp.ToString()), SNMPObjectTypes.otTimeTicks));
                            agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.1.0", System.Text.Encoding.UTF8.GetBytes(sendType), SNMPObjectTypes.otObjectID));
                        }
                        break;

                    case GenericType.LinkUp:
                        if (binder.VersionType == VersionType.SNMPV1)
                        {
                            sendType = "3";
                        }
                        if ((binder.VersionType == VersionType.SNMPV2C) || (binder.VersionType == VersionType.SNMPV3))
                        {
                            sendType = "1.3.6.1.6.3.1.1.5.4";
                            agent.Objects.Add(new SNMPObject("1.3.6.1.2.1.1.3.0", System.Text.Encoding.UTF8.GetBytes(timeStamp.ToString()), SNMPObjectTypes.otTimeTicks));
                            agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.1.0", System.Text.Encoding.UTF8.GetBytes(sendType), SNMPObjectTypes.otObjectID));
                        }
                        break;

                    case GenericType.AuthenticationFailure:
                        if (binder.VersionType == VersionType.SNMPV1)
                        {
                            sendType = "4";
                        }
                        if ((binder.VersionType == VersionType.SNMPV2C) || (binder.VersionType == VersionType.SNMPV3))
                        {
                            sendType = "1.3.6.1.6.3.1.1.5.5";
                            agent.Objects.Add(new SNMPObject("1.3.6.1.2.1.1.3.0", System.Text.Encoding.UTF8.GetBytes(timeStamp.ToString()), SNMPObjectTypes.otTimeTicks));
                            agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.1.0", System.Text.Encoding.UTF8.GetBytes(sendType), SNMPObjectTypes.otObjectID));
                        }
                        break;

                    case GenericType.EGPNeighborLoss:
                        if (binder.VersionType == VersionType.SNMPV1)
                        {
                            sendType = "5";
                        }
                        if ((binder.VersionType == VersionType.SNMPV2C) || (binder.VersionType == VersionType.SNMPV3))
                        {
                            sendType = "1.3.6.1.6.3.1.1.5.6";
                            agent.Objects.Add(new SNMPObject("1.3.6.1.2.1.1.3.0", System.Text.Encoding.UTF8.GetBytes(timeStamp.ToString()), SNMPObjectTypes.otTimeTicks));
                            agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.1.0", System.Text.Encoding.UTF8.GetBytes(sendType), SNMPObjectTypes.otObjectID));
                        }
                        break;

                    case GenericType.EnterpriseSpecific:
                        if (binder.VersionType == VersionType.SNMPV1)
                        {
                            sendType = "6." + binder.TrapSpecificNo;
                        }
                        if ((binder.VersionType == VersionType.SNMPV2C) || (binder.VersionType == VersionType.SNMPV3))
                        {
                            sendType =varName+ "."+ binder.TrapSpecificNo;
                            agent.Objects.Add(new SNMPObject("1.3.6.1.2.1.1.3.0", System.Text.Encoding.UTF8.GetBytes(timeStamp.ToString()), SNMPObjectTypes.otTimeTicks));
                            agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.1.0", System.Text.Encoding.UTF8.GetBytes(sendType), SNMPObjectTypes.otObjectID));
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                // Any exception while choosing sendType or adding the header bindings is passed to
                // Muffle with R.NoSuchname.
                Muffle(() => { throw new ActivityException(SNMPError.SendTrapApp, R.NoSuchname); });
            }
            // User bindings are added after the trap header varbinds so that the header stays
            // first. The oids, values and syntaxes lists were filled together, so index i lines up
            // across all three.
            for (int i = 0; i < values.Count; i++)
            {
                // Every value is added as the UTF-8 bytes of its text whatever the syntax, so an
                // Integer32 value "42" is passed as the bytes of '4' and '2'. A syntax with no
                // matching case is skipped without an error.
                switch (syntaxes[i])
                {
                   
                    case VariableSyntax.Integer32:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otInteger));
                        break;

                    case VariableSyntax.OctetString:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otOctetString));
                        break;

                    case VariableSyntax.Counter32:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otCounter32));
                        break;

                    case VariableSyntax.Counter64:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otCounter64));
                        break;

                    case VariableSyntax.Gauge32:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otGauge32));
                        break;

                    case VariableSyntax.IPAddress:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otIPAddress));
                        break;

                    case VariableSyntax.Null:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otNull));
                        break;

                    case VariableSyntax.NumericOID:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otObjectID));
                        break;

                    case VariableSyntax.Opaque:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otOpaque));
                        break;

                    case VariableSyntax.TimeTicks:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otTimeTicks));
                        break;

                    case VariableSyntax.UnsignedInteger32:
                        agent.Objects.Add(new SNMPObject(oids[i], System.Text.Encoding.UTF8.GetBytes(values[i]), SNMPObjectTypes.otUnsignedInteger32));
                        break;
                }
            }
            try
            {
                // The agent is made active before the trap settings are applied and the send is
                // made. TrapEnterprise receives varName as resolved above.
                agent.AcceptData = true;
                agent.Active = true;
                agent.Config("TrapEnterprise=" + varName);
                agent.Config("TrapPort=" + remortPort);
            
                // Only one of the three version branches can match; if VersionType is none of
                // them, no trap is sent and the finally block still runs.
                if (binder.VersionType == VersionType.SNMPV1)
                {
                    agent.Config("TrapCommunity=" + community);  
                    agent.SendTrap(remoteHost, sendType);
                }
                if (binder.VersionType == VersionType.SNMPV2C)
                {
                    agent.Config("TrapCommunity=" + community);
                    // For generic traps an extra ObjectID binding carrying varName is appended
                    // after the user bindings. Enterprise-specific traps skip it because varName
                    // is already part of sendType.
                    if (binder.GenericType != GenericType.EnterpriseSpecific)
                    {
                        agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.3.0", System.Text.Encoding.UTF8.GetBytes(varName), SNMPObjectTypes.otObjectID));
                    }
                    agent.SendTrap(remoteHost, sendType);
                }
                if (binder.VersionType == VersionType.SNMPV3)
                {
                    // v3 sets the binder's EngineID as the local engine ID and sets no community.
                    agent.LocalEngineId = binder.EngineID;

                    if (binder.GenericType != GenericType.EnterpriseSpecific)
                    {
                        agent.Objects.Add(new SNMPObject("1.3.6.1.6.3.1.1.4.3.0", System.Text.Encoding.UTF8.GetBytes(varName), SNMPObjectTypes.otObjectID));
                    }
                    // A secure trap is sent only when a user name was given and privProtocol was
                    // set. privProtocol is nonzero only when PrivacyAlgorithmType is None,
                    // AESCFB128 or DES. Every other v3 case falls back to a plain SendTrap.
                    if (!string.IsNullOrEmpty(userName) && privProtocol != 0)
                    {
                        agent.SendSecureTrap(remoteHost, sendType, userName, authProtocol, passwordVal, privProtocol, privacyPasswordVal);
                    }
                    else
                    {
                        agent.SendTrap(remoteHost, sendType);                            
                    }
                }
            }
            catch (AmAbortException)
            {
                // An AmAbortException is reported through Muffle as a connection error; any other
                // exception is reported with R.SendTRapError and its message.
                Muffle(()=> { throw new ActivityException(SNMPError.Notraphost, R.ConnectionError); });
                
            }
            catch (Exception exception)
            {
                Muffle(() => { throw new ActivityException(SNMPError.Notraphost, R.SendTRapError, exception.Message); });
            }
            finally
            {
                // Runs after both success and failure: the agent is deactivated first, then the
                // agent and the manager are disposed.
                agent.Active = false;
                agent.Dispose();
                mgr.Dispose();
            }
            // Progress reaches 90 only after the send attempt and cleanup have finished.
            PumpMessages();
            Progress = 90;
        }
        /// <summary>
        /// Measures the time since the local machine last booted by reading the
        /// Win32_OperatingSystem instance from the local root\cimv2 namespace through WMI.
        /// </summary>
        public TimeSpan GetUptime()
        {
            using var o = new ManagementObject(@"\\.\root\cimv2:Win32_OperatingSystem=@");
            // LastBootUpTime is read as a DMTF date-time string and turned into a DateTime by
            // ManagementDateTimeConverter. A missing value throws at ToString, and ExecuteStep
            // catches that and falls back to 0.
            var upTime = ManagementDateTimeConverter.ToDateTime(o["LastBootUpTime"].ToString());

            // Both times are converted to UTC so the difference does not depend on the local
            // time-zone offset.
            TimeSpan uptime = DateTime.Now.ToUniversalTime() - upTime.ToUniversalTime();
            return uptime;
        }
    }
}
