namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// One name of a GetBulk request.
    /// </summary>
    public class VariableListItem
    {
        public string VariableNames { get; set; }
    }
}
