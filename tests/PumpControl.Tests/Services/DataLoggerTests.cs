/*
 * Checks the data logger's text files. Rows appear while the program runs, Restart with a name
 * starts a new file whose name ends in that suffix, and Restart with false renames the current
 * file and keeps appending to it. Lines opens with FileShare.ReadWrite so a file can be read while
 * the logger still writes it.
 */
using PumpControl;
using PumpControl.Tests.Core;
using Xunit;

namespace PumpControl.Tests.Services
{
    [Collection("Core")]
    public class DataLoggerTests : IDisposable
    {
        private readonly ServicesSetup setup = new ServicesSetup();
        private MultiPumpControl mpc;

        public void Dispose()
        {
            mpc?.Stop();
            setup.Dispose();
        }

        private static string[] Lines(string path)
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Empty entries are dropped, so a trailing newline adds no line.
            return new StreamReader(stream).ReadToEnd().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public async Task Logger_WritesARowASecond_AndRestartStartsANewFile()
        {
            mpc = setup.StartWithPump();
            // The value is later expected as 4321.46, rounded to two decimals in the third column.
            setup.Pump.SetHolding(319, "f:4321.456"); // discharge pressure
            mpc.Start();
            var data = mpc.DataLogger.Data;
            string first = data.Filepath;

            // Skip(2) passes over the two lines before the data rows, and the wait ends once a row
            // carries the pressure.
            await CoreSetup.Until(() => Lines(first).Skip(2).Any(l => l.Split(';')[2] == "4321.46"));
            var lines = Lines(first);
            Assert.StartsWith("Date;Time;Active pumps max Pressure;", lines[0]);
            // Each data row has 22 semicolon-separated fields.
            Assert.Equal(22, lines[2].Split(';').Length);
            Assert.True(data.Recording);

            mpc.DataLogger.Restart("stage 2");

            Assert.EndsWith("_stage 2.txt", data.Filepath);
            // Waits until the new file exists with at least three lines: two header lines and one
            // row.
            await CoreSetup.Until(() => File.Exists(data.Filepath) && Lines(data.Filepath).Length >= 3);
            Assert.False(data.Error);
        }

        [Fact]
        public async Task Restart_WithoutNewFile_RenamesTheFileAndGoesOn()
        {
            mpc = setup.Start();
            mpc.Start();
            var data = mpc.DataLogger.Data;
            await CoreSetup.Until(() => data.Recording);

            mpc.DataLogger.Restart("renamed", false);

            // Only one file remains in the folder, so the rename left no old file behind.
            Assert.Single(Directory.GetFiles(data.Folder));
            Assert.EndsWith("_renamed.txt", Directory.GetFiles(data.Folder)[0]);
            // Rows are counted after the rename, and the wait shows that new rows still reach the
            // renamed file.
            int rows = Lines(data.Filepath).Length;
            await CoreSetup.Until(() => Lines(data.Filepath).Length > rows);
        }
    }
}
