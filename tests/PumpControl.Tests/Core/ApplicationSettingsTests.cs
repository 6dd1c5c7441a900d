/*
 * Checks that the settings file is created in the data folder on the first read and that written
 * values come back on the next read. It also checks that a file that cannot be parsed gives the
 * defaults. CoreSetup points the static DataFolder at a fresh temporary folder for each test.
 */
using PumpControl;
using Xunit;

namespace PumpControl.Tests.Core
{
    [Collection("Core")]
    public class ApplicationSettingsTests : IDisposable
    {
        private readonly CoreSetup setup = new CoreSetup();

        public void Dispose() => setup.Dispose();

        [Fact]
        public void ApplicationSettings_WrittenOnFirstReadAndReadBack()
        {
            // The subfolder does not exist yet, so the first Read has to create the file there
            // itself.
            ApplicationSettings.DataFolder = Path.Combine(setup.Folder, "new") + Path.DirectorySeparatorChar;

            var settings = ApplicationSettings.Read();
            Assert.True(File.Exists(Path.Combine(ApplicationSettings.DataFolder, "appsettings.json")));

            settings.Language = "de";
            settings.LicenseID = "L-1";
            Assert.True(ApplicationSettings.Write(settings));

            var read = ApplicationSettings.Read();
            Assert.Equal("de", read.Language);
            Assert.Equal("L-1", read.LicenseID);
        }

        [Fact]
        public void ApplicationSettings_UnreadableFileGivesDefaults()
        {
            // Overwrites the file CoreSetup wrote with text that is not valid JSON.
            File.WriteAllText(Path.Combine(ApplicationSettings.DataFolder, "appsettings.json"), "{ not json");

            var settings = ApplicationSettings.Read();

            Assert.Equal("en", settings.Language);
        }
    }
}
