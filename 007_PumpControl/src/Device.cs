/*
 * Represents one field pump unit and ties together its settings, live data, commands,
 * vendor-specific communication link, valve assignment, alarms and diagnostic messages. The
 * constructor wires these parts in a fixed order. Data exists before the measurement channel list
 * is built. The communication object is chosen from the configured link type, and its
 * settings-loaded event is routed back here. On the first settings load, the unit settles its work
 * mode, raises its own event, and creates its diagnostic messages and alarms. The group control
 * bar asks CanControlFromMPC before steering the unit, and data acquisition reads
 * GetDasChannelsData.
 */
using System.ComponentModel;
using NLog;
using PrimeWrapper;
using rollcan;

namespace PumpControl
{
    public class Device
    {
        public string LogPrefix { get; set; } = "";
        public PumpControl.Comm.DeviceComm DeviceComm { get; private set; }
        public PumpControl.Models.DeviceData DeviceData { get; private set; }
        public PumpControl.Models.DeviceSettings DeviceSettings { get; private set; } = null;
        public PumpControl.Commands.DeviceCommands DeviceCommands { get; private set; } = null;

        public MultiPumpControl MultiPumpControl { get; private set; } = null;

        /// <summary>
        /// Reads straight through to the owning MultiPumpControl, so it is usable only after the
        /// constructor has assigned MultiPumpControl.
        /// </summary>
        public PumpControl.Models.MultiPumpSettings MultiPumpSettings
        {
            get { return this.MultiPumpControl.Settings; }
        }
        /// <summary>
        /// Stays null until the first settings load, which creates it once and never replaces it.
        /// </summary>
        internal MPCDiagnosticMessages? MPCDiagMessages { get; set; } = null;
        /// <summary>
        /// Created once on the first settings load, after MPCDiagMessages, because the alarms are
        /// given that message set.
        /// </summary>
        internal Alarms? Alarms { get; set; } = null;
        public HandleCAN? HandleCAN { get; set; }
        public Autorate.Autorate? Autorate { get; set; }
        public string Target
        {
            get
            {
                return PumpControl.Helper.GetTarget(this);
            }
        }
        /// <summary>
        /// Ordered measurement channels whose values GetDasChannelsData returns in the same order;
        /// built once in the constructor.
        /// </summary>
        public List<PumpControl.Models.ChannelModel> DasChannels { get; set; } = new List<PumpControl.Models.ChannelModel>();
        public delegate void DeviceSettingsLoadedEvent(object sender);

        public event DeviceSettingsLoadedEvent? DeviceSettingsLoaded;

