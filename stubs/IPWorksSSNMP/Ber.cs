// Small working replacement of the SNMP component library (not the vendor's component): the BER
// encoding of SNMP messages, PDUs and values (RFC 1157, RFC 3416).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace nsoftware.IPWorksSSNMP
{
    /// <summary>One decoded PDU.</summary>
    internal class Pdu
    {
        public int Type;
        public int RequestId;
        public int ErrorStatus;
        public int ErrorIndex;
        public List<SNMPObject> Bindings;
    }

    /// <summary>One tag-length-value element.</summary>
    internal struct Tlv
    {
        public int Tag;
        public byte[] Data;
    }

    internal static class Ber
    {
        public const int Sequence = 0x30;
        public const int GetRequest = 0xA0;
        public const int GetNextRequest = 0xA1;
        public const int SetRequest = 0xA3;
        public const int TrapV1 = 0xA4;
        public const int GetBulkRequest = 0xA5;
        public const int TrapV2 = 0xA7;
        public const int Report = 0xA8;
        public const int EndOfMibView = 0x82;

        private static readonly Dictionary<int, string> TypeNames = new Dictionary<int, string>
        {
            { 0x02, "Integer" }, { 0x04, "OctetString" }, { 0x05, "Null" }, { 0x06, "ObjectId" },
            { 0x40, "IPAddress" }, { 0x41, "Counter32" }, { 0x42, "Gauge32" }, { 0x43, "TimeTicks" },
            { 0x44, "Opaque" }, { 0x46, "Counter64" }, { 0x47, "UnsignedInteger32" },
            { 0x80, "NoSuchObject" }, { 0x81, "NoSuchInstance" }, { EndOfMibView, "EndOfMibView" },
        };

        public static byte[] Encode(int tag, params byte[][] parts)
        {
            var content = parts.SelectMany(p => p).ToArray();
            var result = new List<byte> { (byte)tag };
            if (content.Length < 0x80)
            {
                result.Add((byte)content.Length);
            }
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                result.Add((byte)(0x80 | length.Length));
                result.AddRange(length);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        public static byte[] Integer(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && bytes[0] < 0x80) && !(value == -1 && bytes[0] >= 0x80));
            return Encode(0x02, bytes.ToArray());
        }

        public static byte[] Unsigned(int tag, ulong value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().SkipWhile(b => b == 0).ToList();
            if (bytes.Count == 0 || bytes[0] >= 0x80)
                bytes.Insert(0, 0);
            return Encode(tag, bytes.ToArray());
        }

        public static byte[] Octets(byte[] value)
        {
            return Encode(0x04, value);
        }

        public static byte[] Oid(string oid)
        {
            var arcs = oid.Trim().TrimStart('.').Split('.').Select(a => ulong.Parse(a, CultureInfo.InvariantCulture)).ToArray();
            if (arcs.Length < 2)
                throw new FormatException("An object identifier needs at least two arcs: " + oid);
            var bytes = new List<byte>();
            foreach (var arc in new[] { arcs[0] * 40 + arcs[1] }.Concat(arcs.Skip(2)))
            {
                var chunk = new List<byte> { (byte)(arc & 0x7F) };
                for (var rest = arc >> 7; rest > 0; rest >>= 7)
                    chunk.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(chunk);
            }
            return Encode(0x06, bytes.ToArray());
        }

        /// <summary>Encodes a given value: raw bytes for octet strings and opaque, else its UTF-8 text.</summary>
        public static byte[] Value(SNMPObject o)
        {
            var tag = (int)o.ObjectType;
            var text = Encoding.UTF8.GetString(o.ValueB).Trim();
            switch (o.ObjectType)
            {
                case SNMPObjectTypes.otOctetString:
                case SNMPObjectTypes.otOpaque:
                    return Encode(tag, o.ValueB);
                case SNMPObjectTypes.otNull:
                    return Encode(tag);
                case SNMPObjectTypes.otInteger:
                    return Integer(long.Parse(text, CultureInfo.InvariantCulture));
                case SNMPObjectTypes.otObjectID:
                    return Oid(text);
                case SNMPObjectTypes.otIPAddress:
                    return Encode(tag, IPAddress.Parse(text).GetAddressBytes());
                default:
                    return Unsigned(tag, ulong.Parse(text, CultureInfo.InvariantCulture));
            }
        }

        public static byte[] Bindings(IEnumerable<SNMPObject> objects)
        {
            return Encode(Sequence, objects.Select(o => Encode(Sequence, Oid(o.Oid), Value(o))).ToArray());
        }

        public static byte[] Pdu(int type, int requestId, int errorStatus, int errorIndex, IEnumerable<SNMPObject> objects)
        {
            return Encode(type, Integer(requestId), Integer(errorStatus), Integer(errorIndex), Bindings(objects));
        }

        /// <summary>A v1 or v2c message: version 0 or 1, the community and the PDU.</summary>
        public static byte[] CommunityMessage(int version, string community, byte[] pdu)
        {
            return Encode(Sequence, Integer(version), Octets(Encoding.UTF8.GetBytes(community ?? "")), pdu);
        }

        /// <summary>Resolves a host name, preferring an IPv4 address; throws when it can't.</summary>
        public static IPAddress Resolve(string host)
        {
            var addresses = Dns.GetHostAddresses(host);
            return addresses.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? addresses[0];
        }

        /// <summary>Splits data into its elements; throws FormatException on a malformed encoding.</summary>
        public static List<Tlv> Read(byte[] data)
        {
            var result = new List<Tlv>();
            var pos = 0;
            while (pos < data.Length)
                result.Add(ReadOne(data, ref pos));
            return result;
        }

        /// <summary>Reads the element at pos and moves pos past it.</summary>
        public static Tlv ReadOne(byte[] data, ref int pos)
        {
            if (pos + 2 > data.Length)
                throw new FormatException("Truncated element.");
            var tag = data[pos++];
            int length = data[pos++];
            if (length >= 0x80)
            {
                var count = length & 0x7F;
                if (count == 0 || count > 3 || pos + count > data.Length)
                    throw new FormatException("Bad length.");
                length = 0;
                for (var i = 0; i < count; i++)
                    length = (length << 8) | data[pos++];
            }
            if (pos + length > data.Length)
                throw new FormatException("Truncated element.");
            var element = new Tlv { Tag = tag, Data = data.Skip(pos).Take(length).ToArray() };
            pos += length;
            return element;
        }

        /// <summary>Reads the elements of data, checking their tags.</summary>
        public static List<Tlv> Read(byte[] data, params int[] tags)
        {
            var items = Read(data);
            if (items.Count < tags.Length || tags.Where((t, i) => t != 0 && items[i].Tag != t).Any())
                throw new FormatException("Unexpected element.");
            return items;
        }

        public static long ToInteger(byte[] data)
        {
            if (data.Length == 0 || data.Length > 8)
                throw new FormatException("Bad integer.");
            long value = (sbyte)data[0];
            foreach (var b in data.Skip(1))
                value = (value << 8) | b;
            return value;
        }

        public static ulong ToUnsigned(byte[] data)
        {
            ulong value = 0;
            foreach (var b in data)
                value = (value << 8) | b;
            return value;
        }

        public static string ToOid(byte[] data)
        {
            var arcs = new List<ulong>();
            ulong arc = 0;
            foreach (var b in data)
            {
                arc = (arc << 7) | (byte)(b & 0x7F);
                if (b >= 0x80)
                    continue;
                if (arcs.Count == 0)
                {
                    var first = Math.Min(arc / 40, 2);
                    arcs.Add(first);
                    arc -= first * 40;
                }
                arcs.Add(arc);
                arc = 0;
            }
            return string.Join(".", arcs);
        }

        /// <summary>Decodes a received variable binding: Value is text, ValueB the raw bytes.</summary>
        public static SNMPObject Binding(Tlv varbind)
        {
            var items = Read(varbind.Data, 0x06, 0);
            var value = items[1];
            string typeName;
            if (!TypeNames.TryGetValue(value.Tag, out typeName))
                throw new FormatException("Unknown value type " + value.Tag + ".");
            string text;
            switch (value.Tag)
            {
                case 0x02:
                    text = ToInteger(value.Data).ToString(CultureInfo.InvariantCulture);
                    break;
                case 0x04:
                case 0x44:
                    text = Encoding.UTF8.GetString(value.Data);
                    break;
                case 0x06:
                    text = ToOid(value.Data);
                    break;
                case 0x40:
                    text = string.Join(".", value.Data);
                    break;
                case 0x41:
                case 0x42:
                case 0x43:
                case 0x46:
                case 0x47:
                    text = ToUnsigned(value.Data).ToString(CultureInfo.InvariantCulture);
                    break;
                default:
                    text = "";
                    break;
            }
            return new SNMPObject(ToOid(items[0].Data), value.Data, typeName, text);
        }

        public static Pdu ReadPdu(Tlv pdu)
        {
            var items = Read(pdu.Data, 0x02, 0x02, 0x02, Sequence);
            return new Pdu
            {
                Type = pdu.Tag,
                RequestId = (int)ToInteger(items[0].Data),
                ErrorStatus = (int)ToInteger(items[1].Data),
                ErrorIndex = (int)ToInteger(items[2].Data),
                Bindings = Read(items[3].Data).Select(Binding).ToList(),
            };
        }
    }
}
