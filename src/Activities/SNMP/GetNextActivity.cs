namespace BelveNex.Plugins.SNMP.Activities.SNMP
{
    /// <summary>
    /// The step type that GetNextRuntime executes.
    /// </summary>
    public class GetNextActivity
    {
    }
}
