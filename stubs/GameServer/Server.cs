// Stand-in for the game's servers, on this machine only: the song list and song files
// (/testsongs/...), the A/B copy endpoint (/ab: the texts of copy.json, keyed by ABText names, with
// status 200), click and install tracking (/click, /install: recorded), the latency settings
// endpoint (/settings/latency/...: recorded), and a plain 200 for anything else (the connectivity
// probe). The scripts' hosts reach it through WWW.HostMap.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer
{
    public sealed class LoopbackServer : IDisposable
    {
        /// <summary>The hosts the scripts name; all are served here.</summary>
        public static readonly string[] Hosts = { "songs.example", "api.tuner.example", "api.lessonsapp.example", "www.google.com" };

        readonly HttpListener listener = new HttpListener();
        readonly string folder;
        readonly Thread thread;

        /// <summary>Path and body of every POST, in order.</summary>
        public readonly List<KeyValuePair<string, string>> Posts = new List<KeyValuePair<string, string>>();

        public int Port { get; private set; }

        /// <summary>host=127.0.0.1:PORT for each host, as the Player's --hosts option takes it.</summary>
        public string HostMap
        {
            get
            {
                var pairs = new List<string>();
                foreach (var host in Hosts) pairs.Add(host + "=127.0.0.1:" + Port);
                return string.Join(",", pairs);
            }
        }

        public LoopbackServer(int port = 0, string songsFolder = null)
        {
            folder = songsFolder ?? Path.Combine(AppContext.BaseDirectory, "songs");
            for (int attempt = 0; ; attempt++)
            {
                Port = port != 0 ? port : new Random().Next(20000, 60000);
                listener.Prefixes.Clear();
                listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
                try { listener.Start(); break; }
                catch (HttpListenerException) when (port == 0 && attempt < 20) { }
            }
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context); }
                catch (Exception e) { Console.Error.WriteLine("server: " + e.Message); }
                finally { context.Response.Close(); }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                lock (Posts) Posts.Add(new KeyValuePair<string, string>(path, body));
            }
            byte[] reply;
            if (path.StartsWith("/testsongs/"))
            {
                var file = Path.Combine(folder, Path.GetFileName(path));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                reply = File.ReadAllBytes(file);
            }
            else if (path == "/ab")
            {
                var copy = File.ReadAllText(Path.Combine(folder, "copy.json")).Trim();
                reply = Encoding.UTF8.GetBytes("{\"status\": 200, " + copy.Substring(1));
            }
            else
            {
                reply = Encoding.UTF8.GetBytes("{\"status\": 200}");
            }
            context.Response.StatusCode = 200;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }

        /// <summary>Serves until standard input closes: dotnet run --project stubs/GameServer -- [--port N]</summary>
        public static void Main(string[] args)
        {
            int port = args.Length == 2 && args[0] == "--port" ? int.Parse(args[1]) : 5055;
            using (var server = new LoopbackServer(port))
            {
                Console.WriteLine("serving " + server.HostMap);
                Console.In.ReadToEnd();
            }
        }
    }
}
