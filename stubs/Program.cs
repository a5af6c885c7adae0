// Starts the replacements for the servers MelvaZo calls, on loopback: the claims service, the
// zDispense server and the minfos SOAP services. Usage: dotnet run --project stubs [claimsUrl]
namespace MelvaZo.Stubs;

public static class Program
{
    public static async Task Main(string[] args)
    {
        string claimsUrl = args.Length > 0 ? args[0] : "http://localhost:5080";
        string folder = AppContext.BaseDirectory;
        var servers = new[]
        {
            ClaimsService.Create(claimsUrl, Path.Combine(folder, "seed.json")),
            ZDispenseServer.Create("http://localhost:8800", Path.Combine(folder, "dispense.json")),
            MinfosServer.Create("http://localhost:8801", Path.Combine(folder, "dispense.json")),
        };
        foreach (var server in servers) await server.StartAsync();
        Console.WriteLine("Claims service on " + claimsUrl + ", zDispense on :8800, minfos on :8801. Ctrl+C ends.");
        await Task.WhenAll(servers.Select(s => s.WaitForShutdownAsync()));
    }
}
