// Stand-in for the VISA libraries Ivi.Visa / NationalInstruments.Visa (not served by any registry): the
// Ivi.Visa interfaces and types that InstrModel names, and GlobalResourceManager, which opens
// TCPIP[n]::host::port::SOCKET resources (see NationalInstruments.Visa.TcpipSocketSession) and finds the
// resources listed in the environment variable VISA_RESOURCES.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NationalInstruments.Visa;

namespace Ivi.Visa
{
    public enum HardwareInterfaceType { Gpib, Serial, Tcp }

    public enum AccessModes { None }

    public enum SerialStopBitsMode { }

    public enum SerialParity { None }

    public enum SerialTerminationMethod { TerminationCharacter }

    public enum LineState { Asserted }

    public enum SerialFlowControlModes { XOnXOff }

    public interface IVisaSession : IDisposable
    {
        int TimeoutMilliseconds { get; set; }
        HardwareInterfaceType HardwareInterfaceType { get; }
    }

    public interface IMessageBasedSession : IVisaSession
    {
        byte TerminationCharacter { get; set; }
        bool TerminationCharacterEnabled { get; set; }
        bool SendEndEnabled { get; set; }
        IMessageBasedFormattedIO FormattedIO { get; }
        IMessageBasedRawIO RawIO { get; }
        void Clear();
    }

    public interface IMessageBasedFormattedIO
    {
        void PrintfAndFlush(string text);
        void WriteLine(string text);
        void Scanf<T>(string format, out T result);
        void Scanf<T1, T2, T3>(string format, out T1 result1, out T2 result2, out T3 result3);
    }

    public interface IMessageBasedRawIO
    {
        string ReadString();
    }

    public interface ISerialSession : IMessageBasedSession
    {
        int BaudRate { get; set; }
        int DataBits { get; set; }
        SerialStopBitsMode StopBits { get; set; }
        SerialParity Parity { get; set; }
        SerialTerminationMethod ReadTermination { get; set; }
        LineState RequestToSendState { get; set; }
        LineState DataTerminalReadyState { get; set; }
        byte XOnCharacter { get; set; }
        byte XOffCharacter { get; set; }
        byte ReplacementCharacter { get; set; }
        SerialFlowControlModes FlowControl { get; set; }
    }

    public interface IRegisterBasedSession : IVisaSession
    {
    }

    /// <summary>A read or an open that did not finish within its timeout.</summary>
    public class IOTimeoutException : Exception
    {
        public IOTimeoutException(string message) : base(message) { }
    }

    public static class GlobalResourceManager
    {
        const string ResourcesVariable = "VISA_RESOURCES";

        /// <summary>Opens TCPIP[n]::host::port::SOCKET; any other resource throws ArgumentException.</summary>
        public static IVisaSession Open(string resourceName, AccessModes accessModes, int openTimeout)
        {
            // accessModes is not read in this stub; the real Open uses it to ask for an exclusive
            // or shared lock on the resource.
            var parts = (resourceName ?? "").Split(new[] { "::" }, StringSplitOptions.None);
            if (parts.Length != 4
                || !Regex.IsMatch(parts[0], @"^TCPIP\d*$", RegexOptions.IgnoreCase)
                || !parts[3].Equals("SOCKET", StringComparison.OrdinalIgnoreCase)
                || !int.TryParse(parts[2], out int port))
                throw new ArgumentException("Unsupported resource: " + resourceName);
            return new TcpipSocketSession(parts[1], port, openTimeout);
        }

        /// <summary>The resources listed in VISA_RESOURCES (';'-separated) that match the expression:
        /// '?' is one character, '*' any run, case-blind.</summary>
        public static IEnumerable<string> Find(string expression)
        {
            // Only '?' and '*' are translated, and '*' stands alone for any run; in a VISA search
            // expression '*' repeats the item before it, so "?*INSTR" needs at least one character
            // before INSTR here but none in VISA.
            var pattern = "^" + Regex.Escape(expression).Replace(@"\?", ".").Replace(@"\*", ".*") + "$";
            var listed = Environment.GetEnvironmentVariable(ResourcesVariable) ?? "";
            return listed.Split(';').Select(r => r.Trim())
                .Where(r => r.Length > 0 && Regex.IsMatch(r, pattern, RegexOptions.IgnoreCase))
                .ToList();
        }
    }
}
