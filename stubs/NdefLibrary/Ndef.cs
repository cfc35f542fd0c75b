// Stands in for the NuGet package NdefLibrary (namespace NdefLibrary.Ndef): NDEF messages and records.
// NdefMessage.FromByteArray parses real NDEF bytes (short and long records, ids, chunks) and ToByteArray writes them;
// NdefTextRecord (RTD "T") and NdefUriRecord (RTD "U") read and build their payloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NdefLibrary.Ndef
{
    public class NdefException : Exception
    {
        public NdefException(string message) : base(message) { }
    }

    public class NdefRecord
    {
        public enum TypeNameFormatType : byte { Empty = 0, NfcRtd = 1, Mime = 2, Uri = 3, ExternalRtd = 4, Unknown = 5, Unchanged = 6, Reserved = 7 }

        public TypeNameFormatType TypeNameFormat { get; set; }
        public byte[] Type { get; set; }
        public byte[] Id { get; set; }
        public virtual byte[] Payload { get; set; }

        public NdefRecord() { }
        public NdefRecord(TypeNameFormatType tnf, byte[] type) { TypeNameFormat = tnf; Type = type; }
        public NdefRecord(NdefRecord other)
        {
            TypeNameFormat = other.TypeNameFormat;
            Type = other.Type;
            Id = other.Id;
            Payload = other.Payload;
        }

        protected bool IsRtd(string rtd) => TypeNameFormat == TypeNameFormatType.NfcRtd && Type != null && Encoding.ASCII.GetString(Type) == rtd;
    }

    public class NdefTextRecord : NdefRecord
    {
        public enum TextEncodingType { Utf8, Utf16 }
        static readonly byte[] TextType = { (byte)'T' };

        public NdefTextRecord() : base(TypeNameFormatType.NfcRtd, TextType) { Build("", "en", TextEncodingType.Utf8); }
        public NdefTextRecord(NdefRecord other) : base(other)
        {
            if (!IsRecordType(other)) throw new NdefException("The record is not a text record.");
        }

        public static bool IsRecordType(NdefRecord record) =>
            record != null && record.TypeNameFormat == TypeNameFormatType.NfcRtd && record.Type != null && record.Type.Length == 1 && record.Type[0] == (byte)'T';

        public TextEncodingType TextEncoding
        {
            get => Payload != null && Payload.Length > 0 && (Payload[0] & 0x80) != 0 ? TextEncodingType.Utf16 : TextEncodingType.Utf8;
            set => Build(Text, LanguageCode, value);
        }

        public string LanguageCode
        {
            get => Payload == null || Payload.Length == 0 ? "" : Encoding.ASCII.GetString(Payload, 1, Payload[0] & 0x3F);
            set => Build(Text, value, TextEncoding);
        }

        public string Text
        {
            get
            {
                if (Payload == null || Payload.Length == 0) return "";
                int start = 1 + (Payload[0] & 0x3F);
                var enc = TextEncoding == TextEncodingType.Utf16 ? Encoding.BigEndianUnicode : Encoding.UTF8;
                return enc.GetString(Payload, start, Payload.Length - start);
            }
            set => Build(value, LanguageCode, TextEncoding);
        }

        void Build(string text, string lang, TextEncodingType encoding)
        {
            var langBytes = Encoding.ASCII.GetBytes(lang ?? "");
            if (langBytes.Length > 0x3F) throw new NdefException("Language code too long.");
            var textBytes = (encoding == TextEncodingType.Utf16 ? Encoding.BigEndianUnicode : Encoding.UTF8).GetBytes(text ?? "");
            var p = new byte[1 + langBytes.Length + textBytes.Length];
            p[0] = (byte)(langBytes.Length | (encoding == TextEncodingType.Utf16 ? 0x80 : 0));
            Buffer.BlockCopy(langBytes, 0, p, 1, langBytes.Length);
            Buffer.BlockCopy(textBytes, 0, p, 1 + langBytes.Length, textBytes.Length);
            Payload = p;
        }
    }

    public class NdefUriRecord : NdefRecord
    {
        static readonly byte[] UriType = { (byte)'U' };
        static readonly string[] Prefixes =
        {
            "", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:", "ftp://anonymous:anonymous@", "ftp://ftp.",
            "ftps://", "sftp://", "smb://", "nfs://", "ftp://", "dav://", "news:", "telnet://", "imap:", "rtsp://", "urn:", "pop:",
            "sip:", "sips:", "tftp:", "btspp://", "btl2cap://", "btgoep://", "tcpobex://", "irdaobex://", "file://", "urn:epc:id:",
            "urn:epc:tag:", "urn:epc:pat:", "urn:epc:raw:", "urn:epc:", "urn:nfc:"
        };

        public NdefUriRecord() : base(TypeNameFormatType.NfcRtd, UriType) { Payload = new byte[] { 0 }; }
        public NdefUriRecord(NdefRecord other) : base(other)
        {
            if (!IsRecordType(other)) throw new NdefException("The record is not a URI record.");
        }

        public static bool IsRecordType(NdefRecord record) =>
            record != null && record.TypeNameFormat == TypeNameFormatType.NfcRtd && record.Type != null && record.Type.Length == 1 && record.Type[0] == (byte)'U';

        public string Uri
        {
            get
            {
                if (Payload == null || Payload.Length == 0) return "";
                var prefix = Payload[0] < Prefixes.Length ? Prefixes[Payload[0]] : "";
                return prefix + Encoding.UTF8.GetString(Payload, 1, Payload.Length - 1);
            }
            set
            {
                value = value ?? "";
                byte code = 0;
                for (byte i = 1; i < Prefixes.Length; i++)
                    if (value.StartsWith(Prefixes[i], StringComparison.Ordinal) && Prefixes[i].Length > Prefixes[code].Length) code = i;
                var rest = Encoding.UTF8.GetBytes(value.Substring(Prefixes[code].Length));
                var p = new byte[rest.Length + 1];
                p[0] = code;
                Buffer.BlockCopy(rest, 0, p, 1, rest.Length);
                Payload = p;
            }
        }
    }

    public class NdefMessage : List<NdefRecord>
    {
        const byte MB = 0x80, ME = 0x40, CF = 0x20, SR = 0x10, IL = 0x08;

        /// <summary>Parses an NDEF message (the bytes a tag holds) into its records.</summary>
        public static NdefMessage FromByteArray(byte[] rawMessage)
        {
            if (rawMessage == null) throw new ArgumentNullException(nameof(rawMessage));
            var msg = new NdefMessage();
            int i = 0;
            NdefRecord chunked = null;
            MemoryStream chunkPayload = null;
            while (i < rawMessage.Length)
            {
                byte header = Need(rawMessage, i, 1)[0]; i++;
                var tnf = (NdefRecord.TypeNameFormatType)(header & 0x07);
                int typeLength = Need(rawMessage, i, 1)[0]; i++;
                long payloadLength;
                if ((header & SR) != 0) { payloadLength = Need(rawMessage, i, 1)[0]; i++; }
                else
                {
                    var b = Need(rawMessage, i, 4); i += 4;
                    payloadLength = ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
                }
                int idLength = 0;
                if ((header & IL) != 0) { idLength = Need(rawMessage, i, 1)[0]; i++; }
                var type = Need(rawMessage, i, typeLength); i += typeLength;
                var id = Need(rawMessage, i, idLength); i += idLength;
                if (payloadLength > rawMessage.Length - i) throw new NdefException("NDEF record payload goes past the end of the message.");
                var payload = Need(rawMessage, i, (int)payloadLength); i += (int)payloadLength;

                if (chunked == null)
                {
                    var rec = new NdefRecord { TypeNameFormat = tnf, Type = type, Id = idLength > 0 ? id : null, Payload = payload };
                    if ((header & CF) != 0) { chunked = rec; chunkPayload = new MemoryStream(); chunkPayload.Write(payload, 0, payload.Length); }
                    else msg.Add(rec);
                }
                else
                {
                    if (tnf != NdefRecord.TypeNameFormatType.Unchanged) throw new NdefException("Chunk continuation must have TNF Unchanged.");
                    chunkPayload.Write(payload, 0, payload.Length);
                    if ((header & CF) == 0) { chunked.Payload = chunkPayload.ToArray(); msg.Add(chunked); chunked = null; }
                }
                if ((header & ME) != 0) break;
            }
            if (chunked != null) throw new NdefException("NDEF message ends inside a chunked record.");
            return msg;
        }

        static byte[] Need(byte[] data, int offset, int count)
        {
            if (count < 0 || offset + count > data.Length) throw new NdefException("NDEF message is truncated.");
            var r = new byte[count];
            Buffer.BlockCopy(data, offset, r, 0, count);
            return r;
        }

        /// <summary>Writes the message as NDEF bytes, as they would be stored on a tag.</summary>
        public byte[] ToByteArray()
        {
            var records = Count == 0 ? new List<NdefRecord> { new NdefRecord() } : this.ToList();
            var ms = new MemoryStream();
            for (int n = 0; n < records.Count; n++)
            {
                var r = records[n];
                var type = r.Type ?? new byte[0];
                var id = r.Id ?? new byte[0];
                var payload = r.Payload ?? new byte[0];
                byte header = (byte)((byte)r.TypeNameFormat & 0x07);
                if (n == 0) header |= MB;
                if (n == records.Count - 1) header |= ME;
                bool shortRecord = payload.Length < 256;
                if (shortRecord) header |= SR;
                if (id.Length > 0) header |= IL;
                ms.WriteByte(header);
                ms.WriteByte((byte)type.Length);
                if (shortRecord) ms.WriteByte((byte)payload.Length);
                else
                {
                    ms.WriteByte((byte)(payload.Length >> 24)); ms.WriteByte((byte)(payload.Length >> 16));
                    ms.WriteByte((byte)(payload.Length >> 8)); ms.WriteByte((byte)payload.Length);
                }
                if (id.Length > 0) ms.WriteByte((byte)id.Length);
                ms.Write(type, 0, type.Length);
                ms.Write(id, 0, id.Length);
                ms.Write(payload, 0, payload.Length);
            }
            return ms.ToArray();
        }
    }
}
