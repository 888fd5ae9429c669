namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// The settings of a Walk step.
    /// </summary>
    public class WalkBinder : SNMPBinder
    {
    }
}