        /// <summary>
        /// Last name used in LogPrefix, kept so a later settings load can tell that the unit was
        /// renamed.
        /// </summary>
        private string oldDeviceName = "";

        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        public Device(MultiPumpControl multiPumpControl, PumpControl.Models.DeviceSettings deviceSettings, PumpControl.Models.LicenseData? license, List<HandleCAN>? handleCANs, PrimeWrapper.ProtocolController? protocolController, telnorel.TelnoRel telnoRel)
        {
            // MultiPumpControl must be set first because MultiPumpSettings, read on the next
            // lines, goes through it.
            this.MultiPumpControl = multiPumpControl;
            //connect device settings and device data/commands
            DeviceSettings = deviceSettings;
            DeviceSettings.Language = MultiPumpSettings.Language;
            DeviceCommands = new PumpControl.Commands.DeviceCommands(this, this, this.MultiPumpControl, true);
            // DeviceData has to exist before ReadChannelList, since every channel is created from
            // a DeviceData member.
            DeviceData = new PumpControl.Models.DeviceData(deviceSettings);


            //das channel list
            DasChannels = ReadChannelList();
            //device communication
            if (
                    DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.ModbusTCPSimulator ||
                    DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.SolnoNorTCP
                )
            {
                DeviceComm = new PumpControl.Comm.SolnoNor.SolnoNorTCP(this, license);
            }
            else if (
                    DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.BJSerial ||
                    DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.BJSerialMetric
                    )
            {
                DeviceComm = new PumpControl.Comm.BJ.BJSerial(this);
            }
            else if (
                DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.SAndSSerial ||
                DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.SAndSSerialMetric
                    )
            {
                DeviceComm = new PumpControl.Comm.SAndS.SAndSSerial(this, license);
            }
            else if (DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.RolligonCAN)
            {
                DeviceComm = new PumpControl.Comm.Rolligon.RolligonCAN(this, license, handleCANs);
            }
            else if (DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.DragonModbusTCP)
            {
                DeviceComm = new PumpControl.Comm.Dragon.DragonModbusTCP(this);
            }
            else if (DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.LimeMqtt)
            {
                DeviceComm = new PumpControl.Comm.Lime.LimeMqtt(this, license, protocolController);
            }
            else if (DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.MELVARIA)
            {
                DeviceComm = new PumpControl.Comm.MELVARIA.Melvaria(this, license, telnoRel);
            }
            else if (DeviceSettings.CommType == PumpControl.Models.DeviceSettings.CommTypes.ConceptControlsCAN)
            {
                DeviceComm = new PumpControl.Comm.ConceptControls.ConceptControlsCAN(this, license);
            }
            // Link types not matched above leave DeviceComm null, so no settings-loaded handler is
            // attached for them.
            if (DeviceComm != null)
            {
                DeviceComm.DeviceCommSettingsLoaded += new PumpControl.Comm.DeviceComm.DeviceCommSettingsLoadedEvent(InvokeDeviceSettingsLoaded);
            }

            // Gives log lines a prefix with the unit name, for example "MPC Device (Pump 3): ".
            LogPrefix = $"MPC Device ({DeviceData.UnitNameOrDefault}): ";
            oldDeviceName = DeviceData.UnitNameOrDefault;
            // A ValveNumber of -1 is replaced by a one-based number taken from the device index,
            // so DeviceIndex 0 gets valve 1 and DeviceIndex 4 gets valve 5.
            if (deviceSettings.ValveNumber == -1)
            {
                deviceSettings.ValveNumber = deviceSettings.DeviceIndex + 1;
            }
            deviceSettings.PropertyChanged += deviceSettings_PropertyChanged;
            
            // A valve is bound only for enabled units whose ValveIndex lies in 0 to
            // NUMBER_OF_VALVES_TOTAL-1; any other unit keeps its default ValveData. The valve gets
            // a back reference to this unit.
            if (DeviceSettings.Enabled && DeviceSettings.ValveIndex >= 0 && DeviceSettings.ValveIndex < PumpControl.Models.MultiPumpSettings.NUMBER_OF_VALVES_TOTAL)
            {
                DeviceData.ValveData = this.MultiPumpControl.MultiMissileValveControl.Valves[DeviceSettings.ValveIndex];
                DeviceData.ValveData.DeviceAttached = this;
            }

            // Autorate is created last, after the settings, data, communication link and valve
            // binding above are in place.
            this.Autorate = new Autorate.Autorate(this);
        }

        /// <summary>
        /// Rebinds the unit to the valve at the new ValveIndex whenever that setting changes, and
        /// marks that valve as attached to this unit.
        /// </summary>
        void deviceSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ValveIndex" && DeviceSettings.ValveIndex >= 0 && DeviceSettings.ValveIndex < PumpControl.Models.MultiPumpSettings.NUMBER_OF_VALVES_TOTAL)
            {
                DeviceData.ValveData = this.MultiPumpControl.MultiMissileValveControl.Valves[DeviceSettings.ValveIndex];
                DeviceData.ValveData.DeviceAttached = this;
            }
        }

        /// <summary>
        /// Rebuilds the message list shown in DeviceData in the current language, using "cn" when
        /// no multi-pump settings are present.
        /// </summary>
        void MPCDiagMessages_MessagesChanged(object? sender)
        {
            string language = MultiPumpSettings == null ? "cn" : MultiPumpSettings.Language;
            DeviceData.MPCDiagMessages = this.MPCDiagMessages.GetMessages(language);
        }

