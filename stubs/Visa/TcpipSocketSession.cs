// Stand-in for the VISA libraries Ivi.Visa / NationalInstruments.Visa (not served by any registry): the
// session behind a TCPIP[n]::host::port::SOCKET resource: SCPI text over a TCP socket, its reads ending at
// the termination character and bounded by TimeoutMilliseconds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ivi.Visa;

namespace NationalInstruments.Visa
{
    internal sealed class TcpipSocketSession : IMessageBasedSession, IMessageBasedFormattedIO, IMessageBasedRawIO
    {
        readonly Socket socket;
        readonly List<byte> pending = new List<byte>();
        readonly byte[] chunk = new byte[4096];

        internal TcpipSocketSession(string host, int port, int openTimeout)
        {
            // A non-blocking connect waited for with Poll: it doesn't depend on the thread pool.
            socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true, Blocking = false };
            try
            {
                try
                {
                    socket.Connect(Dns.GetHostAddresses(host)[0], port);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.WouldBlock || e.SocketErrorCode == SocketError.InProgress)
                {
                }
                if (!socket.Poll(openTimeout * 1000, SelectMode.SelectWrite) && !socket.Poll(0, SelectMode.SelectError))
                    throw new IOTimeoutException($"Connecting to {host}:{port} timed out.");
                var error = (SocketError)(int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
                if (error != SocketError.Success)
                    throw new IOException($"Cannot connect to {host}:{port}: {error}");
                socket.Blocking = true;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
            // Here the line feed ends reads from the moment of opening; in VISA the termination
            // character starts disabled, so real code has to set TerminationCharacterEnabled
            // itself.
            TimeoutMilliseconds = 2000;
            TerminationCharacter = 10;
            TerminationCharacterEnabled = true;
        }

        public int TimeoutMilliseconds { get; set; }
        public HardwareInterfaceType HardwareInterfaceType => HardwareInterfaceType.Tcp;
        public byte TerminationCharacter { get; set; }
        public bool TerminationCharacterEnabled { get; set; }
        public bool SendEndEnabled { get; set; }
        public IMessageBasedFormattedIO FormattedIO => this;
        public IMessageBasedRawIO RawIO => this;

        /// <summary>Discards what the instrument has sent and nobody has read.</summary>
        public void Clear()
        {
            pending.Clear();
            while (socket.Available > 0)
                socket.Receive(chunk);
        }

        public void PrintfAndFlush(string text)
        {
            // The text goes out byte for byte as UTF-8; the real PrintfAndFlush reads its argument
            // as a format string, so a '%' in it would be taken as a conversion.
            socket.Send(Encoding.UTF8.GetBytes(text));
        }

        public void WriteLine(string text)
        {
            PrintfAndFlush(text + "\n");
        }

        /// <summary>What has arrived, up to and including the termination character when it is enabled.</summary>
        public string ReadString()
        {
            return Read(TerminationCharacterEnabled);
        }

        public void Scanf<T>(string format, out T result)
        {
            var values = Scan(format, Read(true));
            result = Convert<T>(values, 0);
        }

        public void Scanf<T1, T2, T3>(string format, out T1 result1, out T2 result2, out T3 result3)
        {
            var values = Scan(format, Read(true));
            result1 = Convert<T1>(values, 0);
            result2 = Convert<T2>(values, 1);
            result3 = Convert<T3>(values, 2);
        }

        public void Dispose()
        {
            socket.Dispose();
        }

        string Read(bool toTermination)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMilliseconds);
            while (true)
            {
                int end = toTermination ? pending.IndexOf(TerminationCharacter) + 1 : pending.Count;
                if (end > 0)
                {
                    var text = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray());
                    pending.RemoveRange(0, end);
                    return text;
                }
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !socket.Poll((int)Math.Min(left.TotalMilliseconds * 1000, int.MaxValue), SelectMode.SelectRead))
                    throw new IOTimeoutException("VISA read timed out.");
                int n = socket.Receive(chunk);
                if (n == 0)
                    throw new IOException("The instrument closed the connection.");
                pending.AddRange(new ArraySegment<byte>(chunk, 0, n));
            }
        }

        // Reads the conversions %d, %f and %s (a token up to white space or a comma) of a format from one
        // answer line; literal characters must match. Stops at the first mismatch, like scanf.
        static List<object> Scan(string format, string line)
        {
            var values = new List<object>();
            int p = 0;
            for (int f = 0; f < format.Length; f++)
            {
                if (format[f] == '%' && f + 1 < format.Length)
                {
                    char conversion = format[++f];
                    while (p < line.Length && char.IsWhiteSpace(line[p])) p++;
                    int start = p;
                    if (conversion == 's')
                    {
                        while (p < line.Length && !char.IsWhiteSpace(line[p]) && line[p] != ',') p++;
                        if (p == start) return values;
                        values.Add(line.Substring(start, p - start));
                        continue;
                    }
                    string allowed = conversion == 'd' ? "+-0123456789" : "+-0123456789.eE";
                    while (p < line.Length && allowed.IndexOf(line[p]) >= 0) p++;
                    var token = line.Substring(start, p - start);
                    if (conversion == 'd' && long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l))
                        values.Add(l);
                    else if (conversion == 'f' && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                        values.Add(d);
                    else
                        return values;
                }
                else if (!char.IsWhiteSpace(format[f]))
                {
                    while (p < line.Length && char.IsWhiteSpace(line[p])) p++;
                    if (p >= line.Length || line[p] != format[f]) return values;
                    p++;
                }
            }
            return values;
        }

        static T Convert<T>(List<object> values, int index)
        {
            if (index >= values.Count)
                return default(T);
            return (T)System.Convert.ChangeType(values[index], typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
