// Stand-in for the connectivity, update, report and avatar web servers: HTTP/1.1 on 127.0.0.1, proxy or origin form.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class WebServer
{
    public static bool Offline; // or env WEBSTUB_OFFLINE=1: the connectivity check answers 503
    public static bool ZipsMissing; // the update zips answer 404
    static TcpListener _listener;
    static byte[] _interpreter, _logic;
    static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP4//8/AwAI/AL+eMSysAAAAABJRU5ErkJggg==");

    public static int Start(int port = 0)
    {
        Stop();
        string py = FindPython();
        _interpreter = Zip(Path.Combine(py, "interpreter"));
        _logic = Zip(Path.Combine(py, "logic"));
        var l = _listener = new TcpListener(IPAddress.Loopback, port);
        l.Start();
        Task.Run(async () =>
        {
            try { while (true) { var c = await l.AcceptTcpClientAsync(); _ = Task.Run(() => Serve(c)); } }
            catch (Exception) { }
        });
        return ((IPEndPoint)l.LocalEndpoint).Port;
    }

    public static void Stop()
    {
        if (_listener != null) _listener.Stop();
        _listener = null;
    }

    static string FindPython()
    {
        string env = Environment.GetEnvironmentVariable("WEBSTUB_PYTHON_DIR");
        if (!string.IsNullOrEmpty(env)) return env;
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, "stubs", "python");
                if (Directory.Exists(p)) return p;
            }
        throw new DirectoryNotFoundException("stubs/python not found; set WEBSTUB_PYTHON_DIR");
    }

    static byte[] Zip(string root)
    {
        var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            if (Directory.Exists(root))
                foreach (string f in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    string rel = Path.GetRelativePath(root, f).Replace('\\', '/');
                    if (rel.EndsWith(".pyc") || rel.Split('/').Contains("__pycache__")) continue;
                    using (var s = zip.CreateEntry(rel).Open()) s.Write(File.ReadAllBytes(f));
                }
        return ms.ToArray();
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        {
            var head = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                if (head.Length >= 4 && Encoding.ASCII.GetString(head.ToArray(), (int)head.Length - 4, 4) == "\r\n\r\n") break;
            }
            string[] lines = Encoding.UTF8.GetString(head.ToArray()).Split("\r\n");
            string[] req = lines[0].Split(' ');
            if (req.Length < 3) return;
            string host = "", length = "0";
            foreach (string h in lines.Skip(1))
            {
                int i = h.IndexOf(':');
                if (i < 0) continue;
                string k = h.Substring(0, i).Trim().ToLowerInvariant(), v = h.Substring(i + 1).Trim();
                if (k == "host") host = v;
                if (k == "content-length") length = v;
            }
            var body = new byte[int.Parse(length)];
            // Only a body sized by Content-Length is read here. HTTP/1.1 servers must also accept
            // chunked request bodies, but this stub neither reads nor decodes them.
            for (int n = 0, r; n < body.Length && (r = stream.Read(body, n, body.Length - n)) > 0; n += r) { }
            var uri = new Uri(req[1].StartsWith("http://") ? req[1] : "http://" + host + req[1]);
            string key = uri.Host + uri.AbsolutePath, type = "text/plain";
            int code = 200;
            byte[] data = null;
            if (key == "www.baidu.com/robots.txt")
            {
                if (Offline || Environment.GetEnvironmentVariable("WEBSTUB_OFFLINE") == "1") { code = 503; data = new byte[0]; }
                else data = Encoding.UTF8.GetBytes("User-agent: Baiduspider\nDisallow: /\n");
            }
            else if (key.StartsWith("updates.example/update-index/"))
                data = Encoding.UTF8.GetBytes("http://updates.example/zips/" + key.Substring(29) + ".zip");
            else if (key.StartsWith("updates.example/zips/") && key.EndsWith(".zip"))
            {
                data = ZipsMissing ? null : key == "updates.example/zips/python27.zip" ? _interpreter : _logic;
                type = "application/zip";
            }
            else if (key == "reports.example/interconnect/bugreport")
            {
                var fields = Encoding.UTF8.GetString(body).Split('&').Select(p => p.Split('=')).Select(kv =>
                    kv[0] + "=" + (kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')).Replace("\n", "\\n") : ""));
                Console.WriteLine("[report] " + string.Join(" ", fields));
                data = Encoding.UTF8.GetBytes("OK");
            }
            else if (key.StartsWith("avatar.example/avatars/")) { data = Png; type = "image/png"; }
            if (data == null) { code = 404; data = new byte[0]; }
            Console.WriteLine("[web] " + req[0] + " " + uri + " -> " + code);
            string status = code == 200 ? "OK" : code == 404 ? "Not Found" : "Service Unavailable";
            // HTTP/1.1 keeps a connection open for more requests by default. This stub instead
            // answers a single request per connection, sends Connection: close, and closes the
            // socket when Serve returns.
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + code + " " + status + "\r\nContent-Type: " + type +
                "\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n"));
            stream.Write(data);
        }
    }
}

static class Program
{
    static void Main(string[] args)
    {
        int i = Array.IndexOf(args, "--port");
        WebServer.Offline = args.Contains("--offline");
        int port = WebServer.Start(i >= 0 ? int.Parse(args[i + 1]) : 8123);
        Console.WriteLine("[web] listening on 127.0.0.1:" + port + (WebServer.Offline ? " (offline)" : "") + "; Ctrl+C or EOF on stdin stops");
        while (Console.In.ReadLine() != null) { }
        WebServer.Stop();
    }
}
