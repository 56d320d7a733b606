// Stand-in for the programmable DC power supply (an IT3140 or IT3130 family instrument): its SCPI state.
// A table of the headers InstrModel sends, each with its reset default and range; a few headers that act
// (measure, trace, list run, memories, error queue) are handled by name. STAT:QUES:SIM n is this stand-in's
// own header: it sets the bits STAT:QUES? answers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Instrument
{
    class Setting
    {
        public string Header;
        public char Family;          // 'A' both families, '4' IT3140 only, '3' IT3130 only
        public int Decimals;
        public double Min, Max, Default;
        public string[] Words;       // null: a number; else the words taken (upper-case part = short form)
        public string DefaultWord;
        public bool PerStep;         // LIST:STEP:xxx n,value
    }

    class PowerSupply
    {
        const int StepsMax = 100;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public readonly string Model;
        readonly string serial;
        readonly char family;
        readonly Dictionary<string, Setting> table = new Dictionary<string, Setting>();
        Dictionary<string, object> values = new Dictionary<string, object>();
        readonly Dictionary<string, Dictionary<string, object>> memories = new Dictionary<string, Dictionary<string, object>>();
        readonly Queue<string> errors = new Queue<string>();
        readonly List<string> trace = new List<string>();
        DateTime lastTick = DateTime.UtcNow, lastTrace, listStart;
        double capacity;
        int runStep;

        public PowerSupply(string model, int port)
        {
            Model = model;
            serial = "SN" + port;
            family = model.StartsWith("IT-M313", StringComparison.OrdinalIgnoreCase) && !model.EndsWith("E") ? '3' : '4';
            double v = 60, i = family == '3' ? 10 : 30, p = family == '3' ? 200 : 850;
            foreach (var s in new[] {
                Num("VOLT", 3, 0, v, 5), Num("VOLT:LIM", 3, 0, v, v), Num("VOLT:LIM:LOW", 3, 0, v, 0),
                Num("VOLT:SLEW:POS", 3, 0.001, 1000, 0.1), Num("VOLT:SLEW:NEG", 3, 0.001, 1000, 0.1),
                Num("CURR", 3, 0, i, 1),
                Num("CURR:SLEW:POS", 3, 0.001, 1000, 0.1), Num("CURR:SLEW:NEG", 3, 0.001, 1000, 0.1),
                Num("POW", 2, 0, p, p), Num("RES", 3, 0, 10, 0, '4'),
                Num("VOLT:PROT", 3, 0, v, v), Num("VOLT:PROT:STAT", 0, 0, 1, 0), Num("VOLT:PROT:DEL", 3, 0, 60, 0),
                Num("VOLT:UND:PROT", 3, 0, v, 0), Num("VOLT:UND:PROT:STAT", 0, 0, 1, 0),
                Num("VOLT:UND:PROT:DEL", 3, 0, 60, 0), Num("VOLT:UND:PROT:WARM", 3, 0, 60, 0),
                Num("CURR:PROT", 3, 0, i, i), Num("CURR:PROT:STAT", 0, 0, 1, 0), Num("CURR:PROT:DEL", 3, 0, 60, 0),
                Num("CURR:UND:PROT", 3, 0, i, 0), Num("CURR:UND:PROT:STAT", 0, 0, 1, 0),
                Num("CURR:UND:PROT:DEL", 3, 0, 60, 0), Num("CURR:UND:PROT:WARM", 3, 0, 60, 0),
                Num("POW:PROT", 2, 0, p, p), Num("POW:PROT:STAT", 0, 0, 1, 0), Num("POW:PROT:DEL", 3, 0, 60, 0),
                Word("OUTP:PROT:FOLD", 'A', "OFF", "CC", "CV"), Num("OUTP:PROT:FOLD:DEL", 3, 0, 60, 0),
                Num("OUTP", 0, 0, 1, 0), Num("OUTP:DEL:ON", 3, 0, 60, 0), Num("OUTP:DEL:OFF", 3, 0, 60, 0),
                Word("OUTP:INH:MODE", 'A', "OFF", "LATChing", "LIVE"), Word("OUTP:INH:POL", 'A', "NORMal", "INVerted"),
                Num("OUTP:TIM", 0, 0, 1, 0), Num("OUTP:TIM:DATA", 3, 0.1, 99999, 10, '4'),
                Num("OUTP:TIM:DEL", 3, 0.1, 99999, 10, '3'),
                Word("SYST:POS", '4', "RST", "LAST", "LAST+OFF"), Word("OUTP:PON", '3', "RST", "LAST", "LOFF"),
                Word("FUNC:PRI", 'A', "VOLTage", "CURRent"),
                Word("TRIG:SOUR", 'A', "MANual", "BUS", "EXTernal"), Word("TRIG:EXT:DIR", 'A', "IN", "OUT"),
                Num("SYST:BEEP:STAT", 0, 0, 1, 1), Num("BLE", 0, 0, 1, 1), Num("SENS", 0, 0, 1, 0),
                Word("PAR:ROLE", '3', "SINGle", "MASTer", "SLAVe"), Word("PAR:GRO", '3', "A", "B", "C", "D"),
                Num("PAR:NUMB", 0, 1, 16, 1, '3'), Num("LINK", 0, 0, 1, 0, '3'),
                Word("LINK:MODE", '3', "OUTPut", "VOLTage", "CURRent"), Num("LINK:REF", 3, 0, 100, 0, '3'),
                Num("CHAN", 0, 1, 8, 1, '3'),
                Num("BATT", 0, 0, 1, 0, '3'), Num("BATT:CHAR:VOLT", 3, 0, v, 0, '3'), Num("BATT:CHAR:CURR", 3, 0, i, 0, '3'),
                Num("BATT:CHAR:CIRC", 0, 0, 1, 0, '3'), Num("BATT:CHAR:CIRC:VOLT", 3, 0, v, 0, '3'),
                Num("BATT:STOP:VOLT", 3, 0, v, 0, '3'), Num("BATT:STOP:CURR", 3, 0, i, 0, '3'),
                Num("BATT:STOP:TIME", 0, 0, 86400, 0, '3'), Num("BATT:STOP:CAP", 2, 0, 9999.99, 0, '3'),
                Num("LIST", 0, 0, 1, 0), Word("LIST:FUNC", 'A', "VOLTage", "CURRent"), Num("LIST:REP", 0, 1, 65535, 1),
                Num("LIST:PAUS", 0, 0, 1, 0), Word("LIST:TERM", 'A', "NORMal", "LAST"), Num("LIST:STEP:COUN", 0, 1, StepsMax, 1),
                Step("LIST:STEP:VOLT", 0, v, 0), Step("LIST:STEP:CURR", 0, i, 0),
                Step("LIST:STEP:WIDT", 0.1, 1000, 1), Step("LIST:STEP:SLEW", 0.1, 1000, 0.1),
                Num("TRAC:TIM", 3, 0.001, 3600, 1), Num("TRAC:POIN", 0, 2, 100000, 1000), Num("TRAC:DEL", 3, 0, 3600, 0),
                Word("TRAC:FEED", 'A', "BOTH", "VOLTage", "CURRent"), Word("TRAC:FEED:CONT", 'A', "NEVer", "ALWays"),
                Num("STAT:QUES:SIM", 0, 0, 65535, 0),
            })
                table[s.Header] = s;
        }

        static Setting Num(string h, int decimals, double min, double max, double def, char fam = 'A')
        {
            return new Setting { Header = h, Family = fam, Decimals = decimals, Min = min, Max = max, Default = def };
        }

        // The first word is the reset default.
        static Setting Word(string h, char fam, params string[] words)
        {
            return new Setting { Header = h, Family = fam, Words = words, DefaultWord = words[0] };
        }

        static Setting Step(string h, double min, double max, double def)
        {
            var s = Num(h, 3, min, max, def);
            s.PerStep = true;
            return s;
        }

        /// <summary>Runs one line (units separated by ';'); the answers joined by ';', or null.</summary>
        public string Execute(string line)
        {
            lock (this)
            {
                Tick();
                var answers = new List<string>();
                foreach (var unit in line.Split(';'))
                {
                    var u = unit.Trim();
                    if (u.Length == 0) continue;
                    int sp = u.IndexOfAny(new[] { ' ', '\t' });
                    var head = sp < 0 ? u : u.Substring(0, sp);
                    var arg = sp < 0 ? "" : u.Substring(sp + 1).Trim();
                    var answer = Run(Normalize(head), head.EndsWith("?"), arg);
                    if (answer != null) answers.Add(answer);
                }
                return answers.Count > 0 ? string.Join(";", answers) : null;
            }
        }

        string Run(string h, bool query, string arg)
        {
            switch (query ? h + "?" : h)
            {
                case "*IDN?": return $"Stand-in,{Model},{serial},1.00";
                case "*RST": values.Clear(); trace.Clear(); capacity = 0; runStep = 0; return null;
                case "*CLS": errors.Clear(); return null;
                case "*OPC?": return "1";
                case "*SAV": return Store("*SAV", arg, k => true);
                case "*RCL": return Recall("*SAV", arg);
                case "LIST:SAVE": return Store("LIST", arg, k => k.StartsWith("LIST:"));
                case "LIST:REC": return Recall("LIST", arg);
                case "SYST:ERR?": return errors.Count > 0 ? errors.Dequeue() : "0,\"No error\"";
                // In this stub, TRIG changes nothing, unlike SCPI instruments, where it raises a
                // trigger event. A list run here starts when LIST is set to 1.
                case "SYST:REM": case "SYST:LOC": case "TRIG": return null;
                case "STAT:QUES?": return Answer("STAT:QUES:SIM");
                case "PROT:CLE": values["STAT:QUES:SIM"] = 0.0; return null;
                case "FETC?":
                    // Answers the set values (zero with the output off, the step value while a
                    // list runs) rather than a measured output, which on a real supply depends on
                    // the load.
                    return $"{F("VOLT", Voltage())},{F("CURR", Current())},{F("POW", Voltage() * Current())}";
                case "FETC:CAP?": return F("VOLT", capacity);
                case "TRAC:CLE": trace.Clear(); return null;
                case "TRAC:POIN:ACT?": return trace.Count.ToString(Inv);
                case "TRAC:DATA?": var data = string.Join(",", trace); trace.Clear(); return data;
            }
            return Setting(h, query, arg);
        }

        string Setting(string h, bool query, string arg)
        {
            if (!table.TryGetValue(h, out var s) || (s.Family != 'A' && s.Family != family))
                return Error(-113, "Undefined header");
            var args = arg.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToList();
            var key = h;
            if (s.PerStep)
            {
                if (args.Count == 0 || !int.TryParse(args[0], out int n) || n < 1 || n > StepsMax)
                    return Error(-222, "Data out of range");
                key = h + ":" + n;
                args.RemoveAt(0);
            }
            var word = args.Count > 0 ? Normalize(args[0]) : "";
            if (query)
            {
                if (s.Words == null && word == "MAX") return F(h, s.Max);
                if (s.Words == null && word == "MIN") return F(h, s.Min);
                return Answer(key);
            }
            if (s.Words != null)
            {
                var w = s.Words.FirstOrDefault(c => Matches(c, arg));
                if (w == null) return Error(-224, "Illegal parameter value");
                values[key] = w;
            }
            else
            {
                double d;
                if (word == "MAX") d = s.Max;
                else if (word == "MIN") d = s.Min;
                else if (args.Count != 1 || !double.TryParse(args[0], NumberStyles.Float, Inv, out d))
                    return Error(-104, "Data type error");
                if (d < s.Min || d > s.Max)
                    return Error(-222, "Data out of range");
                values[key] = s.Decimals == 0 ? Math.Round(d) : d;
            }
            var now = DateTime.UtcNow;
            if (h == "TRAC:FEED:CONT") lastTrace = now;
            if (h == "LIST") listStart = now;
            if (h == "BATT") capacity = 0;
            return null;
        }

        string Store(string kind, string arg, Func<string, bool> which)
        {
            if (!int.TryParse(arg, out int slot) || slot < 0) return Error(-222, "Data out of range");
            memories[kind + slot] = values.Where(p => which(p.Key)).ToDictionary(p => p.Key, p => p.Value);
            return null;
        }

        string Recall(string kind, string arg)
        {
            if (!int.TryParse(arg, out int slot) || !memories.TryGetValue(kind + slot, out var saved))
                return Error(-224, "Illegal parameter value");
            if (kind == "LIST")
                foreach (var k in values.Keys.Where(k => k.StartsWith("LIST:")).ToList()) values.Remove(k);
            else
            {
                var output = Get("OUTP");
                values.Clear();
                values["OUTP"] = output;
            }
            foreach (var p in saved)
                if (kind == "LIST" || p.Key != "OUTP") values[p.Key] = p.Value;
            return null;
        }

        // Brings the time-driven state up to now: capacity while the output is on, the end of a list run, trace points.
        void Tick()
        {
            var now = DateTime.UtcNow;
            // Capacity adds up the set current over time, not a measured current as a real supply
            // would.
            if (Get("OUTP") == 1) capacity += Current() * (now - lastTick).TotalSeconds / 3600;
            lastTick = now;
            if (Get("LIST") == 1)
            {
                int count = (int)Get("LIST:STEP:COUN");
                double pass = 0;
                for (int k = 1; k <= count; k++) pass += Get("LIST:STEP:WIDT:" + k) + Get("LIST:STEP:SLEW:" + k);
                double t = (now - listStart).TotalSeconds;
                if (t >= pass * Get("LIST:REP"))
                {
                    values["LIST"] = 0.0;
                    runStep = 0;
                    if (Text("LIST:TERM") == "LAST")
                        values[ListVolts() ? "VOLT" : "CURR"] = Get((ListVolts() ? "LIST:STEP:VOLT:" : "LIST:STEP:CURR:") + count);
                }
                else
                {
                    t %= pass;
                    for (runStep = 1; runStep < count; runStep++)
                    {
                        t -= Get("LIST:STEP:WIDT:" + runStep) + Get("LIST:STEP:SLEW:" + runStep);
                        if (t < 0) break;
                    }
                }
            }
            if (Text("TRAC:FEED:CONT") == "ALWays")
            {
                double period = Get("TRAC:TIM");
                long n = (long)((now - lastTrace).TotalSeconds / period);
                lastTrace = lastTrace.AddSeconds(n * period);
                for (long k = 0; k < n && trace.Count < Get("TRAC:POIN"); k++)
                    trace.Add(F("VOLT", Voltage()) + " " + F("CURR", Current()));
            }
        }

        bool ListVolts()
        {
            return Text("LIST:FUNC") == "VOLTage";
        }

        double Voltage()
        {
            if (Get("OUTP") != 1) return 0;
            return Get("LIST") == 1 && ListVolts() ? Get("LIST:STEP:VOLT:" + runStep) : Get("VOLT");
        }

        double Current()
        {
            if (Get("OUTP") != 1) return 0;
            return Get("LIST") == 1 && !ListVolts() ? Get("LIST:STEP:CURR:" + runStep) : Get("CURR");
        }

        Setting SettingOf(string key)
        {
            return table.TryGetValue(key, out var s) ? s : table[key.Substring(0, key.LastIndexOf(':'))];
        }

        double Get(string key)
        {
            return values.TryGetValue(key, out var v) ? (double)v : SettingOf(key).Default;
        }

        string Text(string key)
        {
            return values.TryGetValue(key, out var v) ? (string)v : SettingOf(key).DefaultWord;
        }

        string Answer(string key)
        {
            var s = SettingOf(key);
            return s.Words != null ? Text(key) : F(s.Header, Get(key));
        }

        string F(string header, double d)
        {
            return d.ToString("F" + table[header].Decimals, Inv);
        }

        string Error(int code, string message)
        {
            errors.Enqueue($"{code},\"{message}\"");
            return null;
        }

        // SCPI keyword short form: the first four letters, or three when the fourth is a vowel.
        static string Normalize(string header)
        {
            var keys = header.Trim().TrimStart(':').TrimEnd('?').ToUpperInvariant().Split(':');
            for (int i = 0; i < keys.Length; i++)
                if (keys[i].Length > 4 && !keys[i].StartsWith("*"))
                    keys[i] = keys[i].Substring(0, "AEIOU".IndexOf(keys[i][3]) >= 0 ? 3 : 4);
            return string.Join(":", keys);
        }

        // A word is taken in its long form or its short form (its upper-case part), case-blind.
        static bool Matches(string choice, string input)
        {
            var shortForm = new string(choice.TakeWhile(c => !char.IsLower(c)).ToArray());
            return input.Equals(choice, StringComparison.OrdinalIgnoreCase) || input.Equals(shortForm, StringComparison.OrdinalIgnoreCase);
        }
    }
}
