// Stand-in for the Pipeline web service: starts the server on 127.0.0.1.
// Usage: mono PipelineServer.exe PORT DATAFILE
using System;
using System.Threading;

namespace PipelineServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: mono PipelineServer.exe PORT DATAFILE");
                return 2;
            }
            using (var server = new Server(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Pipeline server listening on " + server.SitePath);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
