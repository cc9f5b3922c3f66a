// Stand-in for the Unity engine: WWW and WWWForm over HttpClient, honouring the http_proxy variable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    static class Net
    {
        static readonly Dictionary<string, HttpClient> Clients = new Dictionary<string, HttpClient>();

        // One shared client per proxy setting (http_proxy is read at each request).
        internal static HttpClient Client()
        {
            var proxy = Application.Env("http_proxy") ?? "";
            lock (Clients)
            {
                if (!Clients.TryGetValue(proxy, out var c))
                {
                    var h = new HttpClientHandler { UseProxy = proxy != "" };
                    if (proxy != "") h.Proxy = new WebProxy(proxy);
                    // The 10-second timeout is set by this stub; Unity's WWW has no request
                    // timeout of its own.
                    Clients[proxy] = c = new HttpClient(h) { Timeout = TimeSpan.FromSeconds(10) };
                }
                return c;
            }
        }

        internal static string Text(byte[] b)
        {
            int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(b, skip, b.Length - skip);
        }
    }

    // The transfer runs on a background task; isDone turns true at the start of the first frame after
    // construction (EngineHost.Frame waits for the transfer), so a run does not depend on network timing.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task _task;
        byte[] _bytes = new byte[0];
        string _error;
        volatile float _progress;

        public WWW(string url) : this(url, (WWWForm)null) { }
        public WWW(string url, WWWForm form)
        {
            this.url = url;
            var http = Net.Client();
            _task = Task.Run(() => Fetch(http, form));
            Engine.www.Add(this);
        }

        async Task Fetch(HttpClient http, WWWForm form)
        {
            try
            {
                var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (form != null) req.Content = new ByteArrayContent(form.data) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } };
                using (var resp = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
                using (var s = await resp.Content.ReadAsStreamAsync())
                {
                    long total = resp.Content.Headers.ContentLength ?? 0;
                    var ms = new MemoryStream();
                    var buf = new byte[16384];
                    for (int n; (n = await s.ReadAsync(buf, 0, buf.Length)) > 0;)
                    {
                        ms.Write(buf, 0, n);
                        if (total > 0) _progress = Math.Min(0.99f, (float)ms.Length / total);
                    }
                    _bytes = ms.ToArray();
                    if (!resp.IsSuccessStatusCode) _error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e) { _error = e is TaskCanceledException ? "Request timeout" : e.Message; }
        }

        internal void Publish()
        {
            if (!_task.Wait(TimeSpan.FromSeconds(12))) _error = "Request timeout";
            isDone = true;
        }

        public string url { get; }
        public bool isDone { get; private set; }
        public override bool keepWaiting { get { return !isDone; } }
        public float progress { get { return isDone ? 1 : _progress; } }
        public string error { get { return isDone ? _error : null; } }
        public byte[] bytes { get { return isDone ? _bytes : new byte[0]; } }
        public string text { get { return Net.Text(bytes); } }
        public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(bytes); return t; } }
        /// <summary>
        /// Dispose does nothing in this stub, and the transfer keeps running; in Unity, disposing a
        /// WWW aborts a download that is still in progress.
        /// </summary>
        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public byte[] data { get { return new FormUrlEncodedContent(_fields).ReadAsByteArrayAsync().Result; } }
    }
}
