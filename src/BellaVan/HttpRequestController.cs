/*
 * Performs blocking HTTP GET and form POST calls and returns each response body as a string. Both
 * calls turn a scheme-relative URL into an http one and can attach a BellaVan-Params header, built
 * by joining a fixed dictionary of device fields into a URL-escaped query string. HttpGet returns
 * null for 404, 500 and for WebExceptions that are not protocol errors with a response, and
 * rethrows other HTTP status errors. HttpPost lets every error propagate.
 */
using BellaVan;
using System;
using System.Net;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace BellaVan
{
    public class HttpRequestController
    {
        public HttpRequestController()
        {
        }
        public static string HttpGet(string url)
        {
            return HttpGet(url, false);
        }
        public static string HttpGet(string url, bool isIncludeBellavanHeader)
        {
            if (url.StartsWith ("//"))
                url = "http:" + url;

            Logger.DebugLog("VRAd", "HttpGet:url: " + url);

            // The BellaVan-Params header is attached whether isIncludeBellavanHeader is true or
            // false.
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            
            req.Headers["BellaVan-Params"] = getBellavanParamsString();

            // Stays null unless a body is read, so every failure swallowed below returns null to
            // the caller.
            string result = null;
            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    StreamReader sr = new StreamReader(resp.GetResponseStream());
                    result = sr.ReadToEnd();
                }
            }
            catch (WebException e)
            {
                // Only protocol errors that carry a response are inspected; timeouts, DNS and
                // connection failures fall through with result still null.
                if (e.Status == WebExceptionStatus.ProtocolError && e.Response != null)
                {
                    HttpWebResponse resp = (HttpWebResponse)e.Response;
                    switch (resp.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            // http site not found
                            break;
                        case HttpStatusCode.InternalServerError:
                            break;
                        // Any other status, such as 403, rethrows the original WebException and
                        // skips the Close below.
                        default:
                            throw;
                    }
                    // Reached only for 404 and 500; closing releases the error response.
                    resp.Close();
                }
            }

            Logger.DebugLog("VRAd", "HttpGet:result: " + result);
            return result;
        }


        public static string HttpPost(string url, string postData, bool isIncludeBellavanHeader)
        {
            if (url.StartsWith ("//"))
                url = "http:" + url;

            Logger.DebugLog("VRAd", "HttpGet:url: " + url);


            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;

            // The body is encoded as ASCII, so postData should already be form-URL-encoded; a
            // non-ASCII character would be sent as '?'.
            byte[] data = System.Text.ASCIIEncoding.ASCII.GetBytes(postData);

            // Method, ContentType, ContentLength and headers must all be set before
            // GetRequestStream is called; ContentLength matches the exact byte count written
            // below.
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = data.Length;
            if (isIncludeBellavanHeader) req.Headers["BellaVan-Params"] = getBellavanParamsString();
            using (System.IO.Stream stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // Unlike HttpGet, any HTTP error status comes back as a thrown WebException.
            using (var response = (HttpWebResponse) req.GetResponse())
            {
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        private static Dictionary<string, string> getBellavanParamsDict()
        {
            // Built fresh on each call, so model and os reflect Unity's SystemInfo at that moment.
            Dictionary<string, string> dict = new Dictionary<string, string>
            {
                { "device", "android" },
                { "platform", "cardboard" },
                {"ifa", "00000000-0000-0000-0000-000000000000"},
                {"model", SystemInfo.deviceModel },
                {"os", SystemInfo.operatingSystem }
            };
            return dict;
        }
        private static string getBellavanParamsString()
        {
            string bellavanParamsString = "";
            foreach(KeyValuePair<string, string> entry in getBellavanParamsDict())
            {
                // The separator goes before every entry but the first, so the string never starts
                // or ends with &.
                if(bellavanParamsString != "")
                {
                    bellavanParamsString += "&";
                }
                bellavanParamsString += WWW.EscapeURL(entry.Key) + "=" + WWW.EscapeURL(entry.Value);
            }
            return bellavanParamsString;
        }
    }
}
