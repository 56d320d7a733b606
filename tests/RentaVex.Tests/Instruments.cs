using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using ZENRORIX.Models;

namespace RentaVex.Tests
{
    /// <summary>The instrument stand-in (stubs/Instrument), one process per model, on a free loopback port.</summary>
    public sealed class Instruments : IDisposable
    {
        public const string IT3140 = "IT-M3142", IT3130 = "IT-M3132";
        readonly ConcurrentDictionary<string, (Process proc, string rsrc)> started = new();

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The VISA resource of an instrument stand-in answering as this model.</summary>
        public string Rsrc(string model = IT3140)
        {
            // Keyed by model, so a later call for the same model reuses the running process and
            // its resource.
            return started.GetOrAdd(model, m =>
            {
                int port = FreePort();
                var dll = Path.Combine(AppContext.BaseDirectory, "Instrument.dll");
                var psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                { RedirectStandardOutput = true, UseShellExecute = false };
                foreach (var a in new[] { dll, port.ToString(), m }) psi.ArgumentList.Add(a);
                var p = Process.Start(psi);
                var line = p.StandardOutput.ReadLineAsync();
                if (!line.Wait(30000) || line.Result?.StartsWith("listening") != true)
                {
                    p.Kill();
                    throw new Exception("instrument stand-in did not start on port " + port);
                }
                return (p, $"TCPIP0::127.0.0.1::{port}::SOCKET");
            }).rsrc;
        }

        /// <summary>A model connected to the stand-in, reset to its defaults.</summary>
        public InstrModel Connect(string model = IT3140)
        {
            var m = new InstrModel(Rsrc(model));
            m.Initialize();
            m.Reset();
            return m;
        }

        public void Dispose()
        {
            foreach (var (p, _) in started.Values)
            {
                try { p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { }
                p.Dispose();
            }
        }
    }

    /// <summary>The message box a settings view's DXMessageBoxService would show: it keeps the texts and answers OK.</summary>
    public sealed class MessageBox : DevExpress.Mvvm.IMessageBoxService
    {
        public readonly System.Collections.Generic.List<string> Shown = new();

        /// <summary>
        /// vm must implement ISupportServices, or the cast throws; the box is registered under the
        /// key DXMessageBoxService.
        /// </summary>
        public static MessageBox On(object vm)
        {
            var box = new MessageBox();
            ((DevExpress.Mvvm.ISupportServices)vm).ServiceContainer.RegisterService("DXMessageBoxService", box);
            return box;
        }

        public DevExpress.Mvvm.MessageResult ShowMessage(string text, string caption, DevExpress.Mvvm.MessageButton button,
            DevExpress.Mvvm.MessageIcon icon = DevExpress.Mvvm.MessageIcon.None)
        {
            Shown.Add(text);
            return DevExpress.Mvvm.MessageResult.OK;
        }
    }

    [CollectionDefinition("instruments")]
    public class InstrumentsCollection : ICollectionFixture<Instruments> { }
}
