namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// The generic trap types, numbered as in the v1 Trap-PDU.
    /// </summary>
    public enum GenericType
    {
        ColdStart,
        WarmStart,
        LinkDown,
        LinkUp,
        AuthenticationFailure,
        EGPNeighborLoss,
        EnterpriseSpecific
    }
}
