namespace BelveNex.Plugins.SNMP.Actions
{
    /// <summary>
    /// The v3 privacy (encryption) algorithm.
    /// </summary>
    public enum PrivacyAlgorithm
    {
        None,
        DES,
        AESCFB128,
        AES192,
        AES256,
        R3DES,
        Ide
    }
}
