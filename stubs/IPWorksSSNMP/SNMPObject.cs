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
        }

        public string Oid { get; set; }

        public byte[] ValueB { get; set; }

        public SNMPObjectTypes ObjectType { get; set; }

        public string TypeString { get; set; }

        /// <summary>The value as text; set for a received binding, else the given bytes as UTF-8.</summary>
        public string Value
        {
            get { return text ?? Encoding.UTF8.GetString(ValueB); }
            set { text = value; }
        }

        private string text;
    }
}
