namespace BelveNex.Plugins.SNMP
{
    /// <summary>
    /// The SNMP plug-in's definition, named by SNMPPluginRuntime's Plugin attribute.
    /// </summary>
    public class SNMPPlugin
    {
    }
}
