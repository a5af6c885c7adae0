using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using RestSharp;
using MelvaZo.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelvaZo.Tests
{
    public static class TestHome
    {
        /// <summary>
        /// LocalApplicationData (settings file, ErrorLog.txt) goes to a folder of this run's own.
        /// </summary>
        [ModuleInitializer]
        internal static void init()
        {
            // The process ID keeps concurrent test runs from sharing a settings file or log.
            string home = Path.Combine(Path.GetTempPath(), "melvazo-tests-" + System.Environment.ProcessId);
            Directory.CreateDirectory(home);
            // On Linux and macOS, .NET resolves LocalApplicationData from XDG_DATA_HOME, so this
            // takes effect only because a module initializer runs before any other code in the
            // assembly.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        }

        public static string logPath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "MelvaZo", "ErrorLog.txt");
    }

    /// <summary>
    /// Starts the claims replacement on a free loopback port and the minfos and zDispense
    /// replacements on their own ports, points the settings file at the claims one, signs in and
    /// loads the profile, as the program's start does.
    /// </summary>
    public class StubServers : System.IDisposable
    {
        readonly WebApplication claims;
        readonly WebApplication minfos;
        readonly WebApplication zDispense;

        public StubServers()
        {
            // Port 0 makes the system pick a free port. The listener is stopped so that the claims
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string folder = System.AppContext.BaseDirectory;
            claims = ClaimsService.Create("http://localhost:" + port, Path.Combine(folder, "seed.json"));
            minfos = MinfosServer.Create("http://localhost:8801", Path.Combine(folder, "dispense.json"));
            zDispense = ZDispenseServer.Create("http://localhost:8800", Path.Combine(folder, "dispense.json"));
            claims.StartAsync().Wait();
            minfos.StartAsync().Wait();
            zDispense.StartAsync().Wait();

            // The trailing slash is included because callers append paths such as
            // "register/loginV112" to this URL.
            zephyrSettings.stored = new settingsData { zephyrURL = "http://localhost:" + port + "/" };
            zephyrSettings.stored.save();
            // The token is kept as the API key, so later calls in every test are authenticated.
            zephyrSettings.thisAPIKey = signIn("Pharm4cy!").token;
            Utility.getProfileData();
        }

        public static zephyrResponseDataList signIn(string password)
        {
            string body = JsonConvert.SerializeObject(new loginDetails { ChemShortCode = "NWP01", chemistPassword = password });
            return JsonConvert.DeserializeObject<zephyrResponseDataList>(Utility.callZephyrAPI(Method.Post, "register/loginV112", false, "", body, Utility.getDeviceInfo()));
        }

        public void Dispose()
        {
            claims.StopAsync().Wait();
            minfos.StopAsync().Wait();
            zDispense.StopAsync().Wait();
        }
    }

    /// <summary>
    /// Every class marked with the "stubs" collection shares one StubServers instance, and Dispose
    /// runs after the last of them.
    /// </summary>
    [CollectionDefinition("stubs")]
    public class StubsCollection : ICollectionFixture<StubServers>
    {
    }
}
