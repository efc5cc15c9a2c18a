// Stand-in for COSystemLib.Log and COSystemLib.Service: the error log and the work-order service's push.
using System;
using System.Diagnostics;
using System.Net;
using System.Web;

namespace COSystemLib.Log
{
    public interface ILogger
    {
        void LogException(string message, Exception ex);
    }

    public class Logger : ILogger
    {
        public void LogException(string message, Exception ex)
        {
            Trace.WriteLine(message + " " + ex);
        }
    }
}

namespace COSystemLib.Service
{
    public class DoPostHttps
    {
        // the work-order service's address: appSettings MaintainOrderUrl followed by the service's id
        public string GetAcceptMaintainOrderUrl(string serviceId)
        {
            return Settings.AppSetting("MaintainOrderUrl") + serviceId;
        }

        // System.Net reads its configuration through System.Web's once a request exists, and that fails outside a web site,
        // so, as Settings reads the .config outside the request, the post is made with the request set aside
        public static string DoHttpPost(string data, string url)
        {
            HttpContext request = HttpContext.Current;
            HttpContext.Current = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                    return client.UploadString(url, "POST", data ?? "");
                }
            }
            finally
            {
                HttpContext.Current = request;
            }
        }
    }
}
