// Stand-in for the Pipeline web service: an HttpListener on 127.0.0.1 that answers the routes the
// add-in calls. A logon issues a signature; every other route needs a valid ?Signature= or is
// refused with 401. Imports posted for a house (or a job's house) are kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pipeline.ClientManager.Client;
using Pipeline.Shared.DataTypes.Entities;

namespace PipelineServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly PipelineData data;
        private readonly Dictionary<string, string> signatures = new Dictionary<string, string>();
        private readonly Dictionary<int, List<BIMImportFile>> imports = new Dictionary<int, List<BIMImportFile>>();
        private Thread thread;

        public Server(int port, string dataFile)
        {
            data = JsonConvert.DeserializeObject<PipelineData>(File.ReadAllText(dataFile));
            SitePath = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(SitePath + "/");
        }

        // The site address as the add-in's PipelineSitePath setting takes it (no trailing slash).
        public string SitePath { get; }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true };
            thread.Start();
        }

        public void Dispose()
        {
            listener.Close();
            thread?.Join();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, JsonConvert.SerializeObject(ex.Message));
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string route = request.HttpMethod + " " + string.Join("/", path.Take(2)).ToLowerInvariant();
            string argument = path.Length > 2 ? path[2] : null;

            if (route == "POST account/logon")
            {
                JObject logon = JObject.Parse(ReadBody(request));
                PipelineUser user = data.Users.FirstOrDefault(u => u.Name == (string)logon["UserName"] && u.Password == (string)logon["Password"]);
                if (user == null)
                {
                    Reply(context, 401, JsonConvert.SerializeObject("invalid user"));
                    return;
                }
                string signature = Guid.NewGuid().ToString("N");
                signatures[signature] = user.Name;
                Reply(context, 200, JsonConvert.SerializeObject(new LogonResult { Signature = signature }));
                return;
            }

            string given = request.QueryString["Signature"];
            if (given == null || !signatures.ContainsKey(given))
            {
                Reply(context, 401, JsonConvert.SerializeObject("invalid signature"));
                return;
            }

            switch (route)
            {
                case "GET general/getversion":
                    Reply(context, 200, JsonConvert.SerializeObject(data.Version));
                    return;
                case "GET houses/getallhouses":
                    Reply(context, 200, JsonConvert.SerializeObject(data.Houses));
                    return;
                case "GET jobs/getalljob":
                    Reply(context, 200, JsonConvert.SerializeObject(Jobs(data.Jobs.Where(j => j.User == argument))));
                    return;
                case "GET jobs/getallactivejobs":
                    Reply(context, 200, JsonConvert.SerializeObject(Jobs(data.Jobs.Where(j => j.User == argument && j.Active))));
                    return;
                case "POST builderbom/importbimquantities":
                    Reply(context, 200, JsonConvert.SerializeObject(Import(JsonConvert.DeserializeObject<BIMImport>(ReadBody(request)))));
                    return;
                case "GET builderbom/getbimimportfile":
                    int houseId = int.Parse(argument);
                    Reply(context, 200, JsonConvert.SerializeObject(imports.ContainsKey(houseId) ? imports[houseId] : new List<BIMImportFile>()));
                    return;
            }
            Reply(context, 404, JsonConvert.SerializeObject("no route " + request.HttpMethod + " " + request.Url.AbsolutePath));
        }

        private List<Job> Jobs(IEnumerable<PipelineJob> jobs)
        {
            return jobs.Select(j => new Job { Id = j.Id, Number = j.Number, House = data.Houses.FirstOrDefault(h => h.HouseId == j.HouseId) }).ToList();
        }

        // An import names its asset by number: a house by its plan number, a job by its job number.
        // It is kept under that house; an asset the site does not know is refused (false).
        private bool Import(BIMImport import)
        {
            House house;
            if (import.AssetType == "Job")
            {
                PipelineJob job = data.Jobs.FirstOrDefault(j => j.Number == import.AssetNumber);
                house = job == null ? null : data.Houses.FirstOrDefault(h => h.HouseId == job.HouseId);
            }
            else
            {
                house = data.Houses.FirstOrDefault(h => h.PlanNo == import.AssetNumber);
            }
            if (house == null)
                return false;

            // Kept as a store would give it back: a product without parameters has an empty list.
            foreach (BIMImportProduct product in import.Products)
                product.Parameters = product.Parameters ?? new List<BIMImportParameter>();
            if (!imports.ContainsKey(house.HouseId))
                imports[house.HouseId] = new List<BIMImportFile>();
            imports[house.HouseId].Add(new BIMImportFile
            {
                FileName = import.AssetName + " " + import.ImportType + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                SourceName = import.SourceName,
                BIMImport = import
            });
            return true;
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                return reader.ReadToEnd();
        }

        private static void Reply(HttpListenerContext context, int status, string json)
        {
            byte[] bytes = new UTF8Encoding(false).GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
