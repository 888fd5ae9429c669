namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// The v3 authentication protocol.
    /// </summary>
    public enum AuthenticationProtocol
    {
        None,
        MD5,
        SHA1
    }
}
