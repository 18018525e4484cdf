using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace KBiRgrupBD.Tests
{
    /// <summary>The stand-in server of stubs/GatewayServer under mono, on a free loopback port.</summary>
    public sealed class StandIn : IDisposable
    {
        public readonly int Port = FreePort();
        Process process;

        public StandIn()
        {
            Start();
        }

        public void Start()
        {
            // The GatewayServer.exe path comes from an assembly metadata entry keyed
            // GatewayServer; Single throws if there is none or more than one.
            var exe = typeof(StandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "GatewayServer").Value;
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {Port}") { RedirectStandardOutput = true });
            var ready = NextLine();
            // Null here means ten seconds without output or a closed output stream.
            if (ready == null || !ready.StartsWith("listening")) throw new InvalidOperationException("the stand-in did not start: " + ready);
        }

        /// <summary>The next line that the stand-in printed, or null after ten seconds.</summary>
        public string NextLine()
        {
            var line = process.StandardOutput.ReadLineAsync();
            return line.Wait(10000) ? line.Result : null;
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        public void Dispose()
        {
            Stop();
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
