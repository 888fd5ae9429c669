using System.Collections.Generic;
using BelveNex.Plugins.SNMP.Actions;

namespace BelveNex.Plugins.SNMP.Binders.SNMP
{
    /// <summary>
    /// The settings of a SendTrap step: the bound variables, the trap type, the time stamp and,
    /// for v3, the engine id (hex).
    /// </summary>
    public class SendTrapBinder : SNMPBinder
    {
        public List<ParametersBinder> ParamBinder { get; set; } = new List<ParametersBinder>();
        public GenericType GenericType { get; set; }
        public bool CutomTimeStamp { get; set; }
        public int RTimeStamp { get; set; }
        public int TrapSpecificNo { get; set; }
        public string EngineID { get; set; }
    }
}
