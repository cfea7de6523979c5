// Stand-in for the ThunderCloud server: the start. Usage:
//   dotnet run --project stubs/ThunderCloudServer -- [data file] [--web PORT] [--location PORT] [--whiteboard PORT]
// Ports not given come from the data file; 0 takes a free port.
using System;
using System.IO;

namespace ThunderCloudServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFile = Path.Combine(AppContext.BaseDirectory, "ServerData.xml");
            int? web = null, location = null, whiteboard = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--web": web = int.Parse(args[++i]); break;
                    case "--location": location = int.Parse(args[++i]); break;
                    case "--whiteboard": whiteboard = int.Parse(args[++i]); break;
                    default: dataFile = args[i]; break;
                }
            }

            var data = ServerData.Load(dataFile);
            using (var server = Server.Start(data, web ?? data.WebPort, location ?? data.LocationPort, whiteboard ?? data.WhiteboardPort))
            {
                Console.WriteLine($"ThunderCloud stand-in: web {server.ServiceUrl} location 127.0.0.1:{server.LocationPort} whiteboard 127.0.0.1:{server.WhiteboardPort}");
                server.WaitForShutdown();
            }
        }
    }
}
