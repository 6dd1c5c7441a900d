// Console start of the licence-server stand-in (see RefusingLicenseServer.cs).
// dotnet run --project stubs/LicenseServer [-- <port>]   (default port 5080, 127.0.0.1 only)
namespace LicenseServer
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            await using var server = await RefusingLicenseServer.StartAsync(port);
            Console.WriteLine($"Licence-server stand-in on {server.Address}: refuses every request. Set DMS_LICENSE_SERVER={server.Address}");
            await server.WaitForShutdownAsync();
        }
    }
}
