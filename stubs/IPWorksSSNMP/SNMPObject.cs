// Small working replacement of the SNMP component library (not the vendor's component): one
// variable binding.
using System.Text;

namespace nsoftware.IPWorksSSNMP
{
    /// <summary>
    /// A variable binding. Given values are bytes: raw for octet strings and opaque, the UTF-8
    /// text of the number, address or OID for the other types. Values read back: Value is text,
    /// ValueB the raw bytes of an octet string.
    /// </summary>
    public class SNMPObject
    {
        public SNMPObject(string oid)
            : this(oid, new byte[0], SNMPObjectTypes.otNull)
        {
        }

        public SNMPObject(string oid, byte[] value, SNMPObjectTypes type)
        {
            Oid = oid;
            ValueB = value;
            ObjectType = type;
            TypeString = type == SNMPObjectTypes.otObjectID ? "ObjectId" : type.ToString().Substring(2);
            Value = Encoding.UTF8.GetString(value);
        }

        /// <summary>A received binding, its value decoded to text.</summary>
        internal SNMPObject(string oid, byte[] value, string typeString, string text)
        {
            Oid = oid;
            ValueB = value;
            TypeString = typeString;
            Value = text;
        }

        public string Oid { get; private set; }

        public byte[] ValueB { get; private set; }

        internal SNMPObjectTypes ObjectType { get; private set; }

        public string TypeString { get; private set; }

        public string Value { get; private set; }
    }
}
