using Npgsql;
using PumpControl;
using PumpControl.Tests.Core;
using Xunit;

namespace PumpControl.Tests.Services
{
    /// <summary>
    /// The core setup (temporary data folder) with the application settings the services read, and
    /// reads of what the DB logger stored in PostgreSQL (started by .ci/run).
    /// </summary>
    public sealed class ServicesSetup : IDisposable
    {
        public CoreSetup Core { get; } = new CoreSetup();
        public AppSettings AppSettings { get; } = new AppSettings();

        /// <summary>Writes the application settings, then builds MultiPumpControl on them.</summary>
        public MultiPumpControl Start(Action<PumpControl.Models.MultiPumpSettings> change = null, params string[] groups)
        {
            ApplicationSettings.Write(AppSettings);
            return Core.Start(change, groups);
        }

        /// <summary>The Impact Pro stand-in (discharge pressure 5000, total 150.5) linked to the first unit by StartWithPump.</summary>
        public ModbusPumpController.PumpController Pump { get; private set; }

        public MultiPumpControl StartWithPump(Action<PumpControl.Models.MultiPumpSettings> change = null, params string[] groups)
        {
            Pump = ModbusPumpController.PumpController.FromFile(Path.Combine(AppContext.BaseDirectory, "ModbusPumpTables", "impact-pro.txt"));
            Pump.Start();
            return Start(s => { s.DeviceSettings[0].Port = Pump.Port; change?.Invoke(s); }, groups);
        }

        public T Scalar<T>(string sql, params (string Name, object Value)[] parameters)
        {
            using var connection = new NpgsqlConnection(new AppSettings().ConnectionString);
            connection.Open();
            using var command = new NpgsqlCommand(sql, connection);
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value);
            return (T)command.ExecuteScalar();
        }

        public void Dispose()
        {
            Pump?.Dispose();
            Core.Dispose();
        }
    }
}
