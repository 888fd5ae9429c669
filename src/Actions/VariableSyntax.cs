namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// The syntax of a value, numbered by its BER tag.
    /// </summary>
    public enum VariableSyntax
    {
        Integer32 = 2,
        OctetString = 4,
        Null = 5,
        NumericOID = 6,
        IPAddress = 64,
        Counter32 = 65,
        Gauge32 = 66,
        TimeTicks = 67,
        Opaque = 68,
        Counter64 = 70,
        UnsignedInteger32 = 71
    }
}
