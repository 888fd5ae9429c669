namespace BelveNex.Plugins.SNMP.Activities.SNMP
{
    /// <summary>
    /// The step type that GetRuntime executes.
    /// </summary>
    public class GetActivity
    {
    }
}
