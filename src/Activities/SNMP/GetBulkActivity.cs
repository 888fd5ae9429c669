namespace BelveNex.Plugins.SNMP.Activities.SNMP
{
    /// <summary>
    /// The step type that GetBulkRuntime executes.
    /// </summary>
    public class GetBulkActivity
    {
    }
}
