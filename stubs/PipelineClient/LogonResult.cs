// Stand-in for the Pipeline client library's LogonResult: what the site answers to a logon.
namespace Pipeline.ClientManager.Client
{
    public class LogonResult
    {
        public string Signature { get; set; }
    }
}