        /// <summary>
        /// Raises a flag in DeviceData that marks a new or changed diagnostic message.
        /// </summary>
        void MPCDiagMessages_MessagesNewOrChanged(object? sender)
        {
            DeviceData.MPCDiagMessagesNewMessage = true;
        }

        /// <summary>
        /// Starts the link chosen in the constructor. The constructor must have matched a known
        /// link type for DeviceComm to be set.
        /// </summary>
        public void Start()
        {
            DeviceComm.Start();
        }


        /// <summary>
        /// Runs every time the communication link reports that settings were loaded. A rename is
        /// logged on each call; the rest happens only once per unit. For example, a rename from
        /// "Pump 3" to "FP-3" sets the prefix to "MPC Device (Pump 3 -&gt; FP-3): ".
        /// </summary>
        void InvokeDeviceSettingsLoaded(object? sender)
        {
            if (oldDeviceName != DeviceData.UnitNameOrDefault)
            {
                LogPrefix = $"MPC Device ({oldDeviceName} -> {DeviceData.UnitNameOrDefault}): ";
                oldDeviceName = DeviceData.UnitNameOrDefault;
            }

            // The DeviceSettingsLoaded flag in DeviceData guards this block, so the work mode
            // reset, the event and the creation of messages and alarms happen on the first load
            // only.
            if (!DeviceData.DeviceSettingsLoaded)
            {
                // A unit that does not allow autorate is put into Manual mode before listeners
                // hear that settings are loaded.
                if (!DeviceData.AllowAutorate)
                    DeviceData.WorkMode = PumpControl.Models.DeviceData.WorkModes.Manual;
                DeviceData.DeviceSettingsLoaded = true;

                if (DeviceSettingsLoaded != null)
                {
                    DeviceSettingsLoaded(this);
                }

                //create MPCDiagcostic messages related only to device settings load (and never update them)
                if (MPCDiagMessages == null)
                {
                    // Uses the unit name known at this first load. Later renames do not reach
                    // these messages.
                    MPCDiagMessages = new MPCDiagnosticMessages(MultiPumpSettings, DeviceData.UnitNameOrDefault);
                    MPCDiagMessages.DiagnosticMessagesChanged += new MPCDiagnosticMessages.DiagnosticMessagesChangedEvent(MPCDiagMessages_MessagesChanged);
                    MPCDiagMessages.DiagnosticMessagesNewOrChanged += new MPCDiagnosticMessages.DiagnosticMessagesNewOrChangedEvent(MPCDiagMessages_MessagesNewOrChanged);
                }
                if (Alarms == null)
                {
                    Alarms = new Alarms(MultiPumpSettings.AlarmsSettings, this, MPCDiagMessages);
                }
            }
        }

        public void Stop()
        {
            if (DeviceComm != null)
            {
                DeviceComm.Stop();
            }
        }

