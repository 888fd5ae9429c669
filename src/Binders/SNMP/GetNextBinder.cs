namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// The settings of a GetNext step.
    /// </summary>
    public class GetNextBinder : SNMPBinder
    {
    }
}
