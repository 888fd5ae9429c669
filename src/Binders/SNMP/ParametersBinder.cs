using BelveNex.Plugins.SNMP.Actions;

namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// One variable bound to a trap.
    /// </summary>
    public class ParametersBinder
    {
        public string VariableNames { get; set; }
        public string VariableValues { get; set; }
        public VariableSyntax Syntax { get; set; }
    }
}
