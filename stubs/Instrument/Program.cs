// Stand-in for the programmable DC power supply (an IT3140 or IT3130 family instrument) that InstrModel
// speaks SCPI to over a VISA TCPIP::SOCKET resource. A device, not a library: a console program.
// Usage: dotnet run --project stubs/Instrument -- PORT [MODEL]
// listens on 127.0.0.1:PORT; MODEL (default IT-M3142) is answered by *IDN?; IT-M313x (not ...E) is an IT3130.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Instrument
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Instrument PORT [MODEL]");
                return 2;
            }
            var supply = new PowerSupply(args.Length > 1 ? args[1] : "IT-M3142", port);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"listening on 127.0.0.1:{port} as {supply.Model}");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, supply));
            }
        }

        // One client: each newline-terminated line is executed; its answers, if any, go back as one line.
        static void Serve(TcpClient client, PowerSupply supply)
        {
            using (client)
            {
                client.NoDelay = true;
                var encoding = new UTF8Encoding(false);
                var reader = new StreamReader(client.GetStream(), encoding);
                var writer = new StreamWriter(client.GetStream(), encoding) { AutoFlush = true, NewLine = "\n" };
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var answer = supply.Execute(line);
                        if (answer != null)
                            writer.WriteLine(answer);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
