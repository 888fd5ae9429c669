using System.Collections.Generic;

namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// The settings of a GetBulk step: the names to request, the non-repeaters count
    /// (RFristVarBinding) and max-repetitions (RMaxVarBinding).
    /// </summary>
    public class GetBulkBinder : SNMPBinder
    {
        public List<VariableListItem> ListItems { get; set; } = new List<VariableListItem>();
        public int RFristVarBinding { get; set; }
        public int RMaxVarBinding { get; set; }
    }
}
