using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.Helpers;
using QuaveVex.Revit.XRAY.Properties;

// The database path is one global setting, so tests that use it must not run at the same time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace XRAY.Tests
{
    /// <summary>
    /// Makes a fresh main database from XRAY.sql (copied next to the tests) and points the add-in at it.
    /// </summary>
    static class TestDb
    {
        public static string Create()
        {
            string path = Path.Combine(Path.GetTempPath(), "xray-test-" + Guid.NewGuid().ToString("N") + ".s3db");
            using (var cn = new SQLiteConnection("Data Source=" + path))
            using (var cmd = new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XRAY.sql")), cn))
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
            Settings.Default.SQLiteDbDirectory = path;
            // EasyData builds its connection string once; the add-in resets it the same way.
            EasyData.StrConnection = "Data Source=" + path;
            return path;
        }
    }

    /// <summary>
    /// Starts the Pipeline stand-in on a free loopback port with its sample data and points the add-in at it.
    /// </summary>
    static class TestPipeline
    {
        public static PipelineServer.Server Start(string password = "xray-demo")
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var server = new PipelineServer.Server(port, "sample-data.json");
            server.Start();
            Settings.Default.PipelineSitePath = server.SitePath;
            Settings.Default.PipelineUser = "estimator";
            // Stored protected, as the Settings window stores it.
            Settings.Default.PipelinePass = Utils.Conversion.EncryptString(Utils.Conversion.ToSecureString(password));
            return server;
        }
    }
}
