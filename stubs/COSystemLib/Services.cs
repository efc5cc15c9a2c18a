// Stand-in for COSystemLib.Log and COSystemLib.Service: the error log and the work-order service's push.
using System;
using System.Diagnostics;
using System.Net;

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

        public static string DoHttpPost(string data, string url)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, "POST", data ?? "");
            }
        }
    }
}
