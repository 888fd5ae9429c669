namespace BelveNex.Plugins.SNMP.Activities.SNMP
{
    /// <summary>
    /// The step type that WalkRuntime executes.
    /// </summary>
    public class WalkActivity
    {
    }
}
