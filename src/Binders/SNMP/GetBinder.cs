namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// The settings of a Get step.
    /// </summary>
    public class GetBinder : SNMPBinder
    {
    }
}
