// Stands in for the Miura card terminal itself (a device, reached over Bluetooth): it serves the far end of the
// link that BluetoothClient.Connect opens and answers the driver's frames for the card described in the card file.
//
// Card file: key=value lines, '#' starts a comment, keys in any case. Its path comes from the environment variable
// MIURA_CARD_FILE, else the file miura-card.txt in the current directory. It is read at connect and again at each
// "Swipe/Insert Card" prompt (the cardholder takes out the card then). Without PAN and Expiry no card comes.
//   PAN=4000123456789010   card number
//   Expiry=2712            YYMM
//   Name=J SMITH           cardholder name (chip, tag 5F20)
//   Label=VISA CREDIT      application label (chip, tag 50)
//   Entry=chip|swipe       how the card meets "Swipe/Insert Card" (default chip; a swiped chip card is then inserted)
//   ServiceCode=201        three digits (default 201 for chip, 101 for swipe)
//   PIN=1234               chip: online PIN in the EMV data; swipe: the answer to ONLINE PIN (none: PIN entry cancelled)
//   Account=0              account chosen at the account prompt (0 credit, 1 cheque, 2 savings)
//   Key=cancel             the cardholder presses Cancel at the card prompt
//   Mute=yes               from the card prompt on the terminal answers nothing but ABORT
//   Error=30               START TRANSACTION is answered with status 9F 30 (any hex byte)
//   Printer=yes            the terminal has a printer (default none: the printer check answers 9F 02)
//   Battery=85             battery level in percent
// "Encryption" (track2, PIN block) is a stand-in: data XOR SHA-256(KSN), the KSN counting up per use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace InTheHand.Net.Sockets
{
    internal class SimulatedMiura
    {
        internal const string Serial = "123-4567890";
        static readonly string[] E1Watch = { "9A03", "9F2103", "DFA208", "DFA209", "DFA20A", "DFAE01", "DFAE02", "DFAE03", "DFAE04", "DFAE05", "DFAE22", "DFA205", "5F22" };

        readonly PipeEnd link;
        readonly Dictionary<string, string> card = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly StringBuilder log = new StringBuilder();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        readonly Random random = new Random();
        Thread thread;
        bool cardInserted, silent;
        byte[] selected;
        Txn txn;
        /// <summary>
        /// Both counters start afresh with each connection, so ATC values and KSNs repeat from one
        /// connection to the next. A real card keeps its ATC, and a real DUKPT device keeps its KSN
        /// counter, across sessions without reusing a value.
        /// </summary>
        int atc = 0x26, ksnCounter;

        class Txn { public string Amount, Date, Type, Currency, Un, Atc, Tvr, Cvm; }

        // A TLV as built: its tag (hex) and its bytes, so that positions of tags can be checked.
        class T { public string Tag; public byte[] Bytes; }

        public SimulatedMiura(PipeEnd link) { this.link = link; }
        public void Start() { thread = new Thread(Run) { IsBackground = true, Name = "Simulated Miura" }; thread.Start(); }
        public void Stop() { link.Close(); }

        void Run()
        {
            try
            {
                Load();
                Log("POWER ON " + Serial);
                Send(0x40, Template(0xE6, Tlv("C3", 0x01), Tlv("C4", Ascii("Device Powered On"))));
                while (true)
                {
                    byte[] head = ReadExact(3), apdu = head == null ? null : ReadExact(head[2]), lrc = apdu == null ? null : ReadExact(1);
                    if (lrc == null) return;
                    if (head[0] != 0x01 || Lrc(head.Concat(apdu)) != lrc[0]) { Log("BAD FRAME"); continue; }
                    if (apdu.Length >= 4) Handle(apdu);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        void Handle(byte[] a)
        {
            byte[] data = a.Length > 5 ? a.Skip(5).Take(a[4]).ToArray() : new byte[0];
            int cmd = a[0] << 8 | a[1];
            if (silent && cmd != 0xD0FF) { Log("NO ANSWER " + Hex(a.Take(4).ToArray())); return; }
            switch (cmd)
            {
                case 0xD060: Log("CARD STATUS"); Ok(); break;
                case 0xD061: Log("KEYBOARD STATUS"); Ok(); break;
                case 0xD000:
                    Log("SOFT RESET"); txn = null;
                    Reply(Checked(0xE1, () => new[] { Tlv("9F1E", Ascii(Serial)),
                        Tlv("ED", Join(Tlv("DF0D", Ascii("M000-MPI")), Tlv("DF7F", Ascii("1-16"))).Bytes),
                        Tlv("ED", Join(Tlv("DF0D", Ascii("M000-OS")), Tlv("DF7F", Ascii("7-5"))).Bytes) }));
                    break;
                case 0xD062:
                    int level = int.Parse(Get("Battery", "85"));
                    Log("BATTERY " + level + "%");
                    Reply(Checked(0xE1, () => new[] { Tlv("DFA209", 0x00), Tlv("DFA20A", (byte)level) }));
                    break;
                case 0xEEE0: Log("P2PE STATUS"); Reply(Checked(0xE1, () => new[] { Tlv("DFAE01", 0x06) })); break;
                case 0xD2A1:
                    bool printer = Yes("Printer");
                    Log(a[2] == 1 ? "PRINTER CHECK " + (printer ? "ok" : "none") : "PRINT " + Shown(data));
                    if (printer) Ok(); else Status(0x9F, 0x02);
                    break;
                case 0xD201: Display(Shown(data)); break;
                case 0xD204: Numeric(Tlvs(Tlvs(data).Values.FirstOrDefault() ?? new byte[0])); break;
                case 0xDED1: StartTransaction(Tlvs(Tlvs(data).Values.FirstOrDefault() ?? new byte[0])); break;
                case 0xEEE3:
                    Log("GET ENCRYPTED TRACK2");
                    if (txn == null) { Status(0x9F, 0x22); break; }
                    string t2 = Track2();
                    Reply(Checked(0xEE, () => { byte[] k = NextKsn(); return new[] { Tlv("DFAE02", Encrypt(Ascii(t2), k)), Tlv("DFAE03", k) }; }));
                    break;
                case 0xDED2: ContinueTransaction(Tlvs(Tlvs(data).Values.FirstOrDefault() ?? new byte[0])); break;
                case 0xDED6:
                    Log("ONLINE PIN amount " + Hex(Tlvs(Tlvs(data).Values.FirstOrDefault() ?? new byte[0]).Get("9F02")));
                    if (!card.ContainsKey("PIN") || Pan == null) { Log("PIN ENTRY CANCELLED"); Status(0x9F, 0x41); break; }
                    Reply(Checked(0xE1, () => { byte[] k = NextKsn(); return new[] { Tlv("DFAE04", Encrypt(PinBlock(), k)), Tlv("DFAE05", k) }; }));
                    break;
                case 0xD0FF: Log("ABORT"); txn = null; Ok(); break;
                case 0xD0E1:
                    if (a[2] == 0) { Log("SYSTEM LOG archive"); files["mpi.log"] = Encoding.UTF8.GetBytes(log.ToString()); }
                    else { files.Remove("mpi.log"); log.Length = 0; Log("SYSTEM LOG removed"); }
                    Ok();
                    break;
                case 0x00A4:
                    string name = Encoding.UTF8.GetString(data);
                    Log("SELECT FILE " + name);
                    if (files.TryGetValue(name, out selected)) Reply(new byte[] { 0x6F, 0x04, 0x80, 0x02, (byte)(selected.Length >> 8), (byte)selected.Length });
                    else Status(0x6A, 0x82);
                    break;
                case 0x00B0:
                    // offset: P1 bit 8 set means a three-byte offset P1&7F, P2, data[0]; Le is not sent, so 200 bytes a read
                    int offset = (a[2] & 0x80) != 0 ? (a[2] & 0x7F) << 16 | a[3] << 8 | (data.Length > 0 ? data[0] : 0) : a[2] << 8 | a[3];
                    if (selected == null) Status(0x6A, 0x82);
                    else if (offset >= selected.Length) Status(0x6B, 0x00);
                    else Reply(selected.Skip(offset).Take(200).ToArray());
                    break;
                default: Log("UNKNOWN " + Hex(a.Take(4).ToArray())); Status(0x6D, 0x00); break;
            }
        }

        // The screen shows a prompt; the cardholder reacts to it.
        void Display(string shown)
        {
            bool cardPrompt = shown.Contains("Swipe/Insert") || shown.Contains("Swipe Card") || shown.Contains("Insert Card");
            if (shown.Contains("Swipe/Insert")) Load();
            if (cardPrompt && Yes("Mute")) { silent = true; Log("DISPLAY " + shown + " (terminal goes silent)"); return; }
            Log("DISPLAY " + shown);
            Ok();
            if (cardPrompt)
            {
                if (Pan == null || !card.ContainsKey("Expiry")) { Log("NO CARD (card file lacks PAN or Expiry)"); return; }
                if (Get("Key", "") == "cancel") { Key(0x1B); return; }
                if (shown.Contains("Swipe Card") || (shown.Contains("Swipe/Insert") && Get("Entry", "chip") == "swipe")) Swipe();
                else { cardInserted = true; Log("CARD INSERTED"); Send(0x40, Template(0xE1, Tlv("48", 0x03, 0x00))); }
            }
            else if (shown.Contains("Remove Card") && cardInserted)
            {
                cardInserted = false; Log("CARD REMOVED");
                Send(0x40, Template(0xE1, Tlv("48", 0x00, 0x00)));
            }
            else if (shown.Contains("Press Enter")) Key(0x0D);
        }

        void Key(byte key) { Log("KEY " + key.ToString("X2")); Send(0x40, Template(0xE1, Tlv("DFA205", key))); }

        void Swipe()
        {
            string pan = Pan, masked = Masked(pan, '*'), tail = Get("Expiry", "") + ServiceCode;
            string dotted = ";" + masked + "=" + tail + new string('*', 12) + "?", clear = Track2();
            Log("CARD SWIPED " + dotted);
            Send(0x40, Checked(0xE1, () =>
            {
                byte[] k = NextKsn();
                return new[] { Tlv("48", 0x00, 0x05), Tlv("DFAE22", Ascii(dotted)), Tlv("DFAE02", Encrypt(Ascii(clear), k)), Tlv("DFAE03", k) };
            }, false));
        }

        void Numeric(Dictionary<string, byte[]> t)
        {
            byte[] index = t.Get("DFA206") ?? new byte[2];
            int prompt = index.Length >= 2 ? index[0] << 8 | index[1] : -1;
            string def = Encoding.UTF8.GetString(t.Get("DFA208") ?? new byte[0]);
            string answer = prompt == 0x0006 && Pan != null ? Pan.Substring(Pan.Length - 4)
                : prompt == 0x0007 ? Get("Account", "0") : (def.Length > 0 ? def : "0");
            Log("NUMERIC PROMPT " + prompt.ToString("X4") + " entered " + answer);
            Reply(Checked(0xE1, () => new[] { Tlv("DFA208", Ascii(answer)) }));
        }

        void StartTransaction(Dictionary<string, byte[]> t)
        {
            string amount = Hex(t.Get("9F02") ?? new byte[6]);
            Log("START TRANSACTION amount " + amount + " currency " + Hex(t.Get("5F2A") ?? new byte[2]));
            if (!cardInserted) { Status(0x9F, 0x23); return; }
            string err = Get("Error", null);
            if (err != null) { Log("ERROR 9F " + err); Status(0x9F, Convert.ToByte(err, 16)); return; }
            bool pin = card.ContainsKey("PIN"), expired = string.CompareOrdinal(Get("Expiry", ""), DateTime.Now.ToString("yyMM")) < 0;
            // The TVR here depends on only three conditions: an expired card, a PIN in the card
            // file and a non-zero amount. For example, amount 000000001000 sets 80 in its fourth
            // byte. A real terminal derives the TVR from its own checks and limits.
            txn = new Txn
            {
                Amount = amount, Date = Hex(t.Get("9A") ?? Bcd(DateTime.Now.ToString("yyMMdd"))), Type = Hex(t.Get("9C") ?? new byte[1]),
                Currency = Hex(t.Get("5F2A") ?? Bcd("0710")), Un = Hex(RandomBytes(4)), Atc = (++atc).ToString("X4"),
                Tvr = "00" + (expired ? "40" : "00") + (pin ? "04" : "00") + (long.Parse(amount) > 0 ? "80" : "00") + "00",
                Cvm = pin ? "420300" : "1E0300"
            };
            if (pin) Send(0x40, Template(0xE6, Tlv("C3", 0x02), Tlv("C4", Ascii("PIN Entry"))));
            string exp = Get("Expiry", "");
            int days = DateTime.DaysInMonth(2000 + int.Parse(exp.Substring(0, 2)), int.Parse(exp.Substring(2, 2)));
            // E4 is read tag by tag (EMV.cs): one-byte lengths, no constructed or repeated tags
            var tags = new List<T> { Tlv("9F02", Bcd(txn.Amount)), Tlv("9A", Bcd(txn.Date)), Tlv("9C", Bcd(txn.Type)), Tlv("5F2A", Bcd(txn.Currency)),
                    Tlv("50", Ascii(Get("Label", Brand))), Tlv("5F20", Ascii(Get("Name", "CARDHOLDER").ToUpper())),
                    Tlv("5F24", Bcd(exp + days.ToString("00"))), Tlv("5F30", Bcd("0" + ServiceCode)), Tlv("5F34", 0x01),
                    Tlv("DFAE5A", Bcd(Masked(Pan, 'F') + (Pan.Length % 2 == 1 ? "F" : ""))), Tlv("9F06", Bcd(Aid)), Tlv("82", 0x3C, 0x00),
                    Tlv("9F09", 0x00, 0x8C), Tlv("9F10", Bcd("06010A03A00000")), Tlv("9F26", Mac("ARQC")), Tlv("9F27", 0x80),
                    Tlv("9F36", Bcd(txn.Atc)), Tlv("9F37", Bcd(txn.Un)), Tlv("95", Bcd(txn.Tvr)), Tlv("9B", 0xE8, 0x00),
                    Tlv("9F33", 0xE0, 0xF8, 0xC8), Tlv("9F34", Bcd(txn.Cvm)), Tlv("9F35", 0x22) };
            if (pin) { byte[] k = NextKsn(); tags.Add(Tlv("DFAE04", Encrypt(PinBlock(), k))); tags.Add(Tlv("DFAE05", k)); }
            Reply(Template(0xE4, tags.ToArray()));
            Log("EMV DATA sent, ARQC " + Hex(Mac("ARQC")));
        }

        void ContinueTransaction(Dictionary<string, byte[]> t)
        {
            string arc = t.ContainsKey("8A") ? Encoding.ASCII.GetString(t["8A"]) : "Z3";
            if (txn == null || !cardInserted) { Log("CONTINUE TRANSACTION without a transaction"); Status(0x9F, 0x22); return; }
            bool approved = arc == "00" || arc == "08" || arc == "10" || arc == "11";
            Log("CONTINUE TRANSACTION response code " + arc + (approved ? " APPROVED" : " DECLINED"));
            Reply(Template(approved ? (byte)0xE3 : (byte)0xE5, Join(Tlv("9F27", approved ? (byte)0x40 : (byte)0x00),
                Tlv("9F26", Mac(approved ? "TC" : "AAC")), Tlv("8A", Ascii(arc)), Tlv("95", Bcd(txn.Tvr)), Tlv("9B", 0xE8, 0x00),
                Tlv("9F34", Bcd(txn.Cvm)), Tlv("9F33", 0xE0, 0xF8, 0xC8), Tlv("9F36", Bcd(txn.Atc)),
                Tlv("9F10", Bcd("06010A03" + (approved ? "60" : "20") + "0000"))).Bytes));
        }

        // ---- card data
        void Load()
        {
            string path = Environment.GetEnvironmentVariable("MIURA_CARD_FILE");
            if (string.IsNullOrEmpty(path)) path = "miura-card.txt";
            card.Clear();
            if (!File.Exists(path)) return;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                int eq = line.IndexOf('=');
                if (eq > 0) card[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        string Get(string key, string def) { string v; return card.TryGetValue(key, out v) && v != "" ? v : def; }
        bool Yes(string key) { string v = Get(key, "no").ToLower(); return v == "yes" || v == "true" || v == "1"; }
        string Pan { get { string p = Get("PAN", null); return p == null ? null : new string(p.Where(char.IsDigit).ToArray()); } }
        string ServiceCode { get { return Get("ServiceCode", Get("Entry", "chip") == "swipe" ? "101" : "201"); } }
        string Brand { get { return Pan.StartsWith("4") ? "VISA" : Pan.StartsWith("5") || Pan.StartsWith("2") ? "MASTERCARD" : Pan.StartsWith("34") || Pan.StartsWith("37") ? "AMEX" : "CARD"; } }
        string Aid { get { return Brand == "MASTERCARD" ? "A0000000041010" : Brand == "AMEX" ? "A00000002501" : "A0000000031010"; } }
        static string Masked(string pan, char mask) { return pan.Substring(0, 6) + new string(mask, pan.Length - 10) + pan.Substring(pan.Length - 4); }
        string Track2() { return ";" + Pan + "=" + Get("Expiry", "") + ServiceCode + "000000000000?"; }

        // ISO 9564 format 0: PIN field XOR PAN field (12 rightmost digits without the check digit)
        byte[] PinBlock()
        {
            string pin = Get("PIN", ""), pan = Pan;
            byte[] p = Bcd(("0" + pin.Length.ToString("X") + pin).PadRight(16, 'F')), q = Bcd("0000" + pan.Substring(pan.Length - 13, 12));
            return p.Select((b, i) => (byte)(b ^ q[i])).ToArray();
        }

        /// <summary>
        /// The cryptograms are the first 8 bytes of SHA-256 over transaction data alone, with no
        /// key. A real card computes its ARQC, TC and AAC with a secret key it holds.
        /// </summary>
        byte[] Mac(string kind)
        {
            string s = string.Join("|", kind, Pan, Get("Expiry", ""), txn.Amount, txn.Currency, txn.Date, txn.Type, txn.Un, txn.Atc);
            using (var sha = SHA256.Create()) return sha.ComputeHash(Encoding.UTF8.GetBytes(s)).Take(8).ToArray();
        }

        byte[] NextKsn()
        {
            int c = ++ksnCounter;
            return new byte[] { 0xFF, 0xFF, 0x98, 0x76, 0x54, 0x32, 0x10, (byte)(0xE0 | (c >> 16 & 0x1F)), (byte)(c >> 8), (byte)c };
        }

        static byte[] Encrypt(byte[] plain, byte[] ksn)
        {
            var padded = plain.Concat(new byte[(8 - plain.Length % 8) % 8]).ToArray();
            using (var sha = SHA256.Create())
                for (int i = 0; i < padded.Length; i++)
                    padded[i] ^= sha.ComputeHash(ksn.Concat(new[] { (byte)(i / 32) }).ToArray())[i % 32];
            return padded;
        }

        byte[] RandomBytes(int n) { var b = new byte[n]; lock (random) random.NextBytes(b); return b; }

        // ---- TLV
        static T Tlv(string tag, params byte[] value) { return new T { Tag = tag, Bytes = Bcd(tag).Concat(Length(value.Length)).Concat(value).ToArray() }; }
        static T Join(params T[] parts) { return new T { Bytes = parts.SelectMany(p => p.Bytes).ToArray() }; }
        static IEnumerable<byte> Length(int n) { return n < 0x80 ? new[] { (byte)n } : n < 0x100 ? new[] { (byte)0x81, (byte)n } : new[] { (byte)0x82, (byte)(n >> 8), (byte)n }; }
        static byte[] Template(byte tag, params T[] parts) { return Template(tag, Join(parts).Bytes); }
        static byte[] Template(byte tag, byte[] content) { return new[] { tag }.Concat(Length(content.Length)).Concat(content).ToArray(); }

        // The driver finds E1/EE/E6 fields by searching the hex text, so a tag's pattern must first appear where that
        // tag starts (or not at all); data that depends on the KSN is rebuilt with the next KSN until it does.
        byte[] Checked(byte tag, Func<T[]> build, bool response = true)
        {
            byte[] inf = null;
            for (int attempt = 0; attempt < 50; attempt++)
            {
                T[] parts = build();
                byte[] content = Join(parts).Bytes;
                inf = Template(tag, content);
                string hex = Hex(inf) + (response ? "9000" : "");
                int at = 2 * (inf.Length - content.Length);
                var starts = new List<int>();
                foreach (T p in parts) { starts.Add(at); at += 2 * p.Bytes.Length; }
                if (E1Watch.All(w => { int first = starts.Where(s => string.CompareOrdinal(hex, s, w, 0, w.Length) == 0).DefaultIfEmpty(-1).First(); return hex.IndexOf(w, StringComparison.Ordinal) == first; }))
                    break;
            }
            return inf;
        }

        static Dictionary<string, byte[]> Tlvs(byte[] d)
        {
            var r = new Dictionary<string, byte[]>();
            int i = 0;
            while (i < d.Length)
            {
                int s = i;
                if ((d[i++] & 0x1F) == 0x1F) while (i < d.Length && (d[i++] & 0x80) != 0) { }
                if (i >= d.Length) break;
                string tag = Hex(d.Skip(s).Take(i - s).ToArray());
                int n = d[i++];
                if (n == 0x81 && i < d.Length) n = d[i++];
                else if (n == 0x82 && i + 1 < d.Length) { n = d[i] << 8 | d[i + 1]; i += 2; }
                n = Math.Min(n, d.Length - i);
                r[tag] = d.Skip(i).Take(n).ToArray();
                i += n;
            }
            return r;
        }

        // ---- link
        byte[] ReadExact(int n)
        {
            var b = new byte[n];
            for (int got = 0; got < n;)
            {
                int k = link.Read(b, got, n - got);
                if (k <= 0) return null;
                got += k;
            }
            return b;
        }

        void Send(byte pcb, byte[] inf)
        {
            if (inf.Length > 255) { Frame(0x01, inf.Take(255).ToArray()); inf = inf.Skip(255).ToArray(); } // a chained first part
            Frame(pcb, inf);
        }

        void Frame(byte pcb, byte[] inf)
        {
            byte[] f = new byte[] { 0x01, pcb, (byte)inf.Length }.Concat(inf).ToArray();
            f = f.Concat(new[] { Lrc(f) }).ToArray();
            link.Write(f, 0, f.Length);
        }

        void Reply(byte[] data) { Send(0x00, data.Concat(new byte[] { 0x90, 0x00 }).ToArray()); }
        void Ok() { Send(0x00, new byte[] { 0x90, 0x00 }); }
        void Status(byte sw1, byte sw2) { Send(0x00, new[] { sw1, sw2 }); }
        static byte Lrc(IEnumerable<byte> b) { return b.Aggregate((byte)0, (x, y) => (byte)(x ^ y)); }

        void Log(string line)
        {
            line = new string(line.Select(c => c < ' ' || c > '~' ? '.' : c).ToArray());
            lock (log) log.Append(DateTime.Now.ToString("HH:mm:ss ")).Append(line).Append('\n');
        }

        static string Shown(byte[] text) { return string.Join(" ", Encoding.UTF8.GetString(text).Split(new[] { ' ', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)); }
        static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s); }
        static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }
        static byte[] Bcd(string hex) { return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray(); }
    }

    internal static class DictionaryExtensions
    {
        public static byte[] Get(this Dictionary<string, byte[]> d, string key) { byte[] v; return d.TryGetValue(key, out v) ? v : null; }
    }
}
