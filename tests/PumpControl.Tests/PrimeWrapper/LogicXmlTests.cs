using LogicProgram;
using PrimeWrapper;
using Xunit;

namespace PumpControl.Tests.Prime
{
    public class LogicXmlTests
    {
        // A logic.xml as the unit's controller exports it (LabVIEW data XML).
        private const string LogicXml = """
            <?xml version="1.0" encoding="UTF-8"?>
            <LVData xmlns="http://www.ni.com/LVData">
              <Cluster><Name>Logic</Name>
                <SGL><Name>Max Rod Load</Name><Val>250000</Val></SGL>
                <Boolean><Name>Allow Shift in Lockup?</Name><Val>1</Val></Boolean>
                <I32><Name>ASTM Engine Speed Acceleration Rate Limit</Name><Val>40</Val></I32>
                <Cluster><Name>Pump Factors</Name>
                  <SGL><Name>#ofPlungers</Name><Val>5</Val></SGL>
                  <SGL><Name>Diameter (in)</Name><Val>4.5</Val></SGL>
                  <SGL><Name>Gear Ratio</Name><Val>6.353</Val></SGL>
                </Cluster>
                <Cluster><Name>Alarms</Name>
                  <SGL><Name>OvertripStpt</Name><Val>9500</Val></SGL>
                  <SGL><Name>LubePSIAlrm</Name><Val>NaN</Val></SGL>
                  <Boolean><Name>Idle/N on LowLubePress?</Name><Val>TRUE</Val></Boolean>
                </Cluster>
              </Cluster>
            </LVData>
            """;

        [Fact]
        public void LogicXmlIsReadIntoLogicConfig()
        {
            // The Pump Factors and Alarms values come from clusters nested inside Logic, and they
            // are expected alongside the top-level ones.
            var config = LogicXmlParser.ParseLogicXml(LogicXml);

            Assert.True(config.ParseSuccessful);
            Assert.Equal(5f, config.NumberOfPlungers);
            Assert.Equal(4.5f, config.Diameter);
            Assert.Equal(6.353f, config.GearRatio);
            Assert.Equal(9500f, config.OvertripStpt);
            // The literal NaN text must come through as a NaN float.
            Assert.True(float.IsNaN(config.LubePsiAlrm));
            // Boolean entries written as TRUE and as 1 must both read as true.
            Assert.True(config.IdleOnLowLubePress);
            Assert.Equal(250000f, config.MaxRodLoad);
            Assert.True(config.AllowShiftInLockup);
            Assert.Equal(40, config.AstmEngineSpeedAccelerationRateLimit);
            // Stroke has no entry in the sample, so the config is expected to keep 0 for it.
            Assert.Equal(0f, config.Stroke);
        }

        [Fact]
        public void BadLogicXmlIsNotParsed()
        {
            // The document stops after an opening Cluster, so the parser must report failure
            // rather than throw.
            Assert.False(LogicXmlParser.ParseLogicXml("<LVData xmlns=\"http://www.ni.com/LVData\"><Cluster>").ParseSuccessful);
        }

        [Fact]
        public void UnreachableUnitGivesNoLogicXml()
        {
            // Both flags go in by ref and must still be false after the failed download.
            bool ignoreSftp1 = false, ignoreSftp2 = false;

            string xml = FileDownloader.DownloadLogicXml("127.0.0.1", ref ignoreSftp1, "/home/lvuser/natinst/bin/config/logic.xml",
                ref ignoreSftp2, "/home/lvuser/natinst/bin/logic.xml", "/ni-rt/startup/logic.xml");

            Assert.Null(xml);
            Assert.False(ignoreSftp1 || ignoreSftp2);
        }
    }
}
