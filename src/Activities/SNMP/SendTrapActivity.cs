namespace BelveNex.Plugins.SNMP.Activities.SNMP
{
    /// <summary>
    /// The step type that SendTrapRuntime executes.
    /// </summary>
    public class SendTrapActivity
    {
    }
}
