namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// The unit of a timeout, delay or time stamp.
    /// </summary>
    public enum Measure
    {
        Seconds,
        Minutes,
        Hours
    }
}
