// Small working replacement of the SNMP component library (not the vendor's component): the
// settings' enums, with the members the plug-in calls.
namespace nsoftware.IPWorksSSNMP
{
    public enum SnmpmgrSNMPVersions { snmpverV1, snmpverV2c, snmpverV3 }

    public enum SnmpagentSNMPVersions { snmpverV1, snmpverV2c, snmpverV3 }

    public enum SnmpmgrAuthenticationProtocols { authpHMACMD596, authpHMACSHA96 }

    public enum SnmpmgrEncryptionAlgorithms { encraDES, encraAES, encra3DES, encraAES192, encraAES256, encraIDEA }

    /// <summary>The value types, numbered by their BER tags.</summary>
    public enum SNMPObjectTypes
    {
        otInteger = 2,
        otOctetString = 4,
        otNull = 5,
        otObjectID = 6,
        otIPAddress = 64,
        otCounter32 = 65,
        otGauge32 = 66,
        otTimeTicks = 67,
        otOpaque = 68,
        otCounter64 = 70,
        otUnsignedInteger32 = 71
    }
}