        /// <summary>
        /// Tells whether the group control bar with the given ID (1 or 2) in the given window may
        /// steer this unit. The unit needs a non-null, non-empty group, the group must be among
        /// that bar's selected groups in the window, and the bar must be visible. For example, bar
        /// 1 with group "A", where SelectedGroup1 contains "A" and bar 1 is visible, gives true.
        /// Any other bar ID gives false.
        /// </summary>
        public bool CanControlFromMPC(int mpcControlBarID, int windowIndex)
        {
            if (DeviceSettings.Group == null)
                return false;
            if (mpcControlBarID == 1 && MultiPumpSettings.GetWindowSettings(windowIndex).SelectedGroup1.Contains(DeviceSettings.Group) && DeviceSettings.Group != "" && MultiPumpSettings.MultiControlBar1Visible)
            {
                return true;
            }
            if (mpcControlBarID == 2 && MultiPumpSettings.GetWindowSettings(windowIndex).SelectedGroup2.Contains(DeviceSettings.Group) && DeviceSettings.Group != "" && MultiPumpSettings.MultiControlBar2Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pairs the entries of a translation file, by position, with DeviceData members in the
        /// order written here. The JSON file order and this list order must therefore change
        /// together. A file with fewer entries makes the list indexer throw
        /// ArgumentOutOfRangeException. Boost pumps get 17 channels and other pumps get 46.
        /// </summary>
        List<PumpControl.Models.ChannelModel> ReadChannelList()
        {
            List<PumpControl.Models.ChannelModel> channels = new List<PumpControl.Models.ChannelModel>();
            // Labels use the application language read here, at construction, so the list is not
            // rebuilt if the language changes later.
            string language = this.MultiPumpControl.AppSettings.Language;
            //if pump feeder
            if (DeviceSettings.IsBoostPump)
            {
                List<PumpControl.Models.TranslationsModel> pumpFeederChannels = PumpControl.Helper.ReadChannelListFromFile("PumpControl/files/channelslist-pumpfeeder.json");
                int index = 0;
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineSpeed, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineLoad, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineOilPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineOilTemperature, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineOilQuality, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineCoolantTemperature, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineFuelPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineFuelLevel, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineFuelRate, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineBatteryVoltage, language));

                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.PumpSuctionPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.PumpRate, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.PumpTotal, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.PumpDischargePressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.PumpHydraulicHorsePower, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.PumpFluidTemperature, language));

                channels.Add(PumpControl.Models.ChannelModel.Create(pumpFeederChannels[index++], DeviceData.EngineTotalHoursOfOperation, language));
            }
            else
            {
                List<PumpControl.Models.TranslationsModel> pumpChannels = PumpControl.Helper.ReadChannelListFromFile("PumpControl/files/channelslist-pump.json");
                int index = 0;
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineSpeed, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineLoad, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineOilPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineOilTemperature, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineOilQuality, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineCoolantTemperature, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineFuelPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineFuelLevel, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineFuelRate, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineBatteryVoltage, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.TransmissionOilPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.TransmissionOilTemperature, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.TransmissionOilQuality, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.TransmissionOutputSpeed, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData._TransmissionCurrentGearFeedback, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData._TransmissionLockupEngaged, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpPELubeOilPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpPELubeOilTemperature, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpPELubeOilQuality, language));

                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpSuctionPressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpRate, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpTotal, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpDischargePressure, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpDischargePressureBackup, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpHydraulicHorsePower, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpOverpressureSetpoint, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpRodLoadPercent, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.PumpPEGearboxPressure, language));

                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.HydraulicFANSpeed, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.HydraulicOilTemperature, language));

                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineTotalHoursOfOperation, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.WorkhoursEngineRunning, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.WorkhoursEngineIdle, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.WorkhoursEngineITR, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.WorkhoursTransmissionRunning, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.WorkhoursTransmissionInGear, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.WorkhoursPumpPERunning, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.WorkhoursPumpFERunning, language));

                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.ExternalSensor1, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.ExternalSensor2, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.ExternalSensor3, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.ExternalSensor4, language));


                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineActualSubstitutionRate, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineSubstitutionSetpoint, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData.EngineTorque, language));
                channels.Add(PumpControl.Models.ChannelModel.Create(pumpChannels[index++], DeviceData._DualFuelActive, language));
            }

            return channels;
        }

        /// <summary>
        /// Returns one value per channel in DasChannels order, so consumers rely on the order built
        /// in ReadChannelList.
        /// </summary>
        public float[] GetDasChannelsData()
        {
            // With no link type, or while disconnected, the result is an all-zero array with one
            // entry per channel in DasChannels. If DeviceSettings is null, the
            // null-conditional comparison is false and only the connection state decides.
            if (DeviceSettings?.CommType == PumpControl.Models.DeviceSettings.CommTypes.None || DeviceData.Connected == false)
            {
                return new float[DasChannels.Count];
            }

            var result = DasChannels.Select(channel => channel.Value).ToArray();
            // Non-finite channel values are passed through the helper by reference, so the
            // returned array may be the one it replaces.
            PumpControl.Helper.ReplaceNanAndInfinityValues(ref result);
            return result;
        }

    }
}
