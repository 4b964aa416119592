// Stand-in for the proxy of the remote signed data service: every call is handed to the
// local replacement of the service (WsGESubstitute.Service_Substitute).
using System.Data;
using WsGESubstitute;

namespace WebReference
{
    public class Service_GeoEnvironWse : Microsoft.Web.Services3.WebServicesClientProtocol
    {
        private readonly Service_Substitute service = new Service_Substitute();

        public string ConnectedToDB() { return service.ConnectedToDB(); }
        public string GetWsVersion() { return service.GetWsVersion(); }
        public DataSet Get(string sql, string hash) { return service.Get(sql, hash); }
        public DataSet GetMultiple(string[] sql, string hash) { return service.GetMultiple(sql, hash); }
        public int Set(string sql, string hash) { return service.Set(sql, hash); }
        public int SetMultiple(string[] sql, string hash) { return service.SetMultiple(sql, hash); }
        public string[] GetMultipleSeq_no(string[] tableNames, string hash) { return service.GetMultipleSeq_no(tableNames, hash); }
        public bool SaveFileToDB(string sql, byte[] file, string hash) { return service.SaveFileToDB(sql, file, hash); }
        public bool SendMail(string from, string to, string subject, byte[] body, string hash) { return service.SendMail(from, to, subject, body, hash, null); }
    }
}
