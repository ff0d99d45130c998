using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace Obletro.Tests.Support
{
    /// <summary>
    /// The content server stand-in, started once for the whole run. ApiService reads its base URL once per process,
    /// so every test that reaches ApiService calls Start first.
    /// Access tokens last 65 s, so the login's refresh timer (due 60 s before expiry) renews them after about 5 s.
    /// </summary>
    public static class ContentServer
    {
        public const string Url = "http://127.0.0.1:5181/";
        static Process process;

        public static void Start()
        {
            Environment.SetEnvironmentVariable("OBLETRO_API_URL", Url);
            if (process != null)
                return;
            var dll = Path.Combine(Repository.Root, "stubs/ContentServer/bin/Debug/net10.0/ContentServer.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url.TrimEnd('/')} --AccessTokenSeconds 65") { RedirectStandardOutput = true, RedirectStandardError = true });
            AppDomain.CurrentDomain.ProcessExit += (_, _) => process.Kill();
            using var client = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    client.GetAsync(Url).Result.EnsureSuccessStatusCode();
                    return;
                }
                catch (AggregateException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new InvalidOperationException("content server stand-in did not start");
        }
    }

    public static class Repository
    {
        public static string Root
        {
            get
            {
                var dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Obletro.csproj")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }
    }
}
