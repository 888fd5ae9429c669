using BelveNex.Plugins.SNMP.Actions;

namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// The settings of a Set step: the value to write, its syntax, and the result table.
    /// </summary>
    public class SetBinder : SNMPBinder
    {
        public string Dataset { get; set; }
        public string VariableValue { get; set; }
        public VariableSyntax VariableSyntax { get; set; }
    }
}
