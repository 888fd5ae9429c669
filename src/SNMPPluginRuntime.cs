/*
 * Binds the SNMP plugin definition to its runtime and exposes that runtime to COM under a fixed
 * GUID.
 */
using System;
using BelveNex.Plugins.Runtime;
using System.Runtime.InteropServices;

namespace BelveNex.Plugins.SNMP.Runtime
{
    [Plugin(DefinedBy = typeof(SNMPPlugin))]
    [Guid("1229EDE0-BC58-4DC6-8C6B-15A899A4D090")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class SNMPPluginRuntime : AmRuntime
    {
    }
}
