using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace BralaVik.Tests
{
    /// <summary>
    /// The back end stand-in (stubs/Server), started once on a free port of this machine.
    /// </summary>
    public static class TestServer
    {
        static Process _process;

        public static string Url { get; private set; }

        /// <summary>
        /// What the server printed: a line per call, and what it was sent to keep or pass on.
        /// </summary>
        public static readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();

        /// <summary>
        /// The checkout's folder, which holds BralaVik.sln.
        /// </summary>
        public static string Root
        {
            get
            {
                var root = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(root, "BralaVik.sln")))
                {
                    root = Path.GetDirectoryName(root);
                }
                return root;
            }
        }

        /// <summary>
        /// The server's data file, as it starts from.
        /// </summary>
        public static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "Server", "data.json")));

        /// <summary>
        /// The server's answer to a call, made apart from the app: signed in as <paramref name="user"/>
        /// unless it is null.
        /// </summary>
        public static JsonNode Ask(string user, string password, string path, object body = null)
        {
            using var server = user != null ? SignedIn(user, password) : new HttpClient { BaseAddress = new Uri(Url) };
            return Ask(server, path, body ?? new { });
        }

        /// <summary>
        /// A session of the customer on the server, to read the server's own answers.
        /// </summary>
        public static HttpClient SignedIn(string user, string password)
        {
            var server = new HttpClient { BaseAddress = new Uri(Url) };
            var login = Ask(server, "/main/auth/login", new { UserName = user, Password = password });
            server.DefaultRequestHeaders.Add("Auth-Token", (string)login["Token"]);
            return server;
        }

        public static JsonNode Ask(HttpClient server, string path, object body)
        {
            var response = server.PostAsync(path, JsonContent.Create(body)).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            return JsonNode.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        public static void Ensure()
        {
            if (_process != null)
            {
                return;
            }

            var server = Directory.GetFiles(Path.Combine(Root, "stubs", "Server", "bin"), "BralaVik.Server.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}";

            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls {Url}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) Log.Enqueue(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => _process.Kill(true);

            using (var client = new HttpClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetAsync(Url + "/main/web/Faq").Wait();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            throw new InvalidOperationException("the server did not start");
        }
    }
}
