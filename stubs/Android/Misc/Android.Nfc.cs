/* Stand-in for Mono.Android's Android.Nfc (the host, not rebuilt): the NDEF discovered action and
 * extra names, NdefMessage and NdefRecord (URI records built and read with the NFC Forum URI
 * prefix codes), Tag and NfcAdapter. A host driver plays a tag by starting the activity with an
 * intent of action ActionNdefDiscovered carrying ExtraNdefMessages. */
using System;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraId = "android.nfc.extra.ID";

        private NfcAdapter()
        {
        }

        /// <summary>
        /// Always true in this stub; Android reports whether NFC is switched on.
        /// </summary>
        public bool IsEnabled => true;

        /// <summary>Stand-in only: the intent the system delivers for a tag holding the given URI.</summary>
        public static Intent CreateNdefDiscoveredIntent(string uri)
        {
            var message = new NdefMessage(new[] { NdefRecord.CreateUri(uri) });
            var intent = new Intent(ActionNdefDiscovered, Android.Net.Uri.Parse(uri));
            intent.PutExtra(ExtraNdefMessages, new IParcelable[] { message });
            intent.PutExtra(ExtraTag, new Tag(Guid.NewGuid().ToByteArray().Take(7).ToArray()));
            return intent;
        }
    }

    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        private readonly byte[] _id;

        public Tag(byte[] id)
        {
            _id = id ?? new byte[0];
        }

        public byte[] GetId()
        {
            return (byte[])_id.Clone();
        }
    }

    public sealed class NdefMessage : Java.Lang.Object, IParcelable
    {
        private readonly NdefRecord[] _records;

        public NdefMessage(NdefRecord[] records)
        {
            if (records == null || records.Length == 0)
            {
                throw new ArgumentException("must have at least one record");
            }

            _records = records;
        }

        public NdefMessage(NdefRecord record, params NdefRecord[] records)
            : this(new[] { record }.Concat(records ?? new NdefRecord[0]).ToArray())
        {
        }

        public NdefRecord[] GetRecords()
        {
            return (NdefRecord[])_records.Clone();
        }
    }

    public sealed class NdefRecord : Java.Lang.Object, IParcelable
    {
        public const short TnfEmpty = 0;
        public const short TnfWellKnown = 1;
        public const short TnfMimeMedia = 2;
        public const short TnfAbsoluteUri = 3;

        /// <summary>The URI prefixes of the NFC Forum URI record type, by their code.</summary>
        private static readonly string[] UriPrefixes =
        {
            "", "http://www.", "https://www.", "http://", "https://", "tel:", "mailto:",
            "ftp://anonymous:anonymous@", "ftp://ftp.", "ftps://", "sftp://", "smb://", "nfs://",
            "ftp://", "dav://", "news:", "telnet://", "imap:", "rtsp://", "urn:", "pop:", "sip:",
            "sips:", "tftp:", "btspp://", "btl2cap://", "btgoep://", "tcpobex://", "irdaobex://",
            "file://", "urn:epc:id:", "urn:epc:tag:", "urn:epc:pat:", "urn:epc:raw:", "urn:epc:",
            "urn:nfc:"
        };

        private static readonly byte[] RtdUri = { (byte)'U' };

        private readonly byte[] _type;
        private readonly byte[] _id;
        private readonly byte[] _payload;

        /// <summary>
        /// Takes any TNF, type, id and payload; Android's constructor checks them against the TNF
        /// and throws for invalid combinations.
        /// </summary>
        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            Tnf = tnf;
            _type = type ?? new byte[0];
            _id = id ?? new byte[0];
            _payload = payload ?? new byte[0];
        }

        public short Tnf { get; }

        /// <summary>
        /// Matches prefixes case-sensitively on the string as given and accepts an empty string;
        /// Android normalizes the scheme to lower case first and throws for an empty URI.
        /// </summary>
        public static NdefRecord CreateUri(string uriString)
        {
            if (uriString == null)
            {
                throw new ArgumentNullException(nameof(uriString));
            }

            byte code = 0;
            for (var i = 1; i < UriPrefixes.Length; i++)
            {
                if (uriString.StartsWith(UriPrefixes[i], StringComparison.Ordinal)
                    && UriPrefixes[i].Length > UriPrefixes[code].Length)
                {
                    code = (byte)i;
                }
            }

            var rest = Encoding.UTF8.GetBytes(uriString.Substring(UriPrefixes[code].Length));
            var payload = new byte[rest.Length + 1];
            payload[0] = code;
            Array.Copy(rest, 0, payload, 1, rest.Length);
            return new NdefRecord(TnfWellKnown, RtdUri, null, payload);
        }

        public byte[] GetPayload()
        {
            return (byte[])_payload.Clone();
        }

        public byte[] GetTypeInfo()
        {
            return (byte[])_type.Clone();
        }

        public byte[] GetId()
        {
            return (byte[])_id.Clone();
        }

        /// <summary>The URI of a URI or absolute-URI record; null for other records.</summary>
        public Android.Net.Uri ToUri()
        {
            if (Tnf == TnfAbsoluteUri)
            {
                return Android.Net.Uri.Parse(Encoding.UTF8.GetString(_type));
            }

            if (Tnf == TnfWellKnown && _type.SequenceEqual(RtdUri) && _payload.Length > 0)
            {
                var code = _payload[0];
                // A prefix code past the table gives the bare rest of the payload here, where
                // Android gives null.
                var prefix = code < UriPrefixes.Length ? UriPrefixes[code] : "";
                return Android.Net.Uri.Parse(prefix + Encoding.UTF8.GetString(_payload, 1, _payload.Length - 1));
            }

            return null;
        }
    }
}
