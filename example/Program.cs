// Example host: plays the engine's part - starts the web server stand-in, loads Landing, reads commands.
using System;
using System.IO;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Flags are read in pairs. An odd trailing argument is ignored, while any unknown flag
        /// prints usage and returns 2.
        /// </summary>
        public static int Main(string[] args)
        {
            string script = null;
            var o = Boot.Options;
            for (int i = 0; i + 1 < args.Length; i += 2) {
                var v = args[i + 1];
                switch (args[i]) {
                case "--server":
                    // "host" alone keeps the default port; "host:1234" also sets the port.
                    var hp = v.Split(':');
                    o.Host = hp[0];
                    if (hp.Length > 1)
                        o.Port = int.Parse(hp[1]);
                    break;
                case "--user": o.User = v; break;
                case "--password": o.Password = v; break;
                case "--script": script = v; break;
                default:
                    Console.WriteLine("usage: example [--server HOST:PORT] [--user NAME] [--password PWD] [--script FILE]");
                    return 2;
                }
            }

            var data = Environment.GetEnvironmentVariable("THB_DATA_PATH");
            // Without THB_DATA_PATH, each run gets a fresh temp folder named with 8 hex digits of
            // a new Guid, so runs do not share saved files.
            if (string.IsNullOrEmpty(data))
                data = Path.Combine(Path.GetTempPath(), "thb-example-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(data);
            Application.persistentDataPath = data;
            // When no http_proxy is set, the port returned by WebServer.Start(0) becomes the local
            // proxy address.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("http_proxy")))
                Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + WebServer.Start(0));
            Console.WriteLine("data: " + data);
            Console.WriteLine("proxy: " + Environment.GetEnvironmentVariable("http_proxy"));
            Console.WriteLine("server: " + o.Host + ":" + o.Port + " user: " + o.User);
            Console.WriteLine(Host.Help);

            // Scenes must be registered before LoadLevel so that the name "Landing" can be
            // resolved.
            Boot.RegisterAll();
            Application.LoadLevel("Landing");

            // Script lines are echoed with a "> " prefix, and the script stops at the first
            // command that leaves Quit true.
            if (script != null)
                foreach (var line in File.ReadAllLines(script))
                    if (!Exec(line, true))
                        break;
            if (!Host.Quit) {
                // With redirected input, lines are echoed and no prompt is shown. Interactively,
                // "> " is written before each read. Reading ends at end of input or on quit.
                var echo = Console.IsInputRedirected;
                string line;
                while ((echo ? true : Prompt()) && (line = Console.ReadLine()) != null)
                    if (!Exec(line, echo))
                        break;
                // When input runs out without quit, five more frames run before exit.
                if (!Host.Quit)
                    EngineHost.Frames(5);
            }
            Console.Out.Flush();
            WebServer.Stop();
            // Environment.Exit ends the process with code 0 even if other threads are still
            // running.
            Environment.Exit(0);
            return 0;
        }

        static bool Prompt()
        {
            Console.Write("> ");
            return true;
        }

        /// <summary>
        /// Returns false once quit was requested, which tells both reading loops to stop.
        /// </summary>
        static bool Exec(string line, bool echo)
        {
            if (echo && line.Trim().Length > 0)
                Console.WriteLine("> " + line);
            var output = Host.Run(line);
            if (output.Length > 0)
                Console.WriteLine(output);
            return !Host.Quit;
        }
    }
}
