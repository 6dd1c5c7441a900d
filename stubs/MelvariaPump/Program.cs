// Console start of the MELVARIA pump stand-in (see PumpController.cs).
// dotnet run --project stubs/MelvariaPump [-- <pump name> <listener address> <port> <own address>]
//   defaults: MELVARIA1 http://127.0.0.1:8080/ 3000 127.0.0.1 (the ports of MelvariaSettings.json); a second
//   stand-in takes another loopback address, e.g. 127.0.0.2, and the same port
namespace MelvariaPumpStub
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            string name = args.Length > 0 ? args[0] : "MELVARIA1";
            string listener = args.Length > 1 ? args[1] : "http://127.0.0.1:8080/";
            int port = args.Length > 2 ? int.Parse(args[2]) : 3000;
            var ip = System.Net.IPAddress.Parse(args.Length > 3 ? args[3] : "127.0.0.1");
            await using var pump = await PumpController.StartAsync(name, listener, port, ip);
            Console.WriteLine($"MELVARIA pump stand-in '{name}' on {pump.Address}, pushing to {listener}. Ctrl+C stops.");
            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Cancel(); };
            await pump.RunAsync(stop.Token);
        }
    }
}
