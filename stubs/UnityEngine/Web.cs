// Stand-in for the engine's web requests: a real HTTP GET, or a POST of a form's fields, run in
// the background and polled by the scripts (isDone) or waited on by a coroutine.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task request;
        byte[] bytes = new byte[0];
        string failure = "";

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            request = Fetch(url, form);
        }

        async Task Fetch(string url, WWWForm form)
        {
            try
            {
                using (HttpResponseMessage response = form == null
                    ? await client.GetAsync(url)
                    : await client.PostAsync(url, new FormUrlEncodedContent(form.fields)))
                {
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
        }

        public bool isDone { get { return request.IsCompleted; } }
        /// <summary>Empty on success; the status or the failure otherwise.</summary>
        public string error { get { return isDone ? failure : ""; } }
        public string text { get { return isDone ? Encoding.UTF8.GetString(bytes) : ""; } }
        public Texture2D texture { get { return Texture2D.FromPng(isDone ? bytes : null); } }

        /// <summary>The engine frees the request here; the stand-in holds nothing once the fetch is done.</summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}
