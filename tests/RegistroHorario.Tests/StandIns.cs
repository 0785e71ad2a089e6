using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using RegistroHorario.Device;

namespace RegistroHorario.Tests
{
    /// <summary>
    /// The web-service stand-in (stubs/Server) started on a free port with the data file a test writes,
    /// and phones booted against it, each with its own data folder.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        public string Dir { get; } = Directory.CreateTempSubdirectory("server-").FullName;
        public string Ws { get; }
        public string Storage { get; }
        readonly string[] args;
        Process server;

        public StandIns(string data)
        {
            File.WriteAllText(Path.Combine(Dir, "data.json"), data);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dll = typeof(StandIns).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServerDll").Value;
            args = [dll, "--data", Path.Combine(Dir, "data.json"), "--port", port.ToString()];
            Ws = $"http://127.0.0.1:{port}/ws";
            Storage = $"http://127.0.0.1:{port}/storage";
            Start();
        }

        void Start()
        {
            server = Process.Start("dotnet", args);
            using var probe = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try { probe.GetAsync($"{Storage}/none").Wait(); return; }
                catch (AggregateException) { Thread.Sleep(200); }
            }
        }

        /// <summary>The server restarts: it keeps its files and forgets the sessions it issued.</summary>
        public void Restart()
        {
            server.Kill();
            server.WaitForExit();
            Start();
        }

        /// <summary>The records the server holds (its records file), as JSON text.</summary>
        public string Records() => File.Exists(Path.Combine(Dir, "data.records.json")) ? File.ReadAllText(Path.Combine(Dir, "data.records.json")) : "[]";

        /// <summary>A phone pointed at this server; pass the data folder of an earlier phone to restart it.</summary>
        public Phone Boot(Action setup = null, string dataDir = null) => Phone.Boot(new PhoneOptions
        {
            Server = Ws,
            Storage = Storage,
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("phone-").FullName,
            Setup = setup,
        });

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }
}
