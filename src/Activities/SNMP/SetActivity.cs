namespace BelveNex.Plugins.SNMP.Activities.SNMP
{
    /// <summary>
    /// The step type that SetRuntime executes.
    /// </summary>
    public class SetActivity
    {
    }
}
