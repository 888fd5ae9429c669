namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// The SNMP version a step speaks.
    /// </summary>
    public enum VersionType
    {
        SNMPV1,
        SNMPV2C,
        SNMPV3
    }
}
