// Small working replacement of the SNMP component library (not the vendor's component): SNMPv3
// messages (RFC 3412) under the user-based security model (RFC 3414), with DES (CBC) and AES
// (CFB, RFC 3826) privacy; AES-192 and AES-256 extend the localized key by appending its hash,
// as the agent here does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace nsoftware.IPWorksSSNMP
{
    internal class Usm
    {
        public const int None = 0;
        public const int MD5 = 1;
        public const int SHA = 2;

        private static readonly Dictionary<string, string> Reports = new Dictionary<string, string>
        {
            { "1.3.6.1.6.3.15.1.1.1.0", "unsupported security level" },
            { "1.3.6.1.6.3.15.1.1.2.0", "not in time window" },
            { "1.3.6.1.6.3.15.1.1.3.0", "unknown user name" },
            { "1.3.6.1.6.3.15.1.1.4.0", "unknown engine id" },
            { "1.3.6.1.6.3.15.1.1.5.0", "wrong digest" },
            { "1.3.6.1.6.3.15.1.1.6.0", "decryption error" },
        };

        private readonly Dictionary<string, byte[]> keys = new Dictionary<string, byte[]>();
        private readonly Random random = new Random();
        private DateTime timeLearned = DateTime.UtcNow;
        private long salt;

        public Usm()
        {
            salt = random.Next();
        }

        public byte[] EngineId = new byte[0];
        public int Boots;
        public int Time;
        public string User = "";
        public int Authentication;
        public string AuthenticationPassword = "";
        /// <summary>The privacy algorithm, or null for none.</summary>
        public SnmpmgrEncryptionAlgorithms? Privacy;
        public string PrivacyPassword = "";

        private int EngineTime
        {
            get { return Time + (int)(DateTime.UtcNow - timeLearned).TotalSeconds; }
        }

        /// <summary>Names the counter of a Report PDU.</summary>
        public static string Describe(Pdu report)
        {
            var oid = report.Bindings.Select(b => b.Oid).FirstOrDefault() ?? "";
            string name;
            return "SNMPv3 report: " + (Reports.TryGetValue(oid, out name) ? name : oid) + ".";
        }

        /// <summary>Builds a v3 message; secure=false sends it with no authentication or privacy.</summary>
        public byte[] Wrap(int msgId, byte[] pdu, bool reportable, bool secure = true)
        {
            var auth = secure && Authentication != None;
            var priv = auth && Privacy != null;
            var boots = Boots;
            var time = EngineTime;
            var scoped = Ber.Encode(Ber.Sequence, Ber.Octets(EngineId), Ber.Octets(new byte[0]), pdu);
            var privParams = new byte[0];
            var data = scoped;
            if (priv)
            {
                privParams = BitConverter.GetBytes(++salt).Reverse().ToArray();
                if (Privacy == SnmpmgrEncryptionAlgorithms.encraDES)
                    privParams = Int(boots).Concat(privParams.Skip(4)).ToArray();
                data = Ber.Octets(Crypt(scoped, boots, time, privParams, true));
            }
            var flags = (byte)((auth ? 1 : 0) | (priv ? 2 : 0) | (reportable ? 4 : 0));
            Func<byte[], byte[]> build = authParams => Ber.Encode(Ber.Sequence,
                Ber.Integer(3),
                Ber.Encode(Ber.Sequence, Ber.Integer(msgId), Ber.Integer(65507), Ber.Octets(new[] { flags }), Ber.Integer(3)),
                Ber.Octets(Ber.Encode(Ber.Sequence, Ber.Octets(EngineId), Ber.Integer(boots), Ber.Integer(time),
                    Ber.Octets(Encoding.UTF8.GetBytes(User ?? "")), Ber.Octets(authParams), Ber.Octets(privParams))),
                data);
            if (!auth)
                return build(new byte[0]);
            return build(Digest(build(new byte[12])));
        }

        /// <summary>
        /// Reads a v3 message: checks its digest, decrypts it, and learns the engine id, boots and
        /// time it carries. The PDU's RequestId is set to the msgID, which replies are matched by.
        /// </summary>
        public Pdu Unwrap(byte[] message)
        {
            var items = Ber.Read(Ber.Read(message, Ber.Sequence)[0].Data, 0x02, Ber.Sequence, 0x04, 0);
            if (Ber.ToInteger(items[0].Data) != 3)
                throw new FormatException("Not an SNMPv3 message.");
            var global = Ber.Read(items[1].Data, 0x02, 0x02, 0x04, 0x02);
            var flags = global[2].Data.FirstOrDefault();
            var security = Ber.Read(Ber.Read(items[2].Data, Ber.Sequence)[0].Data, 0x04, 0x02, 0x02, 0x04, 0x04, 0x04);
            var boots = (int)Ber.ToInteger(security[1].Data);
            var time = (int)Ber.ToInteger(security[2].Data);
            if (EngineId.Length == 0)
                EngineId = security[0].Data;
            if ((flags & 1) != 0)
            {
                var digest = security[4].Data;
                var zeroed = (byte[])message.Clone();
                var at = IndexOf(zeroed, digest);
                if (digest.Length != 12 || at < 0)
                    throw new CryptographicException("Bad authentication parameters.");
                Array.Clear(zeroed, at, 12);
                if (!Digest(zeroed).SequenceEqual(digest))
                    throw new CryptographicException("The message failed its authentication digest.");
            }
            if (boots != 0 || time != 0)
            {
                Boots = boots;
                Time = time;
                timeLearned = DateTime.UtcNow;
            }
            var scoped = items[3];
            if ((flags & 2) != 0)
            {
                var pos = 0;
                scoped = Ber.ReadOne(Crypt(scoped.Data, boots, time, security[5].Data, false), ref pos);
            }
            var pdu = Ber.ReadPdu(Ber.Read(scoped.Data, 0x04, 0x04, 0)[2]);
            pdu.RequestId = (int)Ber.ToInteger(global[0].Data);
            return pdu;
        }

        private byte[] Digest(byte[] message)
        {
            var key = LocalizedKey(AuthenticationPassword);
            using (var hmac = Authentication == MD5 ? (HMAC)new HMACMD5(key) : new HMACSHA1(key))
                return hmac.ComputeHash(message).Take(12).ToArray();
        }

        private HashAlgorithm Hash()
        {
            return Authentication == MD5 ? (HashAlgorithm)System.Security.Cryptography.MD5.Create() : SHA1.Create();
        }

        /// <summary>The key localized from a password for the engine (RFC 3414 A.2).</summary>
        private byte[] LocalizedKey(string password)
        {
            var bytes = Encoding.UTF8.GetBytes(password ?? "");
            if (bytes.Length == 0)
                throw new ArgumentException("A password is needed for authentication and privacy.");
            var name = Authentication + "/" + BitConverter.ToString(EngineId) + "/" + password;
            byte[] localized;
            if (keys.TryGetValue(name, out localized))
                return localized;
            var buffer = new byte[1048576];
            for (var i = 0; i < buffer.Length; i++)
                buffer[i] = bytes[i % bytes.Length];
            using (var hash = Hash())
            {
                var key = hash.ComputeHash(buffer);
                return keys[name] = hash.ComputeHash(key.Concat(EngineId).Concat(key).ToArray());
            }
        }

        /// <summary>Encrypts or decrypts a scoped PDU with the privacy key.</summary>
        private byte[] Crypt(byte[] data, int boots, int time, byte[] privParams, bool encrypt)
        {
            var key = LocalizedKey(PrivacyPassword);
            if (privParams.Length != 8)
                throw new CryptographicException("Bad privacy parameters.");
            switch (Privacy)
            {
                case SnmpmgrEncryptionAlgorithms.encraDES:
                    using (var des = DES.Create())
                    {
                        des.Mode = CipherMode.CBC;
                        des.Padding = PaddingMode.None;
                        var iv = key.Skip(8).Take(8).Select((b, i) => (byte)(b ^ privParams[i])).ToArray();
                        var transform = encrypt ? des.CreateEncryptor(key.Take(8).ToArray(), iv) : des.CreateDecryptor(key.Take(8).ToArray(), iv);
                        var padded = data.Concat(new byte[(8 - data.Length % 8) % 8]).ToArray();
                        return transform.TransformFinalBlock(padded, 0, padded.Length);
                    }
                case SnmpmgrEncryptionAlgorithms.encraAES:
                    return Cfb(key.Take(16).ToArray(), boots, time, privParams, data, encrypt);
                case SnmpmgrEncryptionAlgorithms.encraAES192:
                case SnmpmgrEncryptionAlgorithms.encraAES256:
                    using (var hash = Hash())
                    {
                        var length = Privacy == SnmpmgrEncryptionAlgorithms.encraAES192 ? 24 : 32;
                        while (key.Length < length)
                            key = key.Concat(hash.ComputeHash(key)).ToArray();
                        return Cfb(key.Take(length).ToArray(), boots, time, privParams, data, encrypt);
                    }
                default:
                    throw new NotSupportedException("The privacy algorithm " + Privacy + " is not supported.");
            }
        }

        /// <summary>AES in 128-bit cipher feedback mode, the IV being boots, time and salt.</summary>
        private static byte[] Cfb(byte[] key, int boots, int time, byte[] privParams, byte[] data, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                var cipher = aes.CreateEncryptor(key, null);
                var feedback = Int(boots).Concat(Int(time)).Concat(privParams).ToArray();
                var stream = new byte[16];
                var result = new byte[data.Length];
                for (var i = 0; i < data.Length; i += 16)
                {
                    cipher.TransformBlock(feedback, 0, 16, stream, 0);
                    var n = Math.Min(16, data.Length - i);
                    for (var j = 0; j < n; j++)
                        result[i + j] = (byte)(data[i + j] ^ stream[j]);
                    feedback = (encrypt ? result : data).Skip(i).Take(16).ToArray();
                }
                return result;
            }
        }

        private static byte[] Int(int value)
        {
            return BitConverter.GetBytes(value).Reverse().ToArray();
        }

        private static int IndexOf(byte[] data, byte[] part)
        {
            for (var i = 0; i + part.Length <= data.Length; i++)
            {
                if (part.Length > 0 && data.Skip(i).Take(part.Length).SequenceEqual(part))
                    return i;
            }
            return -1;
        }
    }
}
