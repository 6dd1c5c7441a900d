// Console start of the pump controller stand-in (see PumpController.cs).
// dotnet run --project stubs/ModbusPumpController [-- <table file> <port>]
//   defaults: tables/impact-pro.txt 502 (the DeviceSettings default port; a port below 1024 may need rights, so pass e.g. 5020)
namespace ModbusPumpController
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string table = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "ModbusPumpTables", "impact-pro.txt");
            int port = args.Length > 1 ? int.Parse(args[1]) : 502;
            using var controller = PumpController.FromFile(table);
            controller.Written += entry => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {entry}");
            controller.Start(port);
            Console.WriteLine($"Modbus pump controller stand-in serving {table} on 127.0.0.1:{controller.Port}. Ctrl+C stops.");
            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
