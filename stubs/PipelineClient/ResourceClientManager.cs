// Stand-in for the Pipeline client library's ResourceClientManager: logs a user on to the Pipeline
// site at RootUri (POST /Account/Logon), which answers with a signature.
using System;
using System.Net;
using Newtonsoft.Json;
using RestSharp;

namespace Pipeline.ClientManager.Client
{
    public class ResourceClientManager
    {
        public string RootUri { get; set; }

        public string Signature { get; set; }

        // A refused logon throws with the message "invalid user"; an unreachable site throws the
        // transport's own error.
        public LogonResult Logon(string user, string password)
        {
            var client = new RestClient(RootUri + "/Account/Logon");
            var request = new RestRequest(Method.POST);
            request.AddHeader("Content-Type", "application/json");
            string body = JsonConvert.SerializeObject(new { UserName = user, Password = password });
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            IRestResponse response = client.Execute(request);

            if (response.ResponseStatus != ResponseStatus.Completed)
                throw response.ErrorException ?? new Exception(response.ErrorMessage);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new Exception("invalid user");
            if (response.StatusCode != HttpStatusCode.OK)
                throw new Exception(RootUri + " answered " + (int)response.StatusCode + " " + response.StatusDescription);

            return JsonConvert.DeserializeObject<LogonResult>(response.Content);
        }
    }
}
