/*
 * Drives one programmable DC source over VISA with SCPI text commands, or imitates it when built
 * in simulation mode. Nearly every setting is a property whose getter goes through GetProperty and
 * whose setter goes through SetProperty. Those two consult a shared key-value cache (SimCache)
 * when simulating or when Cache is on, and otherwise talk to the instrument through Printf, Queryf
 * or Query. Those three serialize on a lock on this object, append the newline terminator, and
 * follow each exchange with an error-queue check. Initialize must run before real I/O: it opens
 * the session, reads *IDN? to pick the family, then loads the limits that initRange seeds and
 * GetRange refreshes.
 */
using ZENRORIX.Converters;
using ZENRORIX.Models;
using Ivi.Visa;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace ZENRORIX.Models {
    public partial class InstrModel {
        /// <summary>
        /// Pairs a family with the model strings listed for it; the params array is copied into the
        /// list name by name, so a call with no names leaves the list empty.
        /// </summary>
        public class SupportModel {
            public SupportFamily family;
            public List<string> models = new List<string> { };
            public SupportModel(SupportFamily f, params string[] m) {
                this.family = f;
                foreach (var n in m) {
                    models.Add(n);
                }
            }
        };
        /// <summary>
        /// Builds a simulated instrument. Simulate is set true here, and only the constructors set
        /// it, so every property then answers from SimCache and no session is ever opened. Model is
        /// filled only for the two families tested below; for any other value it stays null.
        /// </summary>
        public InstrModel(SupportFamily f) {
            Category = "";
            Identifier = "(null)";
            Vendor = "ZENRORIX Ltd.";
            // Identity fields get placeholder text because there is no *IDN? reply to read in
            // simulation.
            FirmwareRevision = SerialNumber = Rsrc = "(null)";
            SimulateRandom = new Random();
            SimCache = new ConcurrentDictionary<string, object>();

            // Must come before the Cache assignment below, because the Cache setter checks
            // Simulate.
            Simulate = true;
            // Simulate is already true, so the Cache setter ignores this assignment, and Cache
            // still reports true.
            Cache = false;
            FastSample = false;
            QueryInstrStatus = true;
            Family = f;
            if (f == SupportFamily.IT3140) {
                Model = "IT-M3140";
            } else if (f == SupportFamily.IT3130) {
                Model = "IT-M3130";
            }
            // Seeds the range strings and precision defaults, so limits exist before GetRange
            // runs, or without it.
            initRange();
        }
        /// <summary>
        /// Returns the model for a real instrument. For a simulated one it passes the Lang_Simulate
        /// resource through the Lang_Converter resource to get a display label. FindResource throws
        /// if either key is missing from the application resources.
        /// </summary>
        public String getDefaultName() {
            if (!Simulate) return Model;
            var conv = Application.Current.FindResource("Lang_Converter") as RentaVex.Language.XLanguageConvert;
            var simu = Application.Current.FindResource("Lang_Simulate");
            return conv.Convert(simu, null, null, null).ToString();
        }
        /// <summary>
        /// Builds a real instrument bound to a VISA resource string; no session is opened until
        /// Initialize. Initialize later applies IOTimeoutMilliseconds and Baudrate when it
        /// configures the session.
        /// </summary>
        public InstrModel(string Rsrc) {
            this.Rsrc = Rsrc;
            IOTimeoutMilliseconds = 1000;
            ResetTimeoutMilliseconds = 2000;
            SelfTestTimeoutMilliseconds = 2000;
            Baudrate = 9600;
            Session = null;
            SimulateRandom = new Random();
            SimCache = new ConcurrentDictionary<string, object>();

            // With both Simulate and Cache false, every property read goes to the instrument until
            // Cache is turned on.
            Simulate = false;
            Cache = false;
            FastSample = false;
            QueryInstrStatus = true;
            initRange();
        }
        static InstrModel() {
        }
        /// <summary>
        /// Changes the serial baud rate. An open serial session is updated at once, and Baudrate is
        /// stored so a later Initialize uses it. InterfaceType is filled by Initialize or by a
        /// caller. For any interface other than Serial this returns false and changes nothing.
        /// </summary>
        public bool setbaud(int v) {
            if (InterfaceType == HardwareInterfaceType.Serial) {
                var session = Session as ISerialSession;
                if (session != null) {
                    session.BaudRate = v;
                }
                Baudrate = v;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads a cached value when the cache is active. On a miss, or when neither Simulate nor
        /// Cache holds, value is the default and the result is false. The stored object is cast to
        /// T, so a key must be written and read with the same type; LinkState, for example, stores
        /// an int and reads an int.
        /// </summary>
        bool GetSimCachedProperty<T>(string key, T defaultValue, out T value) {
            value = defaultValue;
            if ((Simulate || Cache) && SimCache != null) {
                if (SimCache.TryGetValue(key, out var v)) {
                    value = (T)v;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Stores or replaces the value under key when the cache is active. Otherwise it does
        /// nothing, which is why the OutputEnabled setter can call it without a guard.
        /// </summary>
        void SetSimCachedProperty<T>(string key, T value) {
            if ((Simulate || Cache) && SimCache != null) {
                SimCache.AddOrUpdate(key, value, (k, v) => value);
            }
        }
        /// <summary>
        /// *OPC? answers only after pending operations finish, so reading its integer reply makes
        /// the caller wait for the instrument; the value itself is discarded.
        /// </summary>
        public void CheckOpc() {
            int opc = 0;
            Queryf("*OPC?\n", "%d", out opc);
        }
        /// <summary>
        /// Stores the current setup in the numbered memory; the index is formatted as a plain
        /// integer.
        /// </summary>
        public void Save(int index) {
            Printf(String.Format("*SAV {0}\n", index));
        }
        /// <summary>
        /// Recalls a stored setup, then blocks on *OPC? so that later commands see the recalled
        /// state.
        /// </summary>
        public void Recall(int index) {
            Printf(String.Format("*RCL {0}\n", index));
            CheckOpc();
        }
        /// <summary>
        /// Reads the instrument's error queue after a command and logs any entry together with the
        /// command that preceded it. It runs only for a live session with QueryInstrStatus on;
        /// otherwise it reports success without I/O. Queryf, Query and Printf call it while they
        /// already hold the lock on this object.
        /// </summary>
        bool CheckInstrStatus(string cmd) {
            if (QueryInstrStatus && !Simulate && Session != null) {
                int error;
                bool ret = true;
                do {
                    // Strips the terminator only so that the logged message stays on one line;
                    // after the first pass there is nothing left to strip.
                    if (cmd.EndsWith("\n"))
                        cmd = cmd.Substring(0, cmd.Length - 1);
                    // Writes the error query directly through FormattedIO, not through Printf, so
                    // the check does not call itself again.
                    FormattedIO.PrintfAndFlush("SYST:ERR?\n");
                    var res = RawIO.ReadString();
                    string msg = (cmd + " => " + res).TrimEnd();
                    // The error number is the text before the first comma. If it does not parse,
                    // error is 0 and the loop ends as success.
                    int.TryParse(res.Split(',')[0], out error);
                    if (error != 0) {
                        ret = false;
                        Logger.LogError(msg);
                    } else {
                        ret = true;
                    }
                } while (error < 0);
                return ret;
            }
            return true;
        }

        /// <summary>
        /// Shared read path for settings. A cache hit returns at once with no I/O. Otherwise a real
        /// instrument is queried when a session is open and, with Cache on, the answer is stored so
        /// the next read is served from memory. In simulation a miss yields the default, so
        /// VoltageSet reads 5.0 until something is written.
        /// </summary>
        void GetProperty<T>(string key, string command, string format, T defaultValue, out T value) {
            value = defaultValue;
            // Cache already means Simulate || _Cache, so this test passes in simulation or with
            // caching enabled.
            if ((Simulate || Cache) && GetSimCachedProperty(key, defaultValue, out value)) {
                return;
            }
            if (!Simulate) {
                if (Session != null) {
                    // Without a session the query is skipped and value keeps the default assigned
                    // above.
                    Queryf(command, format, out value);
                }
                // The value is stored even when no query ran, so with Cache on and no session the
                // default itself becomes the cached value.
                if (Cache) {
                    SetSimCachedProperty(key, value);
                }
            }
            // Only reference types such as string can be null here. The default is put back so
            // that string callers such as Foldback and InhibitMode can call ToLower on the result.
            if (value == null) {
                value = defaultValue;
            }
        }
        /// <summary>
        /// Shared write path. It records the value in the cache when the cache is active, then
        /// sends the command to a live instrument. With Cache on, the cache therefore holds what
        /// was written, whatever the instrument makes of it. The cached value is the argument
        /// passed in, which for enum settings is the SCPI keyword, not the enum.
        /// </summary>
        void SetProperty<T>(string key, string command, T value) {
            if (Simulate || Cache) {
                SetSimCachedProperty(key, value);
            }
            if (!Simulate && Session != null) {
                Printf(command);
            }
        }
        #region External
        /// <summary>
        /// Master/slave role of paralleled units, IT3130 family only. On other families the getter
        /// sees null and returns Single without I/O, and the setter does nothing.
        /// </summary>
        public ZENRORIX.Enums.ParallelRoleEnum ParallelRole {
            get {
                string number = null;
                if (Family == SupportFamily.IT3130)
                    GetProperty("ParallelRole", "PAR:ROLE?\n", "%s", "single", out number);
                // Short and long reply forms are accepted case-insensitively. The setter caches
                // SLAV, MAST or SING, so a simulated write of Slave reads back as Slave, and SING
                // falls through to Single.
                if (stringequals(number, "slav") || stringequals(number, "slave"))
                    return ZENRORIX.Enums.ParallelRoleEnum.Slave;
                else if (stringequals(number, "mast") || stringequals(number, "master"))
                    return ZENRORIX.Enums.ParallelRoleEnum.Master;
                else
                    return Enums.ParallelRoleEnum.Single;
            }
            set {
                string n = "SING";
                if (value == ZENRORIX.Enums.ParallelRoleEnum.Master)
                    n = "MAST";
                else if (value == ZENRORIX.Enums.ParallelRoleEnum.Slave)
                    n = "SLAV";
                if (Family == SupportFamily.IT3130)
                    SetProperty("ParallelRole", String.Format("PAR:ROLE {0}\n", n), n);
            }
        }
        /// <summary>
        /// Group letter of paralleled units, IT3130 only. Enum.TryParse is case-sensitive here, and
        /// a failed parse returns the enum's default value. The setter caches value.ToString(), so
        /// a simulated round trip is exact.
        /// </summary>
        public ZENRORIX.Enums.ParallelGroupEnum ParallelGroup {
            get {
                string number = "A";
                if (Family == SupportFamily.IT3130)
                    GetProperty("ParallelGroup", "PAR:GRO?\n", "%s", "A", out number);
                ZENRORIX.Enums.ParallelGroupEnum result;
                Enum.TryParse(number, out result);
                return result;
            }
            set {
                string number = value.ToString();
                if (Family == SupportFamily.IT3130)
                    SetProperty("ParallelGroup", String.Format("PAR:GRO {0}\n", number), number);
            }
        }


        /// <summary>
        /// Number of paralleled units. On families other than IT3130 it reads 1 without I/O, and
        /// the setter does nothing.
        /// </summary>
        public int ParallelNumber {
            get {
                int number = 1;
                if (Family == SupportFamily.IT3130)
                    GetProperty("ParallelNumber", "PAR:NUMB?\n", "%d", 1, out number);
                return number;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("ParallelNumber", String.Format("PAR:NUMB {0}\n", value), value);
            }
        }


        /// <summary>
        /// Sent and cached as 0 or 1 and exposed as a bool; any nonzero reply reads as true.
        /// </summary>
        public bool LinkState {
            get {
                int state = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("LinkState", "LINK?\n", "%d", 0, out state);
                return state != 0;
            }
            set {
                int e = value ? 1 : 0;
                if (Family == SupportFamily.IT3130)
                    SetProperty("LinkState", String.Format("LINK {0}\n", e), e);
            }
        }

        /// <summary>
        /// Parses case-insensitively, so both a long-form reply and a mixed-case cached string can
        /// match an enum name; if nothing matches, the result is the enum's default value. On
        /// families other than IT3130 the empty starting string is parsed.
        /// </summary>
        public ZENRORIX.Enums.LinkModeEnum LinkMode {
            get {
                string number = "";
                if (Family == SupportFamily.IT3130)
                    GetProperty("LinkMode", "LINK:MODE?\n", "%s", "OUTPut", out number);
                ZENRORIX.Enums.LinkModeEnum result;
                Enum.TryParse(number, true, out result);
                return result;
            }
            set {
                string number = value.ToString();
                if (Family == SupportFamily.IT3130)
                    SetProperty("LinkMode", String.Format("LINK:MODE {0}\n", number), number);
            }
        }

        /// <summary>
        /// IT3130 only. double2string formats with the invariant culture, so the command always
        /// uses a dot as the decimal separator.
        /// </summary>
        public double LinkRefer {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("LinkRefer", "LINK:REF?\n", "%f", 0d, out d);
                return d;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("LinkRefer", "LINK:REF " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// Channel number, IT3130 only; other families read 1 and ignore writes.
        /// </summary>
        public int Channel {
            get {
                int number = 1;
                if (Family == SupportFamily.IT3130)
                    GetProperty("Channel", "CHAN?\n", "%d", 1, out number);
                return number;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("Channel", String.Format("CHAN {0}\n", value), value);
            }
        }
        #endregion
        #region Battery
        /// <summary>
        /// Each battery setting in this region follows one pattern. It is IT3130 only and uses a
        /// cache key equal to the property name. On other families the getter returns 0 and the
        /// setter sends nothing.
        /// </summary>
        public double BatteryChargeVoltage {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryChargeVoltage", "BATT:CHAR:VOLT?\n", "%f", 0d, out d);
                return d;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryChargeVoltage", "BATT:CHAR:VOLT " + double2string(value) + "\n", value);
            }
        }
        public double BatteryChargeCurrent {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryChargeCurrent", "BATT:CHAR:CURR?\n", "%f", 0d, out d);
                return d;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryChargeCurrent", "BATT:CHAR:CURR " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// Cycle flag, stored as 0 or 1; any nonzero reply reads as true.
        /// </summary>
        public bool BatteryCircle {
            get {
                int boo = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryCircle", "BATT:CHAR:CIRC?\n", "%d", 0, out boo);
                return boo != 0;
            }
            set {
                int b = value ? 1 : 0;
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryCircle", String.Format("BATT:CHAR:CIRC {0}\n", b), b);
            }
        }
        public double BatteryCircleVoltage {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryCircleVoltage", "BATT:CHAR:CIRC:VOLT?\n", "%f", 0d, out d);
                return d;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryCircleVoltage", "BATT:CHAR:CIRC:VOLT " + double2string(value) + "\n", value);
            }
        }
        public double BatteryStopVoltage {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryStopVoltage", "BATT:STOP:VOLT?\n", "%f", 0d, out d);
                return d;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryStopVoltage", "BATT:STOP:VOLT " + double2string(value) + "\n", value);
            }
        }
        public double BatteryStopCurrent {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryStopCurrent", "BATT:STOP:CURR?\n", "%f", 0d, out d);
                return d;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryStopCurrent", "BATT:STOP:CURR " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// An integer setting, so the command is built with String.Format rather than
        /// double2string.
        /// </summary>
        public int BatteryStopTime {
            get {
                int i = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryStopTime", "BATT:STOP:TIME?\n", "%d", 0, out i);
                return i;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryStopTime", String.Format("BATT:STOP:TIME {0}\n", value), value);
            }
        }
        public double BatteryStopCapacity {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryStopCapacity", "BATT:STOP:CAP?\n", "%f", 0d, out d);
                return d;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryStopCapacity", "BATT:STOP:CAP " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// Read-only and never cached: every read queries the instrument directly. It returns 0 in
        /// simulation, without a session, or on IT3140.
        /// </summary>
        public double BatteryCapactiy {
            get {
                double d = 0;
                if (Family == SupportFamily.IT3130)
                    Queryf("FETC:CAP?\n", "%f", out d);
                return d;
            }

        }
        #endregion
        #region General
        /// <summary>
        /// True only while a VISA session is open; Close clears it.
        /// </summary>
        public bool Initialized {
            get {
                return Session != null;
            }
        }
        /// <summary>
        /// Set only by the constructors, so it never changes for the object's life.
        /// </summary>
        public bool Simulate {
            get;
            private set;
        }
        /// <summary>
        /// When true, every Printf, Query and Queryf on a live session is followed by a SYST:ERR?
        /// round trip. Both constructors start it true.
        /// </summary>
        public bool QueryInstrStatus { get; set; }
        /// <summary>
        /// Backing flag for Cache when not simulating.
        /// </summary>
        private bool _Cache;
        /// <summary>
        /// Shared store for simulated and cached settings, keyed by property name.
        /// ConcurrentDictionary lets threads read and write it without taking the instrument lock.
        /// </summary>
        protected ConcurrentDictionary<string, object> SimCache { get; set; }
        /// <summary>
        /// Always true in simulation. On a real instrument, every assignment first empties
        /// SimCache, so turning caching on or off discards all remembered values and the next reads
        /// go to the instrument.
        /// </summary>
        public bool Cache {
            get {
                return Simulate || _Cache;
            }
            set {
                if (!Simulate) {
                    SimCache.Clear();
                    _Cache = value;
                }
            }
        }
        public bool FastSample { get; set; }

        /// <summary>
        /// Opens and configures the session, identifies the instrument, then loads its limits. The
        /// order matters: the family comes from the *IDN? model, and the limit queries need the
        /// session. A timeout of zero or less becomes 200 ms, used only for the open; after that
        /// IOTimeoutMilliseconds governs I/O. Any failure throws with the session possibly still
        /// open, which is why CanInitialize closes it in finally.
        /// </summary>
        public void Initialize(int timeout = 0) {
            if (Simulate) return;
            if (timeout <= 0)
                timeout = 200;
            Session = GlobalResourceManager.Open(Rsrc, AccessModes.None, timeout);
            if (Session == null) {
                throw new IOException("InitializeIO failed, " + Rsrc + ".");
            }
            Session.TimeoutMilliseconds = IOTimeoutMilliseconds;
            // Reads stop at the termination character and writes assert END, to match the newline
            // that _Printf appends to every command and that _Query strips from every reply.
            this.MessageBasedSession.TerminationCharacterEnabled = true;
            MessageBasedSession.SendEndEnabled = true;
            // 10 is the newline character, the same one _Printf appends and _Query looks for.
            MessageBasedSession.TerminationCharacter = 10;
            InterfaceType = Session.HardwareInterfaceType;
            // Serial links get the stored baud rate, 8 data bits, no parity, read termination on
            // the character set above, RTS and DTR asserted, and XON/XOFF software flow control.
            if (InterfaceType == HardwareInterfaceType.Serial) {
                var session = Session as ISerialSession;
                session.BaudRate = Baudrate;
                session.DataBits = 8;
                session.StopBits = default(SerialStopBitsMode);
                session.Parity = SerialParity.None;
                session.ReadTermination = SerialTerminationMethod.TerminationCharacter;
                session.RequestToSendState = LineState.Asserted;
                session.DataTerminalReadyState = LineState.Asserted;
                session.XOnCharacter = 0x11;
                session.XOffCharacter = 0x13;
                session.ReplacementCharacter = 0;
                session.FlowControl = SerialFlowControlModes.XOnXOff;
            } else if (InterfaceType == HardwareInterfaceType.Gpib) {
                // GPIB sessions get a fixed 1000 ms timeout in place of IOTimeoutMilliseconds.
                Session.TimeoutMilliseconds = 1000;
            }
            // Clears the device's I/O state before identification, so stale output is not mistaken
            // for the *IDN? reply.
            Clear();
            InitializeIdentification();
            SupportFamily f;
            // Model was just filled from *IDN?; an unrecognized model aborts initialization with
            // the session still open.
            if (!getfamily(Model, out f)) {
                throw new Exception($"Unsupported Model {Model}");
            }
            Family = f;
            // Puts the unit in remote and empties its error queue, so later SYST:ERR? checks
            // report only errors from this session's commands.
            ClearErrors();
            InitializeSpecifications();
        }
        public IVisaSession Session { get; set; }
        /// <summary>
        /// Typed views of the same session. Each is null when the session does not implement that
        /// interface, and the ?. chains make FormattedIO and RawIO null when there is no session.
        /// </summary>
        public IMessageBasedSession MessageBasedSession {
            get {
                return Session as IMessageBasedSession;
            }
        }
        public IRegisterBasedSession RegisterBasedSession {
            get {
                return Session as IRegisterBasedSession;
            }
        }
        public IMessageBasedFormattedIO FormattedIO {
            get {
                return MessageBasedSession?.FormattedIO;
            }
        }
        public IMessageBasedRawIO RawIO {
            get {
                return MessageBasedSession?.RawIO;
            }
        }
        /// <summary>
        /// Maps a model string to a family. The IT3140 test runs first, so a name starting
        /// "IT-M313" and ending in "E" counts as IT3140. Other "IT-M313" names, and exactly
        /// "IT-M3100", count as IT3130. Null, empty or unmatched names return false with f set to
        /// IT3140.
        /// </summary>
        public bool getfamily(string a, out SupportFamily f) {
            if (!string.IsNullOrEmpty(a)) {
                if (a == "IT-M3140" || a.StartsWith("IT-M314") || (a.StartsWith("IT-M313") && a.EndsWith("E"))) {
                    f = SupportFamily.IT3140;
                    return true;
                } else if (a == "IT-M3100" || a.StartsWith("IT-M313")) {
                    f = SupportFamily.IT3130;
                    return true;
                }
            }
            f = SupportFamily.IT3140;
            return false;
        }
        /// <summary>
        /// Compares case-insensitively by default. Null and empty count as equal to each other and
        /// to nothing else, so a missing reply never matches a keyword.
        /// </summary>
        bool stringequals(string a, string b, bool ignorecase = true) {
            if (string.IsNullOrEmpty(a)) {
                return string.IsNullOrEmpty(b);
            } else {
                if (ignorecase) {
                    return a.Equals(b, StringComparison.OrdinalIgnoreCase);
                } else {
                    return a.Equals(b);
                }
            }
        }
        /// <summary>
        /// Disposing through ?. and then nulling Session lets this run more than once; afterwards
        /// Initialized is false.
        /// </summary>
        public void Close() {
            Session?.Dispose();
            Session = null;
        }
        /// <summary>
        /// Tests whether the resource opens and identifies as a supported model; the exception
        /// message is logged as a warning. The finally block closes the session in every case, so
        /// even a true result leaves the object unconnected, and Initialize must run again before
        /// use.
        /// </summary>
        public bool CanInitialize(int timeout = 0) {
            try {
                Initialize(timeout);
            } catch (Exception exc) {
                Logger.LogWarn($"Exception:{exc.Message}@{Rsrc}");
                return false;
            } finally {
                Close();
            }
            return true;
        }
        #region Range
        /// <summary>
        /// Decimal places for each quantity. initRange sets voltage and current to 3 and power to
        /// 2, and InitializeSpecifications may replace them using the instrument's minimum values.
        /// </summary>
        public int currentPrec = 3;
        public int capacityPrec = 3;
        public int voltagePrec = 3;
        public int powerPrec = 2;
        /// <summary>
        /// Seeds every range limit with fixed text, so limits can be used in simulation and before
        /// GetRange runs. The limits are strings because GetRange stores the instrument's replies
        /// unchanged.
        /// </summary>
        void initRange() {
            voltagePrec = currentPrec = 3;
            powerPrec = 2;
            MinVolt = ResMin =
            OVPLevelMin = UVPLevelMin =
            VoltageLimitHighMin = VoltageLimitLowMin =
            OCPLevelMin = UCPLevelMin =
            OCPDelayMin = UCPDelayMin = UCPWarmMin =
            OPPLevelMin = OPPDelayMin =
            FoldbackDelayMin =
            OFFDelayMin = ONDelayMin =
            VRiseMin = IRiseMin = VFallMin =
            IFallMin =
            OutputTimerDataMin = WatchDogDelayMin =
            OVPDelayMin = UVPDelayMin = UVPWarmMin =
                "0";
            // MinCurr and later MinPow copy MinVolt, which is "0" at this point.
            MinCurr = MinVolt;
            ListVolMin = ListCurMin =
            BatteryChargeVoltageMin =
            BatteryChargeCurrentMin =
            BatteryCircleVoltageMin =
            BatteryStopVoltageMin =
            BatteryStopCurrentMin =
            BatteryStopTimeMin =
            BatteryStopCapacityMin =
                "0";
            // The list step slew and width minimums start at 0.1, not 0.
            ListSleMin =
            ListWidMin = "0.1";
            MinPow = MinVolt;
            MaxVolt = VoltageLimitHighMax = VoltageLimitLowMax = OVPLevelMax = UVPLevelMax = ListVolMax = BatteryChargeVoltageMax = BatteryCircleVoltageMax = BatteryStopVoltageMax = "1200";
            MaxCurr = OCPLevelMax = UCPLevelMax = ListCurMax = BatteryChargeCurrentMax = BatteryStopCurrentMax = "150";
            OPPLevelMax = MaxPow = "10000";
            ResMax = "10";
            OCPDelayMax = UCPDelayMax = UCPWarmMax =
            OPPDelayMax =
            FoldbackDelayMax =
            OFFDelayMax = ONDelayMax =
            VRiseMax = IRiseMax = VFallMax =
            IFallMax =
            OutputTimerDataMax = WatchDogDelayMax =
            OVPDelayMax = UVPDelayMax = UVPWarmMax =
            ListSleMax =
            ListWidMax =
                "1000";
            // The counts are ints because GetRange reads them with Queryf "%d" instead of as text.
            ListCountMax = 100;
            ListRepeatMax = 65535;
            BatteryStopCapacityMax = "9999.99"; 
            BatteryStopTimeMax = "86400";
        }
        /// <summary>
        /// Replaces the seeded limits with values the instrument reports through the MAX and MIN
        /// query forms. Each reading goes through Query, so it takes the lock and, with
        /// QueryInstrStatus on, an error check. It does nothing in simulation. Without a session
        /// Query returns null, so each limit assigned from it becomes null.
        /// </summary>
        public void GetRange() {
            if (Simulate) return;
            // The two families use different output-timer commands and different list queries, and
            // only IT3130 has link and battery limits.
            if (Family == SupportFamily.IT3140) {
                ResMin = this.Query("RES? MIN");
                ResMax = this.Query("RES? MAX");
                OutputTimerDataMax = this.Query("OUTP:TIM:DATA? MAX");
                OutputTimerDataMin = this.Query("OUTP:TIM:DATA? MIN");
                ListCurMax = this.Query("LIST:STEP:CURR? 1,MAX");
                ListCurMin = this.Query("LIST:STEP:CURR? 1,MIN");
                ListVolMax = this.Query("LIST:STEP:VOLT? 1,MAX");
                ListVolMin = this.Query("LIST:STEP:VOLT? 1,MIN");
            } else if (Family == SupportFamily.IT3130) {
                OutputTimerDataMax = this.Query("OUTP:TIM:DEL? MAX");
                OutputTimerDataMin = this.Query("OUTP:TIM:DEL? MIN");
                LinkReferMax = this.Query("LINK:REF? MAX");
                LinkReferMin = this.Query("LINK:REF? MIN");

                BatteryChargeVoltageMax = this.Query("BATT:CHAR:VOLT? MAX");
                BatteryChargeVoltageMin = this.Query("BATT:CHAR:VOLT? MIN");
                BatteryChargeCurrentMax = this.Query("BATT:CHAR:CURR? MAX");
                BatteryChargeCurrentMin = this.Query("BATT:CHAR:CURR? MIN");
                BatteryStopVoltageMax = this.Query("BATT:STOP:VOLT? MAX");
                BatteryStopVoltageMin = this.Query("BATT:STOP:VOLT? MIN");
                BatteryStopCurrentMax = this.Query("BATT:STOP:CURR? MAX");
                BatteryStopCurrentMin = this.Query("BATT:STOP:CURR? MIN");
                BatteryStopTimeMax = this.Query("BATT:STOP:TIME? MAX");
                BatteryStopTimeMin = this.Query("BATT:STOP:TIME? MIN");
                BatteryStopCapacityMax = this.Query("BATT:STOP:CAP? MAX");
                BatteryStopCapacityMin = this.Query("BATT:STOP:CAP? MIN");

                // The loop body runs once, so only the list limits that match the current list
                // function are read: voltage limits when ListMode is CV, current limits otherwise.
                // The other pair keeps its earlier value. Reading ListMode is itself an instrument
                // query.
                var t = ListMode;
                for (var i = 0; i < 1; i++) {
                    if(t == ZENRORIX.Enums.SourceFunctionEnum.CV) {
                        ListVolMax = this.Query("LIST:STEP:VOLT? 1,MAX");
                        ListVolMin = this.Query("LIST:STEP:VOLT? 1,MIN");
                        t = ZENRORIX.Enums.SourceFunctionEnum.CC;
                    } else {
                        ListCurMax = this.Query("LIST:STEP:CURR? 1,MAX");
                        ListCurMin = this.Query("LIST:STEP:CURR? 1,MIN");
                        t = ZENRORIX.Enums.SourceFunctionEnum.CV;
                    }

                }
            }

            // The limits from here on are read for both families.
            VRiseMax = this.Query("VOLT:SLEW:POS? MAX");
            VRiseMin = this.Query("VOLT:SLEW:POS? MIN");
            VFallMax = this.Query("VOLT:SLEW:NEG? MAX");
            VFallMin = this.Query("VOLT:SLEW:NEG? MIN");
            IRiseMax = this.Query("CURR:SLEW:POS? MAX");
            IRiseMin = this.Query("CURR:SLEW:POS? MIN");
            IFallMax = this.Query("CURR:SLEW:NEG? MAX");
            IFallMin = this.Query("CURR:SLEW:NEG? MIN");
            ONDelayMax = this.Query("OUTP:DEL:ON? MAX");
            ONDelayMin = this.Query("OUTP:DEL:ON? MIN");
            OFFDelayMax = this.Query("OUTP:DEL:OFF? MAX");
            OFFDelayMin = this.Query("OUTP:DEL:OFF? MIN");
            VoltageLimitHighMax = this.Query("VOLT:LIM? MAX");
            VoltageLimitHighMin = this.Query("VOLT:LIM? MIN");
            VoltageLimitLowMax = this.Query("VOLT:LIM:LOW? MAX");
            VoltageLimitLowMin = this.Query("VOLT:LIM:LOW? MIN");
            OVPLevelMax = this.Query("VOLT:PROT? MAX");
            OVPLevelMin = this.Query("VOLT:PROT? MIN");
            OVPDelayMax = this.Query("VOLT:PROT:DEL? MAX");
            OVPDelayMin = this.Query("VOLT:PROT:DEL? MIN");
            UVPLevelMax = this.Query("VOLT:UND:PROT? MAX");
            UVPLevelMin = this.Query("VOLT:UND:PROT? MIN");
            UVPDelayMax = this.Query("VOLT:UND:PROT:DEL? MAX");
            UVPDelayMin = this.Query("VOLT:UND:PROT:DEL? MIN");
            UVPWarmMax = this.Query("VOLT:UND:PROT:WARM? MAX");
            UVPWarmMin = this.Query("VOLT:UND:PROT:WARM? MIN");
            OCPLevelMax = this.Query("CURR:PROT? MAX");
            OCPLevelMin = this.Query("CURR:PROT? MIN");
            OCPDelayMax = this.Query("CURR:PROT:DEL? MAX");
            OCPDelayMin = this.Query("CURR:PROT:DEL? MIN");
            UCPLevelMax = this.Query("CURR:UND:PROT? MAX");
            UCPLevelMin = this.Query("CURR:UND:PROT? MIN");
            UCPDelayMax = this.Query("CURR:UND:PROT:DEL? MAX");
            UCPDelayMin = this.Query("CURR:UND:PROT:DEL? MIN");
            UCPWarmMax = this.Query("CURR:UND:PROT:WARM? MAX");
            UCPWarmMin = this.Query("CURR:UND:PROT:WARM? MIN");
            OPPLevelMax = this.Query("POW:PROT? MAX");
            OPPLevelMin = this.Query("POW:PROT? MIN");
            OPPDelayMax = this.Query("POW:PROT:DEL? MAX");
            OPPDelayMin = this.Query("POW:PROT:DEL? MIN");
            FoldbackDelayMax = this.Query("OUTP:PROT:FOLD:DEL? MAX");
            FoldbackDelayMin = this.Query("OUTP:PROT:FOLD:DEL? MIN");
            ListSleMax = this.Query("LIST:STEP:SLEW? 1,MAX");
            ListSleMin = this.Query("LIST:STEP:SLEW? 1,MIN");
            ListWidMax = this.Query("LIST:STEP:WIDT? 1,MAX");
            ListWidMin = this.Query("LIST:STEP:WIDT? 1,MIN");
            // Queryf writes straight into the int fields, which it would set to 0 if there were no
            // session.
            Queryf("LIST:STEP:COUNt? MAX", "%d", out ListCountMax);
            Queryf("LIST:REP? MAX", "%d", out ListRepeatMax);
        }
        /// <summary>
        /// Output limits as text, filled from the VOLT?, CURR? and POW? MAX/MIN queries in
        /// InitializeSpecifications.
        /// </summary>
        public string MaxVolt { get; set; }
        public string MinVolt { get; set; }
        public string MaxCurr { get; set; }
        public string MinCurr { get; set; }
        public string MaxPow { get; set; }
        public string MinPow { get; set; }
        /// <summary>
        /// Per-setting limits as the instrument reports them: seeded by initRange and refreshed by
        /// GetRange.
        /// </summary>
        public string ResMin;
        public string ResMax;
        public string VRiseMax;
        public string VRiseMin;
        public string VFallMax;
        public string VFallMin;
        public string IRiseMax;
        public string IRiseMin;
        public string IFallMax;
        public string IFallMin;
        public string ONDelayMax;
        public string ONDelayMin;
        public string OFFDelayMax;
        public string OFFDelayMin;
        public string OutputTimerDataMax;
        public string OutputTimerDataMin;
        public string WatchDogDelayMax;
        public string WatchDogDelayMin;
        public string VoltageLimitHighMax;
        public string VoltageLimitHighMin;
        public string VoltageLimitLowMax;
        public string VoltageLimitLowMin;
        public string OVPLevelMax;
        public string OVPLevelMin;
        public string OVPDelayMax;
        public string OVPDelayMin;
        public string UVPLevelMax;
        public string UVPLevelMin;
        public string UVPDelayMax;
        public string UVPDelayMin;
        public string UVPWarmMax;
        public string UVPWarmMin;
        public string OCPLevelMax;
        public string OCPLevelMin;
        public string OCPDelayMax;
        public string OCPDelayMin;
        public string UCPLevelMax;
        public string UCPLevelMin;
        public string UCPDelayMax;
        public string UCPDelayMin;
        public string UCPWarmMax;
        public string UCPWarmMin;
        public string OPPLevelMax;
        public string OPPLevelMin;
        public string OPPDelayMax;
        public string OPPDelayMin;
        public string FoldbackDelayMax;
        public string FoldbackDelayMin;
        public string ListVolMax;
        public string ListVolMin;
        public string ListCurMax;
        public string ListCurMin;
        public string ListSleMax;
        public string ListSleMin;
        public string ListWidMax;
        public string ListWidMin;
        public int ListCountMax;
        public int ListRepeatMax;
        /// <summary>
        /// initRange does not seed these, so they stay null until GetRange runs on an IT3130
        /// instrument.
        /// </summary>
        public string LinkReferMax;
        public string LinkReferMin;
        public string BatteryChargeVoltageMax;
        public string BatteryChargeVoltageMin;
        public string BatteryChargeCurrentMax;
        public string BatteryChargeCurrentMin;
        public string BatteryCircleVoltageMax;
        public string BatteryCircleVoltageMin;
        public string BatteryStopVoltageMax;
        public string BatteryStopVoltageMin;
        public string BatteryStopCurrentMax;
        public string BatteryStopCurrentMin;
        public string BatteryStopTimeMax;
        public string BatteryStopTimeMin;
        public string BatteryStopCapacityMax;
        public string BatteryStopCapacityMin;
        #endregion
        /// <summary>
        /// Lists VISA resource strings for one interface kind using VISA search patterns; any other
        /// enum value searches all resources with "?*". A failed search is logged, and the result
        /// is an empty list, never null.
        /// </summary>
        public static List<string> FindRsrcs(ZENRORIX.Enums.InterfaceTypeEnum InterfaceTypeEnum) {
            try {
                String keyword = "";
                switch (InterfaceTypeEnum) {
                    case ZENRORIX.Enums.InterfaceTypeEnum.Com:
                        keyword = "ASRL?*INSTR";
                        break;
                    case ZENRORIX.Enums.InterfaceTypeEnum.Gpib:
                        keyword = "GPIB?*INSTR";
                        break;
                    case ZENRORIX.Enums.InterfaceTypeEnum.Usb:
                        keyword = "USB?*INSTR";
                        break;
                    case ZENRORIX.Enums.InterfaceTypeEnum.Lan:
                        // The LAN pattern matches every TCPIP0 resource, not only INSTR resources.
                        keyword = "TCPIP0?*";
                        break;
                    default:
                        keyword = "?*";
                        break;
                }
                return new List<string>(GlobalResourceManager.Find(keyword).Select(Rsrc => Rsrc));
            } catch (Exception exc) {
                Logger.LogWarn($"Exception:{exc.Message}");
            }
            return new List<string>();
        }
        /// <summary>
        /// Filled from *IDN? by InitializeIdentification, or by the simulated constructor.
        /// </summary>
        public string Model { get; private set; }
        /// <summary>
        /// Set by the simulated constructor, or by Initialize from getfamily. For a real instrument
        /// it holds the enum's default until Initialize runs, and most family-gated properties
        /// branch on it.
        /// </summary>
        public SupportFamily Family { get; private set; }
        public string Category { get; private set; }
        public string Vendor { get; private set; }
        public string Rsrc { get; private set; }
        public string Identifier { get; private set; }
        public int Baudrate { get; set; }
        /// <summary>
        /// Filled by Initialize from the opened session; setbaud checks it.
        /// </summary>
        public HardwareInterfaceType InterfaceType { get; set; }
        public string SerialNumber { get; private set; }
        public string FirmwareRevision { get; private set; }
        /// <summary>
        /// Initialize uses this value as the session timeout.
        /// </summary>
        private int IOTimeoutMilliseconds { get; set; }
        private int ResetTimeoutMilliseconds { get; set; }
        private int SelfTestTimeoutMilliseconds { get; set; }

        /// <summary>
        /// Output on/off state. In simulation it reads the cached 0 or 1. Otherwise it always
        /// queries the instrument, skipping the cache even when Cache is on.
        /// </summary>
        public bool OutputEnabled {
            get {
                int v = 0;
                if (Simulate)
                    GetSimCachedProperty("OutputEnabled", 0, out v);
                else
                    Queryf("OUTP?\n", "%d", out v);
                return v != 0;
            }
            set {
                // The cache write comes before the command and does not depend on its outcome, so
                // with Cache on a failed send still leaves the new state cached. Remote is sent
                // first so the instrument accepts the command. Errors from either step are logged,
                // not thrown.
                int v = value ? 1 : 0;
                SetSimCachedProperty("OutputEnabled", v);
                if (!Simulate) {
                    try {
                        Remote();
                        Printf(String.Format("OUTP {0}\n", v));
                    } catch (Exception exc) {
                        Logger.LogError($"Exception:{exc.Message}");
                    }
                }
            }
        }

        public Random SimulateRandom { get; private set; }
        /// <summary>
        /// Fetch all in buff trace
        /// </summary>
        public bool FetchTraceArray(out List<double> V, out List<double> I) {
            // Simulation returns a single point: each set value reduced by a random number of
            // tenths from 0 to 9. For example, VoltageSet 5 and a draw of 3 give |5 - 1.5| = 3.5.
            if (Simulate) {
                V = new List<double>();
                I = new List<double>();
                var v = VoltageSet;
                var i = CurrentSet;
                var noise = SimulateRandom.Next(0, 10);
                for (var j = 0; j < 1; j++) {
                    V.Add(Math.Abs(v - v * (noise / 10.0)));
                    I.Add(Math.Abs(i - i * (noise / 10.0)));
                }
                return true;
            }
            // A real instrument returns its buffered trace as parsed by QueryListOfTrace.
            return QueryListOfTrace("TRAC:DATA?\n", out V, out I);
        }
        /// <summary>
        /// In simulation, subtracts up to 0.01 from the cached set voltage and takes the absolute
        /// value. Because it reads the raw cache, an unset voltage gives a small value near 0
        /// rather than the 5.0 property default.
        /// </summary>
        public double MeasVoltage() {
            double v = 0;
            if (Simulate) {
                GetSimCachedProperty("VoltageSet", 0.0, out v);
                v = Math.Abs(v - (SimulateRandom.NextDouble() / 100.0));
            } else {
                Queryf("MEAS:VOLT?\n", "%f", out v);
            }
            return v;
        }
        /// <summary>
        /// Same scheme as MeasVoltage, applied to the cached set current.
        /// </summary>
        public double MeasCurrent() {
            double v = 0;
            if (Simulate) {
                GetSimCachedProperty("CurrentSet", 0.0, out v);
                v = Math.Abs(v - (SimulateRandom.NextDouble() / 100.0));
            } else {
                Queryf("MEAS:CURR?\n", "%f", out v);
            }
            return v;
        }
        /// <summary>
        /// Returns a random value in the range [0, 0.1).
        /// </summary>
        public double GetRandom() {
            return SimulateRandom.NextDouble() / 10.0;
        }
        /// <summary>
        /// Unlike MeasVoltage, simulation here reads VoltageSet through the property, so an unset
        /// voltage starts from 5.0; it then adds up to 0.1.
        /// </summary>
        public double FetchVoltage() {
            double v = 0;
            if (Simulate) {
                v = VoltageSet + SimulateRandom.NextDouble() / 10.0;
            } else {
                Queryf("FETC:VOLT?\n", "%f", out v);
            }
            return v;
        }
        /// <summary>
        /// Simulation adds up to 0.1 to CurrentSet, which reads 1.0 until written.
        /// </summary>
        public double FetchCurrent() {
            double v = 0;
            if (Simulate) {
                v = CurrentSet + SimulateRandom.NextDouble() / 10.0;
            } else {
                Queryf("FETC:CURR?\n", "%f", out v);
            }
            return v;
        }
        /// <summary>
        /// Reads voltage, current and power in a single MEAS? exchange. The write and the scan
        /// share one lock hold, so no other thread's reply can be read in between; this path skips
        /// the error-queue check. Any exception is logged and leaves all outputs 0. Simulated power
        /// is the product of the two simulated readings.
        /// </summary>
        public void Measure(out double Voltage, out double Current, out double Power) {
            Voltage = Current = Power = 0;
            try {
                if (Simulate) {
                    Voltage = MeasVoltage();
                    Current = MeasCurrent();
                    Power = Voltage * Current;
                } else {
                    lock (this) {
                        _Printf("MEAS?\n");
                        FormattedIO.Scanf("%f,%f,%f", out Voltage, out Current, out Power);
                    }
                }
            } catch (Exception exc) {
                Logger.LogError($"Exception:{exc.Message}");
            }
        }
        /// <summary>
        /// Like Measure, but uses FETC?, which returns the latest readings without starting a new
        /// measurement. Returns false with zero outputs when there is no session or an exception
        /// occurs. ah is computed only in simulation, as current divided by 3600; 1.8 A gives
        /// 0.0005. Real reads leave ah at 0.
        /// </summary>
        public bool Fetch(out double Voltage, out double Current, out double Power, out double ah) {
            Voltage = Current = ah = Power = 0;
            try {
                if (Simulate) {
                    Voltage = FetchVoltage();
                    Current = FetchCurrent();
                    ah = Current / 3600;
                    Power = Voltage * Current;
                } else {
                    if (Session != null) {
                        lock (this) {
                            _Printf("FETC?\n");
                            FormattedIO.Scanf("%f,%f,%f", out Voltage, out Current, out Power);
                        }
                    } else {
                        return false;
                    }
                }
                return true;
            } catch (Exception exc) {
                Logger.LogError($"Exception:{exc.Message}");
            }
            return false;
        }
        #endregion
        #region Control
        /// <summary>
        /// Power-on behavior, with different commands per family. IT3140 writes the enum's
        /// description with SYST:POS and recognizes last+off and last on read. IT3130 writes LOFF,
        /// LAST or RST with OUTP:PON. An unrecognized reply reads as Reset, and any other family
        /// reads Last.
        /// </summary>
        public ZENRORIX.Enums.PowerOnModeEnum PowerOnMode {
            get {
                string m;
                if (Family == SupportFamily.IT3140) {
                    GetProperty("PowerOnMode", "SYST:POS?\n", "%s", "", out m);
                    if (stringequals(m, "last+off"))
                        return ZENRORIX.Enums.PowerOnModeEnum.Last_off;
                    else if (stringequals(m, "last"))
                        return ZENRORIX.Enums.PowerOnModeEnum.Last;
                    else
                        return ZENRORIX.Enums.PowerOnModeEnum.Reset;
                } else if (Family == SupportFamily.IT3130) {
                    GetProperty("PowerOnMode", "OUTP:PON?\n", "%s", "", out m);
                    if (stringequals(m, "loff"))
                        return ZENRORIX.Enums.PowerOnModeEnum.Last_off;
                    else if (stringequals(m, "last"))
                        return ZENRORIX.Enums.PowerOnModeEnum.Last;
                    else
                        return ZENRORIX.Enums.PowerOnModeEnum.Reset;
                } else {
                    return ZENRORIX.Enums.PowerOnModeEnum.Last;
                }
            }
            set {
                // The description is computed for every family but sent unchanged only to IT3140;
                // for IT3130 it is replaced by that family's keywords.
                string m = EnumDescriptionTypeConverter.GetEnumDescription(value);
                if (Family == SupportFamily.IT3140) {
                    SetProperty("PowerOnMode", $"SYST:POS {m}\n", m);
                } else if (Family == SupportFamily.IT3130) {
                    if (value == ZENRORIX.Enums.PowerOnModeEnum.Last_off) {
                        m = "LOFF";
                    } else if (value == ZENRORIX.Enums.PowerOnModeEnum.Last) {
                        m = "LAST";
                    } else {
                        m = "RST";
                    }
                    SetProperty("PowerOnMode", $"OUTP:PON {m}\n", m);
                }
            }
        }
        public ZENRORIX.Enums.SourceFuncModeEnum SourceFuncMode {
            get {
                string m;
                GetProperty("SourceFuncMode", "FUNC:MODE?\n", "%s", "fixed", out m);
                // The setter caches FIXed, List or BATTery. Case-insensitive matching maps BATTery
                // back to Battery through "battery", and FIXed falls through to Fixed.
                if (stringequals(m, "list"))
                    return ZENRORIX.Enums.SourceFuncModeEnum.List;
                else if (stringequals(m, "batt") || stringequals(m, "battery"))
                    return ZENRORIX.Enums.SourceFuncModeEnum.Battery;
                else
                    return ZENRORIX.Enums.SourceFuncModeEnum.Fixed;
            }
            set {
                string m;
                switch (value) {
                    case ZENRORIX.Enums.SourceFuncModeEnum.Fixed:
                        m = "FIXed";
                        break;
                    case ZENRORIX.Enums.SourceFuncModeEnum.List:
                        m = "List";
                        break;
                    case ZENRORIX.Enums.SourceFuncModeEnum.Battery:
                        m = "BATTery";
                        break;
                    default:
                        m = "FIXed";
                        break;
                }
                SetProperty("SourceFuncMode", $"FUNC:MODE {m}\n", m);
            }
        }
        public ZENRORIX.Enums.SourceFunctionEnum FunctionMode {
            get {
                string m;
                GetProperty("FunctionMode", "FUNC:PRI?\n", "%s", "voltage", out m);
                // Any reply other than curr or current, including the default "voltage", reads as
                // CV.
                if (stringequals(m, "curr") || stringequals(m, "current"))
                    return ZENRORIX.Enums.SourceFunctionEnum.CC;
                else
                    return ZENRORIX.Enums.SourceFunctionEnum.CV;

            }
            set {
                string m = "VOLT";
                if (value == ZENRORIX.Enums.SourceFunctionEnum.CC) {
                    m = "CURR";
                }
                SetProperty("FunctionMode", $"FUNC:PRI {m}\n", m);
            }
        }
        public ZENRORIX.Enums.TriggerSourceEnum TriggerSource {
            get {
                string m;
                GetProperty("TriggerSource", "TRIG:SOUR?\n", "%s", "", out m);
                // Only bus and external are recognized; any other reply, including the empty
                // default, reads as Keypad. The setter sends the enum's description text, and
                // EnableFastSample uses it to select Bus.
                if (stringequals(m, "bus"))
                    return ZENRORIX.Enums.TriggerSourceEnum.Bus;
                else if (stringequals(m, "external"))
                    return ZENRORIX.Enums.TriggerSourceEnum.External;
                else
                    return ZENRORIX.Enums.TriggerSourceEnum.Keypad;
            }
            set {
                string m = EnumDescriptionTypeConverter.GetEnumDescription(value);
                SetProperty("TriggerSource", $"TRIG:SOUR {m}\n", m);
            }
        }

        public ZENRORIX.Enums.TriggerExternalDirectionEnum TriggerDirection {
            get {
                string m;
                GetProperty("TriggerDirection", "TRIG:EXT:DIR?\n", "%s", "", out m);
                // Only "in" maps to IN; any other reply, including the empty default, reads as
                // OUT.
                if (stringequals(m, "in"))
                    return ZENRORIX.Enums.TriggerExternalDirectionEnum.IN;
                else
                    return ZENRORIX.Enums.TriggerExternalDirectionEnum.OUT;
            }
            set {
                string m = EnumDescriptionTypeConverter.GetEnumDescription(value);
                SetProperty("TriggerDirection", $"TRIG:EXT:DIR {m}\n", m);
            }
        }
        /// <summary>
        /// Unlike the IT3130-only switches, beeper, bleeder and sense commands are sent for every
        /// family; each is 0 or 1, and any nonzero reply reads as true.
        /// </summary>
        public bool BeeperState {
            get {
                int v;
                GetProperty("BeeperState", "SYST:BEEP:STAT?\n", "%d", 0, out v);
                return v != 0;
            }
            set {
                int v = value ? 1 : 0;
                SetProperty("BeeperState", $"SYST:BEEP:STAT {v}\n", v);
            }
        }
        public bool BleederState {
            get {
                int v;
                GetProperty("BleederState", "BLE?\n", "%d", 0, out v);
                return v != 0;
            }
            set {
                int v = value ? 1 : 0;
                SetProperty("BleederState", $"BLE {v}\n", v);
            }
        }
        public bool SenseState {
            get {
                int v;
                GetProperty("SenseState", "SENS?\n", "%d", 0, out v);
                return v != 0;
            }
            set {
                int v = value ? 1 : 0;
                SetProperty("SenseState", $"SENS {v}\n", v);
            }
        }
        /// <summary>
        /// IT3130 only; other families read false and ignore writes.
        /// </summary>
        public bool WatchDogState {
            get {
                int v = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("WatchDogState", "OUTP:PROT:WDOG?\n", "%d", 0, out v);
                return v != 0;
            }
            set {
                int n = value ? 1 : 0;
                if (Family == SupportFamily.IT3130)
                    SetProperty("WatchDogState", $"OUTP:PROT:WDOG {n}\n", n);
            }
        }
        /// <summary>
        /// IT3130 only. The delay is formatted with the invariant culture, and other families read
        /// 0.
        /// </summary>
        public double WatchDogDelay {
            get {
                double n = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("WatchDogDelay", "OUTP:PROT:WDOG:DEL?\n", "%f", 0d, out n);
                return n;
            }
            set {
                if (Family == SupportFamily.IT3130)
                    SetProperty("WatchDogDelay", "OUTP:PROT:WDOG:DEL " + double2string(value) + "\n", value);
            }
        }
        #endregion
        #region Protect
        /// <summary>
        /// Raw questionable-status register, never cached. Simulation always reports 0, with no
        /// bits set.
        /// </summary>
        public int StatusQuestion {
            get {
                int v;
                if (Simulate) {
                    v = 0;
                } else {
                    Queryf("STAT:QUES?\n", "%d", out v);
                }
                return v;
            }
        }
        /// <summary>
        /// Raw operation-status register, never cached; simulation always reports 0.
        /// </summary>
        public int StatusOperation {
            get {
                int v;
                if (Simulate) {
                    v = 0;
                } else {
                    Queryf("STAT:OPER?\n", "%d", out v);
                }
                return v;
            }
        }
        /// <summary>
        /// Clears a latched protection trip; skipped in simulation or without a session.
        /// </summary>
        public void ClearProtect() {
            if (Simulate || Session == null) return;
            Printf("PROT:CLE\n");
        }
        #endregion
        #region Source
        /// <summary>
        /// [CV,CC] 输出电压
        /// SCPI:VOLTage
        /// </summary>
        public double VoltageSet {
            // The 5.0 default is what simulation reports before any write, and FetchVoltage and
            // FetchTraceArray build their simulated readings from it.
            get {
                double V;
                GetProperty("VoltageSet", "VOLT?\n", "%f", 5.0, out V);
                return V;
            }
            // double2string uses the invariant culture, so 12.5 is sent as "12.5" whatever the
            // system locale.
            set {
                SetProperty("VoltageSet", "VOLT " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 输出电压范围限制
        /// SCPI:VOLTage:LIMit:HIGH
        /// </summary>
        public double VoltageLimitHigh {
            get {
                double V;
                // The 1200 default matches the VoltageLimitHighMax seed in initRange.
                GetProperty("VoltageLimitHigh", "VOLT:LIM?\n", "%f", 1200.0, out V);
                return V;
            }
            set {
                SetProperty("VoltageLimitHigh", "VOLT:LIM " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 输出电压范围限制
        /// SCPI:VOLTage:LIMit:LOW
        /// </summary>
        public double VoltageLimitLow {
            get {
                double V;
                // The int literal 0 is widened, so T is inferred as double and the cache stores a
                // double.
                GetProperty("VoltageLimitLow", "VOLT:LIM:LOW?\n", "%f", 0, out V);
                return V;
            }
            set {
                SetProperty("VoltageLimitLow", "VOLT:LIM:LOW " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 设置上升速率
        /// SCPI:VOLTage:SLEW:POSitive
        /// </summary>
        public double VoltageSlewPositive {
            get {
                double V;
                GetProperty("VoltageSlewPositive", "VOLT:SLEW:POS?\n", "%f", 0.1, out V);
                return V;
            }
            set {
                SetProperty("VoltageSlewPositive", "VOLT:SLEW:POS " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 设置下降速率
        /// SCPI:VOLTage:SLEW:NEGative
        /// </summary>
        public double VoltageSlewNegative {
            get {
                double V;
                GetProperty("VoltageSlewNegative", "VOLT:SLEW:NEG?\n", "%f", 0.1, out V);
                return V;
            }
            set {
                SetProperty("VoltageSlewNegative", "VOLT:SLEW:NEG " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC]功率下降时间
        /// SCPI:OUTPut:PROTection:FOLDback:DELay
        /// </summary>
        public double FoldbackDelay {
            get {
                double V;
                GetProperty("FoldbackDelay", "OUTP:PROT:FOLD:DEL?\n", "%f", 0.0, out V);
                return V;
            }
            set {
                SetProperty("FoldbackDelay", "OUTP:PROT:FOLD:DEL " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 功率下降
        /// CC：当功率超出限值将转到CC模式。CV：当功率超出限值将转到CV模式。
        /// SCPI:OUTPut:PROTection:FOLDback
        /// </summary>
        public ZENRORIX.Enums.FoldbackEnum Foldback {
            get {
                string V;
                GetProperty("Foldback", "OUTP:PROT:FOLD?\n", "%s", "OFF", out V);
                // Lowercasing lets both an instrument reply and the setter's cached CC, CV or OFF
                // be compared with lowercase keywords. Anything else, including OFF, reads as OFF.
                V = V.ToLower();
                if (V.CompareTo("cc") == 0)
                    return ZENRORIX.Enums.FoldbackEnum.CC;
                else if (V.CompareTo("cv") == 0)
                    return ZENRORIX.Enums.FoldbackEnum.CV;
                else
                    return ZENRORIX.Enums.FoldbackEnum.OFF;
            }
            set {
                string s;
                switch (value) {
                    case ZENRORIX.Enums.FoldbackEnum.CC:
                        s = "CC";
                        break;
                    case ZENRORIX.Enums.FoldbackEnum.CV:
                        s = "CV";
                        break;
                    default:
                        s = "OFF";
                        break;
                }
                SetProperty("Foldback", "OUTP:PROT:FOLD " + s + "\n", s);
            }
        }
        /// <summary>
        /// [CV,CC] 输出电流
        /// SCPI:CURRent
        /// </summary>
        public double CurrentSet {
            get {
                double V;
                // The 1.0 default is the simulated current before any write.
                GetProperty("CurrentSet", "CURR?\n", "%f", 1.0, out V);
                return V;
            }
            set {
                SetProperty("CurrentSet", "CURR " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 触发电流
        /// SCPI:CURRent:TRIGgered
        /// </summary>
        public double CurrentTriggered {
            get {
                double V;
                // Reads 0 in simulation until written.
                GetProperty("CurrentTriggered", "CURR:TRIG?\n", "%f", 0, out V);
                return V;
            }
            set {
                SetProperty("CurrentTriggered", "CURR:TRIG " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 设置上升速率
        /// SCPI:CURRent:SLEW:POSitive
        /// </summary>
        public double CurrentSlewPositive {
            get {
                double V;
                GetProperty("CurrentSlewPositive", "CURR:SLEW:POS?\n", "%f", 0.1, out V);
                return V;
            }
            set {
                SetProperty("CurrentSlewPositive", "CURR:SLEW:POS " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 设置下降速率       
        /// SCPI:CURRent:SLEW:NEGative
        /// </summary>
        public double CurrentSlewNegative {
            get {
                double V;
                GetProperty("CurrentSlewNegative", "CURR:SLEW:NEG?\n", "%f", 0.1, out V);
                return V;
            }
            set {
                SetProperty("CurrentSlewNegative", "CURR:SLEW:NEG " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 输出功率
        /// SCPI:POWer
        /// </summary>
        public double Power {
            get {
                double V;
                // Simulation reports 1000 until a value is written.
                GetProperty("Power", "POW?\n", "%f", 1000d, out V);
                return V;
            }
            set {
                SetProperty("Power", "POW " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// IT3140 only, the reverse of the link and battery settings; IT3130 reads 0 and ignores
        /// writes.
        /// </summary>
        public double Resistance {
            get {
                double r = 0;
                if (Family == SupportFamily.IT3140)
                    GetProperty("Resistance", "RES?\n", "%f", 0, out r);
                return r;
            }
            set {
                if (Family == SupportFamily.IT3140)
                    SetProperty("Resistance", "RES " + double2string(value) + "\n", value);
            }
        }
        #endregion
        #region Protect       
        /// <summary>
        /// [CV,CC] 过压保护开关
        /// SCPI:VOLTage:PROTection:STATe
        /// </summary>
        public bool OVPEnabled {
            // Each protection switch is 0 or 1 on the wire and in the cache, and any nonzero reply
            // reads as enabled.
            get {
                int b;
                GetProperty("OVPEnabled", "VOLT:PROT:STAT?\n", "%d", 0, out b);
                return b != 0;
            }
            set {
                int n = value ? 1 : 0;
                SetProperty("OVPEnabled", $"VOLT:PROT:STAT {n}\n", n);
            }
        }
        /// <summary>
        /// [CV,CC] 过压保护阈值
        /// SCPI:VOLTage:PROTection
        /// </summary>
        public double OVPLevel {
            get {
                double V;
                // The 1200 default matches the OVPLevelMax seed in initRange.
                GetProperty("OVPLevel", "VOLT:PROT?\n", "%f", 1200.0, out V);
                return V;
            }
            set {
                SetProperty("OVPLevel", "VOLT:PROT " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 过压保护延迟时间
        /// SCPI:VOLTage:PROTection:DELay
        /// </summary>
        public double OVPDelay {
            get {
                double V;
                // Simulation reports 10 until written; the other protection delays use the same
                // default.
                GetProperty("OVPDelay", "VOLT:PROT:DEL?\n", "%f", 10.0, out V);
                return V;
            }
            set {
                SetProperty("OVPDelay", "VOLT:PROT:DEL " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 欠压保护开关
        /// SCPI:VOLTage:UNDervoltage:PROTection:STATe
        /// </summary>
        public bool UVPEnabled {
            get {
                int b;
                GetProperty("UVPEnabled", "VOLT:UND:PROT:STAT?\n", "%d", 0, out b);
                return b != 0;
            }
            set {
                int n = value ? 1 : 0;
                SetProperty("UVPEnabled", $"VOLT:UND:PROT:STAT {n}\n", n);
            }
        }
        /// <summary>
        /// [CV,CC] 欠压保护阈值
        /// SCPI:VOLTage:UNDervoltage:PROTection
        /// </summary>
        public double UVPLevel {
            get {
                double V;
                GetProperty("UVPLevel", "VOLT:UND:PROT?\n", "%f", 0.0, out V);
                return V;
            }
            set {
                SetProperty("UVPLevel", "VOLT:UND:PROT " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 欠压保护延迟时间
        /// SCPI:VOLTage:UNDervoltage:PROTection:DELay
        /// </summary>
        public double UVPDelay {
            get {
                double V;
                GetProperty("UVPDelay", "VOLT:UND:PROT:DEL?\n", "%f", 10.0, out V);
                return V;
            }
            set {
                SetProperty("UVPDelay", "VOLT:UND:PROT:DEL " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 欠压保护延迟上电时间
        /// SCPI:VOLTage:UNDervoltage:PROTection:WARMining
        /// </summary>
        public double UVPWarm {
            get {
                double V;
                GetProperty("UVPWarm", "VOLT:UND:PROT:WARM?\n", "%f", 10.0, out V);
                return V;
            }
            set {
                SetProperty("UVPWarm", "VOLT:UND:PROT:WARM " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 过流保护开关
        /// SCPI:CURRent:PROTection:STATe
        /// </summary>
        public bool OCPEnabled {
            get {
                int b;
                GetProperty("OCPEnabled", "CURR:PROT:STAT?\n", "%d", 0, out b);
                return b != 0;
            }
            set {
                int n = value ? 1 : 0;
                SetProperty("OCPEnabled", $"CURR:PROT:STAT {n}\n", n);
            }
        }
        /// <summary>
        /// [CV,CC] 过流保护阈值
        /// SCPI:CURRent:PROTection
        /// </summary>
        public double OCPLevel {
            get {
                double A;
                // The 150 default matches the OCPLevelMax seed.
                GetProperty("OCPLevel", "CURR:PROT?\n", "%f", 150.0, out A);
                return A;
            }
            set {
                SetProperty("OCPLevel", "CURR:PROT " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 过流保护延迟时间
        /// SCPI:CURRent:PROTection:DELay
        /// </summary>
        public double OCPDelay {
            get {
                double V;
                GetProperty("OCPDelay", "CURR:PROT:DEL?\n", "%f", 10.0, out V);
                return V;
            }
            set {
                SetProperty("OCPDelay", "CURR:PROT:DEL " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 欠流保护开关
        /// SCPI:CURRent:UNDercurrent:PROTection:STATe
        /// </summary>
        public bool UCPEnabled {
            get {
                int b;
                GetProperty("UCPEnabled", "CURR:UND:PROT:STAT?\n", "%d", 0, out b);
                return b != 0;
            }
            set {
                int n = value ? 1 : 0;
                SetProperty("UCPEnabled", $"CURR:UND:PROT:STAT {n}\n", n);
            }
        }
        /// <summary>
        /// [CV,CC] 欠流保护阈值
        /// SCPI:CURRent:UNDercurrent:PROTection
        /// </summary>
        public double UCPLevel {
            get {
                double d;
                GetProperty("UCPLevel", "CURR:UND:PROT?\n", "%f", 0.0, out d);
                return d;
            }
            set {
                SetProperty("UCPLevel", "CURR:UND:PROT " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 欠流保护延迟时间
        /// SCPI:CURRent:UNDercurrent:PROTection:DELay
        /// </summary>
        public double UCPDelay {
            get {
                double d;
                GetProperty("UCPDelay", "CURR:UND:PROT:DEL?\n", "%f", 10.0, out d);
                return d;
            }
            set {
                SetProperty("UCPDelay", "CURR:UND:PROT:DEL " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 欠流保护延迟上电时间
        /// SCPI:CURRent:UNDercurrent:PROTection:WARMining
        /// </summary>
        public double UCPWarm {
            get {
                double V;
                GetProperty("UCPWarm", "CURR:UND:PROT:WARM?\n", "%f", 10.0, out V);
                return V;
            }
            set {
                SetProperty("UCPWarm", "CURR:UND:PROT:WARM " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 过功率保护开关
        /// SCPI:POWer:PROTection:STATe
        /// </summary>
        public bool OPPEnabled {
            get {
                int b;
                GetProperty("OPPEnabled", "POW:PROT:STAT?\n", "%d", 0, out b);
                return b != 0;
            }
            set {
                int n = value ? 1 : 0;
                SetProperty("OPPEnabled", $"POW:PROT:STAT {n}\n", n);
            }
        }
        /// <summary>
        /// [CV,CC] 过功率保护阈值
        /// SCPI:POWer:PROTection
        /// </summary>
        public double OPPLevel {
            get {
                double d;
                // The 10000 default matches the OPPLevelMax seed.
                GetProperty("OPPLevel", "POW:PROT?\n", "%f", 10000.0, out d);
                return d;
            }
            set {
                SetProperty("OPPLevel", "POW:PROT " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 过功率保护延迟时间
        /// SCPI:POWer:PROTection:DELay
        /// </summary>
        public double OPPDelay {
            get {
                double d;
                GetProperty("OPPDelay", "POW:PROT:DEL?\n", "%f", 10.0, out d);
                return d;
            }
            set {
                SetProperty("OPPDelay", "POW:PROT:DEL " + double2string(value) + "\n", value);
            }
        }
        #endregion
        #region Timing and Triggering       
        /// <summary>
        /// [CV,CC] 设置OutputStatus=ON的延迟闭合动作时间
        /// SCPI:OUTPut:DELay:ON
        /// </summary>
        public double OutputOnDelay {
            get {
                double d;
                // Reads 0.1 in simulation until written; OutputOffDelay uses the same default.
                GetProperty("OutputOnDelay", "OUTP:DEL:ON?\n", "%f", 0.1, out d);
                return d;
            }
            set {
                SetProperty("OutputOnDelay", "OUTP:DEL:ON " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 设置OutputStatus=OFF的延迟闭合动作时间
        /// SCPI:OUTPut:DELay:OFF
        /// </summary>
        public double OutputOffDelay {
            get {
                double d;
                GetProperty("OutputOffDelay", "OUTP:DEL:OFF?\n", "%f", 0.1, out d);
                return d;
            }
            set {
                SetProperty("OutputOffDelay", "OUTP:DEL:OFF " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [CV,CC] 设置DC输入端BNC（3）的输入功能模式
        /// SCPI:OUTPut:INHibit:MODE
        /// </summary>
        public ZENRORIX.Enums.InhibitModeEnum InhibitMode {
            get {
                string d;
                GetProperty("InhibitMode", "OUTP:INH:MODE?\n", "%s", "LIVE", out d);
                // Lowercasing makes the setter's cached LATChing and LIVE match "latching" and
                // "live". An OFF reply, or any unknown text, reads as Off.
                d = d.ToLower();
                if (d.CompareTo("live") == 0)
                    return ZENRORIX.Enums.InhibitModeEnum.Living;
                else if (d.CompareTo("latching") == 0)
                    return ZENRORIX.Enums.InhibitModeEnum.Latch;
                else
                    return ZENRORIX.Enums.InhibitModeEnum.Off;
            }
            set {
                string s;
                switch (value) {
                    case ZENRORIX.Enums.InhibitModeEnum.Latch:
                        s = "LATChing";
                        break;
                    case ZENRORIX.Enums.InhibitModeEnum.Living:
                        s = "LIVE";
                        break;
                    default:
                        s = "OFF";
                        break;
                }
                SetProperty("InhibitMode", $"OUTP:INH:MODE {s}\n", s);
            }
        }
        /// <summary>
        /// [CV,CC] 设置DC输入端BNC（3）触发的输入逻辑
        /// SCPI:OUTPut:INHibit:POLarity
        /// </summary>
        public ZENRORIX.Enums.InhibitPolarityEnum InhibitPolarity {
            get {
                string s;
                GetProperty("InhibitPolarity", "OUTP:INH:POL?\n", "%s", "NORMal", out s);
                s = s.ToLower();
                // The text is lowercased before comparison, so the cached INVerted becomes
                // "inverted" and maps to Inverted; any other text falls back to Normal.
                if (s.Equals("normal", StringComparison.OrdinalIgnoreCase))
                    return ZENRORIX.Enums.InhibitPolarityEnum.Normal;
                else if (s.CompareTo("inverted") == 0)
                    return ZENRORIX.Enums.InhibitPolarityEnum.Inverted;
                else
                    return ZENRORIX.Enums.InhibitPolarityEnum.Normal;
            }
            set {
                string s;
                if (value == ZENRORIX.Enums.InhibitPolarityEnum.Inverted) {
                    s = "INVerted";
                } else {
                    s = "NORMal";
                }
                SetProperty("InhibitPolarity", $"OUTP:INH:POL {s}\n", s);
            }
        }
        /// <summary>
        /// [CV,CC] 设置输出定时功能
        /// SCPI:OUTPut:TIMEr
        /// </summary>
        public bool OutputTimerState {
            get {
                int f;
                GetProperty("OutputTimerState", "OUTP:TIM?\n", "%d", 0, out f);
                return f != 0;
            }
            set {
                int f = value ? 1 : 0;
                SetProperty("OutputTimerState", $"OUTP:TIM {f}\n", f);
            }
        }
        /// <summary>
        /// [CV,CC] 设置输出定时的时间
        /// SCPI:OUTPut:TIMEr:DATA
        /// </summary>
        public double OutputTimerData {
            // The two families use different commands for the same timer value. Both share the
            // cache key OutputTimerData with OutputTimerDelay, so in simulation or with Cache on,
            // a write through either property shows up in the other. Families other than these two
            // read 0.
            get {
                double v = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("OutputTimerData", "OUTP:TIM:DEL?\n", "%f", 10.0, out v);
                else if (Family == SupportFamily.IT3140)
                    GetProperty("OutputTimerData", "OUTP:TIM:DATA?\n", "%f", 10.0, out v);
                return v;
            }
            set {
                if (Family == SupportFamily.IT3140)
                    SetProperty("OutputTimerData", "OUTP:TIM:DATA " + double2string(value) + "\n", value);
                else if (Family == SupportFamily.IT3130)
                    SetProperty("OutputTimerData", "OUTP:TIM:DEL " + double2string(value) + "\n", value);
            }
        }
        /// <summary>
        /// [IT3130] 设置输出定时的时间
        /// SCPI:OUTPut:TIMEr:DELay
        /// </summary>
        public double OutputTimerDelay {
            get {
                double v;
                // Always uses the OUTP:TIM:DEL form, with no family check.
                GetProperty("OutputTimerData", "OUTP:TIM:DEL?\n", "%f", 10.0, out v);
                return v;
            }
            set {
                SetProperty("OutputTimerData", "OUTP:TIM:DEL " + double2string(value) + "\n", value);
            }
        }
        #endregion
        #region  List Operation
        /// <summary>
        /// [CV恒压,CC恒流]设置List工作模式
        /// SCPI:LIST:FUNCtion
        /// </summary>
        public ZENRORIX.Enums.SourceFunctionEnum ListMode {
            get {
                string m;
                // A curr or current reply reads as CC; any other reply, including the empty
                // default, reads as CV. GetRange relies on this to choose which list limits to
                // fetch.
                GetProperty("ListMode", "LIST:FUNC?\n", "%s", "", out m);
                if (stringequals(m, "curr") || stringequals(m, "current"))
                    return ZENRORIX.Enums.SourceFunctionEnum.CC;
                else
                    return ZENRORIX.Enums.SourceFunctionEnum.CV;
            }
            set {
                string m = "VOLT";
                if (value == ZENRORIX.Enums.SourceFunctionEnum.CC) {
                    m = "CURR";
                }
                SetProperty("ListMode", $"LIST:FUNC {m}\n", m);
            }
        }
        /// <summary>
        /// [CV恒压,CC恒流] 设置List工作模式的重复次数
        /// </summary>
        public int ListRepeat {
            get {
                int u;
                GetProperty("ListRepeat", "LIST:REP?\n", "%d", 1, out u);
                // A reply or cached value below 1 is raised to 1, so 0 reads as 1; the setter
                // sends its value unchanged.
                if (u < 1)
                    u = 1;
                return u;
            }
            set {
                SetProperty("ListRepeat", $"LIST:REP {value}\n", value);
            }
        }
        /// <summary>
        /// [CV恒压,CC恒流] 设置list的暂停功能
        /// SCPI:LIST:PAUSe
        /// </summary>
        public bool ListPause {
            get {
                int z;
                GetProperty("ListPause", "LIST:PAUS?\n", "%d", 0, out z);
                return z != 0;
            }
            set {
                int z = value ? 1 : 0;
                SetProperty("ListPause", $"LIST:PAUS {z}\n", z);
            }
        }
        /// <summary>
        /// [CV恒压,CC恒流]设置list的终止模式
        /// SCPI:LIST:TERMinate
        /// </summary>
        public ZENRORIX.Enums.ListTerminateEnum ListTerminateMode {
            get {
                string s;
                // Only "last" reads as Last; the setter's NORM and any other text read as Normal.
                GetProperty("ListTerminateMode", "LIST:TERM?\n", "%s", "", out s);
                if (stringequals(s, "last"))
                    return ZENRORIX.Enums.ListTerminateEnum.Last;
                else
                    return ZENRORIX.Enums.ListTerminateEnum.Normal;
            }
            set {
                string s = "NORM";
                if (value == ZENRORIX.Enums.ListTerminateEnum.Last) {
                    s = "LAST";
                }
                SetProperty("ListTerminateMode", $"LIST:TERM {s}\n", s);
            }
        }
        /// <summary>
        /// [CV恒压,CC恒流]设置list执行动作
        /// SCPI:LIST:STATe
        /// </summary>
        public bool ListState {
            get {
                int ret;
                // Starts or stops list execution through LIST 1 or LIST 0. Any nonzero reply reads
                // as running.
                GetProperty("ListState", "LIST?\n", "%d", 0, out ret);
                return ret != 0;
            }
            set {
                int v = value ? 1 : 0;
                SetProperty("ListState", $"LIST {v}\n", v);
            }
        }
        /// <summary>
        /// IT3130-only battery-mode switch, stored as 0 or 1; other families read false and ignore
        /// writes.
        /// </summary>
        public bool BatteryState {
            get {
                int ret = 0;
                if (Family == SupportFamily.IT3130)
                    GetProperty("BatteryState", "BATT?\n", "%d", 0, out ret);
                return ret != 0;
            }
            set {
                int v = value ? 1 : 0;
                if (Family == SupportFamily.IT3130)
                    SetProperty("BatteryState", $"BATT {v}\n", v);
            }
        }
        /// <summary>
        /// Switches to remote, then sends LIST:SAVE when Clear is true and LIST:REC otherwise.
        /// Neither command touches the cache, so in simulation nothing is sent or stored.
        /// </summary>
        public void ListSave(int Index, bool Clear) {
            Remote();
            if (Clear) {
                Printf($"LIST:SAVE {Index}");

            } else {
                Printf($"LIST:REC {Index}");
            }
        }
        /// <summary>
        /// [CV恒压,CC恒流] 步数
        /// SCPI:LIST:STEP:COUNt
        /// </summary>     
        public int ListCount {
            // Number of list steps; liststep and readliststep address individual steps by number.
            get {
                int ret;
                GetProperty("ListCount", "LIST:STEP:COUN?\n", "%d", 0, out ret);
                return ret;
            }
            set {
                SetProperty("ListCount", $"LIST:STEP:COUN {value}\n", value);
            }
        }
        /// <summary>
        /// [CV恒压,CC恒流] 运行步数
        /// SCPI:LIST:RUN:STEP
        /// </summary>      
        public int ListRunStep {
            // Read-only position of a running list. No code here writes this cache key, so in
            // simulation it reads 0.
            get {
                int ret;
                GetProperty("ListRunStep", "LIST:RUN:STEP?\n", "%d", 0, out ret);
                return ret;
            }
        }
        /// <summary>
        /// [CV恒压,CC恒流]设置list步数值
        /// SCPI:LIST:STEP:VOLTage 
        /// SCPI:LIST:STEP:CURRent
        /// SCPI:LIST:STEP:WIDTh
        /// SCPI:LIST:STEP:SLEW
        /// </summary>
        public void liststep(int s, double Voltage, double Current, double Width, double Slew, bool IsVoltage) {
            // Writes one list step: the level for the active function (voltage when IsVoltage is
            // true, otherwise current), then width, then slew. Each is a separate command with its
            // own error check. Nothing is cached, so simulation ignores the call.
            if (Simulate) return;
            if (IsVoltage)
                Printf($"LIST:STEP:VOLT {s},{double2string(Voltage)}");
            else
                Printf($"LIST:STEP:CURR {s},{double2string(Current)}");
            Printf($"LIST:STEP:WIDT {s},{double2string(Width)}");
            Printf($"LIST:STEP:SLEW {s},{double2string(Slew)}");
        }
        public void readliststep(int s, bool IsVoltage, out double Voltage, out double Current, out double Slew, out double Width) {
            // Reads one step back in the same split, with the unused level returned as 0.
            // Simulation returns all zeros because steps are never cached.
            if (Simulate) {
                Voltage = Current = Width = Slew = 0;
                return;
            }
            if (IsVoltage) {
                Queryf($"LIST:STEP:VOLT? {s}", "%f", out Voltage);
                Current = 0;
            } else {
                Queryf($"LIST:STEP:CURR? {s}", "%f", out Current);
                Voltage = 0;
            }
            Queryf($"LIST:STEP:SLEW? {s}", "%f", out Slew);
            Queryf($"LIST:STEP:WIDT? {s}", "%f", out Width);
        }
        public void Reset() {
            // Chaining *OPC? after *RST makes the read wait until the reset finishes. SimCache is
            // left as it was.
            Queryf("*RST;*OPC?\n", "%d", out int opc);
            Logger.LogInfo("Reset instrument.");
        }
        /// <summary>
        /// Sends a VISA device clear; with no session the ?. turns it into a no-op.
        /// </summary>
        public void Clear() {
            if (Simulate) {
                return;
            }
            MessageBasedSession?.Clear();
        }
        /// <summary>
        /// Puts the front panel under remote control; ListSave, ChangeFastSample and ShowText send
        /// this first.
        /// </summary>
        public void Remote() {
            Printf("SYST:REM\n");
        }
        public void Local() {
            Printf("SYST:LOC\n");
        }
        /// <summary>
        /// Writes directly through FormattedIO, so unlike Printf it takes no lock and skips the
        /// error check. *CLS empties the error queue. It needs a session, because FormattedIO is
        /// null without one.
        /// </summary>
        public void ClearErrors() {
            if (Simulate) return;
            FormattedIO.WriteLine("SYST:REM");
            FormattedIO.WriteLine("*CLS");
        }
        /// <summary>
        /// Reads *IDN? and splits it into vendor, model, serial number and firmware. Flush runs
        /// first. If the first query throws, it is retried once, and a second failure propagates to
        /// Initialize. Fewer than four non-empty comma-separated fields throw, so the identity
        /// fields are replaced only from a complete reply.
        /// </summary>
        protected virtual void InitializeIdentification() {
            if (Simulate) return;
            Flush();
            string idn = null;
            try {
                idn = Query("*IDN?");
            } catch {
                idn = Query("*IDN?");
            }
            var parts = idn?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts == null || parts.Length < 4) {
                throw new Exception("Unexpected idtification " + idn + ".");
            }
            Vendor = parts[0].Trim();
            Model = parts[1].Trim();
            SerialNumber = parts[2].Trim();
            FirmwareRevision = parts[3].Trim();
        }
        /// <summary>
        /// Reads the output limits and takes the decimal places from each minimum string. "0.001"
        /// has its dot at index 1 and a length of 5, giving 5 - 1 - 1 = 3. A result of 0, from a
        /// whole-number reply or unparsable text, keeps the earlier precision.
        /// </summary>
        public void InitializeSpecifications() {
            if (Simulate || Session == null) return;
            MaxVolt = Query("VOLT? MAX");
            MinVolt = Query("VOLT? MIN");
            int prec;
            string2double(MinVolt, out prec);
            if (prec > 0)
                voltagePrec = prec;
            MaxCurr = Query("CURR? MAX");
            MinCurr = Query("CURR? MIN");
            string2double(MinCurr, out prec);
            if (prec > 0)
                currentPrec = prec;
            MaxPow = Query("POW? MAX");
            MinPow = Query("POW? MIN");
            string2double(MinPow, out prec);
            if (prec > 0)
                powerPrec = prec;
        }
        /// <summary>
        /// Counts the digits after the last dot of text that parses as a number, parsing with the
        /// current culture. Unparsable text gives 0 decimals and 0. InitializeSpecifications uses
        /// only the decimals.
        /// </summary>
        double string2double(string s, out int decimals) {
            double d;
            if (double.TryParse(s, out d)) {
                int dot = s.LastIndexOf('.');
                if (dot >= 0)
                    decimals = s.Length - dot - 1;
                else
                    decimals = 0;
                return d;
            }
            decimals = 0;
            return 0;
        }
        protected void PollInstrumentErrors() {
        }
        public void SendSoftwareTrigger() {
            if (Simulate) return;
            FormattedIO.WriteLine("TRIG");
        }
        /// <summary>
        /// Invariant-culture formatting for every numeric command argument, so the decimal
        /// separator is always a dot.
        /// </summary>
        string double2string(double d) {
            return d.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// This overload is chosen when the out argument is a double. It parses with the invariant
        /// culture and allows exponents and thousands separators, so a value such as 1.5E-3 parses
        /// on any locale.
        /// </summary>
        bool string2double(string s, out double d) {
            return double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out d);
        }
        /// <summary>
        /// Sets up the trace buffer for continuous sampling. The period is clamped to [0.001, 3600]
        /// seconds first, so 0 becomes 0.001 and 5000 becomes 3600. Enabling clears the buffer and
        /// sets the points, feed, minimum delay and interval, then selects bus triggering and sends
        /// TRIG. Disabling clears the buffer and, after a 10 ms pause, stops the continuous feed.
        /// </summary>
        public void EnableFastSample(bool Enable, double Period) {
            if (Simulate || Session == null) return;
            Printf("SYST:REM\n");
            double dp = Period;
            if (dp > 3600) dp = 3600;
            if (dp < 0.001) dp = 0.001;
            if (Enable) {
                Printf("TRAC:CLE\n");
                Printf("TRAC:POIN MAX\n");
                Printf("TRAC:FEED BOTH\n");
                Printf("TRAC:DEL MIN\n");
                Printf("TRAC:TIM " + double2string(dp) + "\n");
                Printf("TRAC:FEED:CONT ALWays\n");
                // Goes through the TriggerSource setter, so the choice is also cached when Cache
                // is on; bus triggering is selected before the TRIG that follows.
                TriggerSource = ZENRORIX.Enums.TriggerSourceEnum.Bus;
                    Printf("TRIG\n");
            } else {
                Printf("TRAC:CLE\n");
                Thread.Sleep(10);
                Printf("TRAC:FEED:CONT NEVer\n");
            }
        }
        /// <summary>
        /// Sounds the beeper once; skipped in simulation, and it needs an open session because
        /// FormattedIO is null without one.
        /// </summary>
        public void beep() {
            if (Simulate)
                return;
            FormattedIO.WriteLine("SYSTem:BEEPer:IMMediate");
        }
        /// <summary>
        /// Variant with a fixed trace interval of 10 instead of a caller's period. It leaves point
        /// count, feed and trigger source as they were, and waits 10 ms between commands.
        /// </summary>
        public void ChangeFastSample(bool Enable) {
            if (Simulate) return;
            Remote();
            if (Enable) {
                Printf("TRACe:CLEar\n");
                Thread.Sleep(10);
                Printf("TRACe:TIM 10\n");
                Thread.Sleep(10);
                Printf("TRACe:FEED:CONTrol ALWays\n");
                Thread.Sleep(10);
                Printf("TRIG\n");
            } else {
                Printf("TRACe:CLEar\n");
                Thread.Sleep(10);
                Printf("TRACe:FEED:CONTrol NEVer\n");
            }
        }
        /// <summary>
        /// Switches the front-panel display to show text, or back to normal. Embedded quotes are
        /// doubled for the SCPI string, so a"b is sent as "a""b", and a null text sends an empty
        /// quoted string.
        /// </summary>
        public void ShowText(string t, bool bEanble) {
            Remote();
            Printf("DISP 1");
            if (bEanble) {
                Printf("DISP:MODE TEXT");
                Printf("DISP:TEXT \"" + t?.Replace("\"", "\"\"") + "\"");
            } else {
                Printf("DISP:MODE NORM");
            }
        }
        /// <summary>
        /// Downloads the trace buffer as voltage/current pairs. The point count is asked first, and
        /// the data query is sent only when the count is positive. Both exchanges run in one lock
        /// hold and skip the error check. '1.5 0.2,1.6 0.21' gives V = [1.5, 1.6] and I = [0.2,
        /// 0.21]. Malformed entries are dropped, and the result is true only when at least one pair
        /// parses.
        /// </summary>
        public bool QueryListOfTrace(string data, out List<double> V, out List<double> I) {
            V = new List<double>();
            I = new List<double>();
            if (Session == null) {
                return false;
            }
            try {
                var now = DateTime.Now;
                string buff = null;
                lock (this) {
                    try {
                        _Printf("TRAC:POIN:ACT?\n");
                        _Query(out buff);
                        if (Int32.TryParse(buff, out var cnt) && cnt > 0) {
                            _Printf(data);
                            _Query(out buff);
                        } else {
                            buff = null;
                        }
                        // Writes a diagnostic line to the console with the point count, reply
                        // length and elapsed seconds.
                        Console.WriteLine($"{cnt} {buff?.Length} {(DateTime.Now - now).TotalSeconds}");
                    } catch (IOTimeoutException) {
                        buff = null;
                        Flush();
                        Thread.Sleep(2000);
                    }
                }
                var str = buff?.Split(new char[] { ',' });
                if (str != null) {
                    foreach (var line in str) {
                        var ss = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (ss.Length > 1 && string2double(ss[0], out double v) && string2double(ss[1], out double i)) {
                            V.Add(v);
                            I.Add(i);
                        }
                    }
                }
                return V.Count > 0;
            } catch (Exception exc) {
                Logger.LogWarn($"Exception:{exc.Message}");
            }
            return false;
        }
        /// <summary>
        /// Formatted query. output is default(T) in simulation or without a session, which is why
        /// GetProperty checks Session itself. The write, the formatted read and the error check all
        /// run in one lock hold, so no other caller's command can come between this write and its
        /// reply.
        /// </summary>
        public void Queryf<T>(string data, string format, out T output) {
            output = default(T);
            if (Simulate || Session == null) return;
            lock (this) {
                _Printf(data);
                FormattedIO.Scanf<T>(format, out output);
                CheckInstrStatus(data);
            }
        }
        /// <summary>
        /// Text query that returns the reply without its newline, or null in simulation or without
        /// a session.
        /// </summary>
        public string Query(string data) {
            if (Simulate || Session == null) return null;
            lock (this) {
                _Printf(data);
                string buff;
                _Query(out buff);
                CheckInstrStatus(data);
                return buff;
            }
        }
        /// <summary>
        /// Unlocked writer used by the locked methods. It appends the newline terminator when it is
        /// missing, so callers may pass commands with or without it, and it flushes so the command
        /// goes out at once.
        /// </summary>
        void _Printf(string data) {
            if (Simulate || Session == null) return;
            if (!data.EndsWith("\n")) {
                data = data + "\n";
            }
            FormattedIO.PrintfAndFlush(data);
        }
        /// <summary>
        /// Collects raw reads until a chunk ends with a newline, then drops that last character, so
        /// "12.5\n" becomes "12.5". It takes no lock of its own and must run inside a caller's
        /// lock.
        /// </summary>
        void _Query(out string buff) {
            StringBuilder sb = new StringBuilder();
            string s;
            do {
                s = RawIO.ReadString();
                sb.Append(s);
            } while (!s.EndsWith("\n"));
            if (sb.Length > 0) {
                buff = sb.ToString(0, sb.Length - 1);
            } else {
                buff = null;
            }
        }
        /// <summary>
        /// Locked write followed by the error-queue check; every setter reaches the instrument
        /// through this method via SetProperty.
        /// </summary>
        public void Printf(string data) {
            lock (this) {

                _Printf(data);
                CheckInstrStatus(data);
            }
        }
        #endregion
    }
}
