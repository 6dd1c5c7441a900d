// Console start of the cloud export service stand-in (see CloudServiceStandIn.cs).
// dotnet run --project stubs/CloudService [-- <port>]   (default port 5090, 127.0.0.1 only)
namespace CloudService
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5090;
            await using var service = await CloudServiceStandIn.StartAsync(port);
            Console.WriteLine($"Cloud export service stand-in on {service.Address}. Set CloudApiBaseAddress to it.");
            await service.WaitForShutdownAsync();
        }
    }
}
