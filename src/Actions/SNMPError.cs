/*
 * Members carry no explicit values, so C# numbers them 0 to 15 in declaration order; inserting or
 * reordering one shifts the number of every later code.
 */
namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// The codes a failed SNMP step reports.
    /// </summary>
    public enum SNMPError
    {
        HostNotFound,
        NoSuchName,
        SocketError,
        NetworkError,
        SnmpGeneralError,
        ConnectionError,
        NotVersionSupported,
        FailedtoStartSNMP,
        NameresolutionError,
        SummationError,
        ParsingError,
        TimedOut,
        GeneralError,
        SNMPOverallError,
        Notraphost,
        SendTrapApp
    }
}
