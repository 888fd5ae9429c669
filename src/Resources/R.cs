/*
 * Holds the plug-in's user-facing texts as compile-time string constants, so a changed value
 * reaches code in another assembly only after that code is rebuilt. Texts containing {0}, {1} or
 * {2} are composite format strings for string.Format, which throws a FormatException when given
 * fewer arguments than the highest placeholder needs; the other texts carry no placeholder.
 */
namespace BelveNex.Resources.Plugins.SNMP
{
    /// <summary>
    /// The plug-in's messages.
    /// </summary>
    public static class R
    {
        public const string NoResponse = "No response was received from the SNMP agent.";
        public const string WaitingResponse = "Waiting for the response...";
        public const string NotGraterValue = "The broadcast delay must not be longer than the timeout.";
        public const string hostnotFound = "The host was not found.";
        public const string SocketError = "The port could not be used.";
        public const string NotVersionSupported = "Get-bulk needs SNMP version 2c or 3.";
        public const string SNMPDiscoverError = "The SNMP v3 engine could not be discovered.";
        public const string ConnectionError = "The connection to the SNMP agent was stopped.";
        public const string SNMPErrorGen = "SNMP error: {0}";
        public const string NoSuchname = "No such name.";
        public const string SendTRapError = "The trap could not be sent: {0}";
        /// <summary>
        /// The number after ErroStatus matches the SNMP error-status code whose name begins the
        /// text, for example 1 for tooBig and 18 for inconsistentName; there is no ErroStatus2.
        /// </summary>
        public const string ErroStatus1 = "tooBig: the response would be too large.";
        public const string ErroStatus3 = "badValue: the value is wrong.";
        public const string ErroStatus4 = "readOnly: the object is read-only.";
        public const string ErroStatus5 = "genErr: the agent reported a general error.";
        public const string ErroStatus6 = "noAccess: the object is not accessible.";
        public const string ErroStatus7 = "wrongType: the value has the wrong type.";
        public const string ErroStatus8 = "wrongLength: the value has the wrong length.";
        public const string ErroStatus9 = "wrongEncoding: the value is wrongly encoded.";
        public const string ErroStatus10 = "wrongValue: the value cannot be assigned.";
        public const string ErroStatus11 = "noCreation: the object cannot be created.";
        public const string ErroStatus12 = "inconsistentValue: the value is inconsistent.";
        public const string ErroStatus13 = "resourceUnavailable: the agent lacks the resources.";
        public const string ErroStatus14 = "commitFailed: the set could not be committed.";
        public const string ErroStatus15 = "undoFailed: the set could not be undone.";
        public const string ErroStatus16 = "authorizationError: the request is not authorized.";
        public const string ErroStatus17 = "notWritable: the object is not writable.";
        public const string ErroStatus18 = "inconsistentName: the object name is inconsistent.";
        /// <summary>
        /// This text and the GetNext, Walk and Set texts each need two format arguments, filling
        /// {0} and then {1}.
        /// </summary>
        public const string ActivityRunningGet = "Get from {0}: {1}";
        public const string ActivityRunningGetNext = "GetNext from {0}: {1}";
        /// <summary>
        /// Takes a single format argument, unlike the other ActivityRunning texts except none.
        /// </summary>
        public const string ActivityRunningGetBulk = "GetBulk from {0}";
        public const string ActivityRunningWalk = "Walk on {0}: {1}";
        public const string ActivityRunningSet = "Set on {0}: {1}";
        /// <summary>
        /// Needs three format arguments, the most of any text here; formatting it with only two
        /// throws.
        /// </summary>
        public const string ActivityRunningSendTrap = "Sending a {0} trap to {1}, enterprise {2}";
    }
}
