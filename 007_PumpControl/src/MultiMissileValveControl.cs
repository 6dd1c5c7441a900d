/*
 * The valves between the pumps and the missiles, and the acid skid. It holds one ValveData per
 * valve slot (a pump binds to the slot of its ValveIndex), the acid pump state, and the shared
 * command queue that valve commands go through; its commands are validated by the same interlock
 * rules as the pumps'. The missile blocks it drives are built from its settings.
 */
using PumpControl.Commands;
using PumpControl.Models;

namespace PumpControl
{
    public class MultiMissileValveControl
    {
        public const int VALVES_PER_MISSILE = 8;

        private readonly MultiPumpControl multiPumpControl;
        private List<ExtensionDeviceControlBase> extensionDevices = new List<ExtensionDeviceControlBase>();

        public MultiMissileValveControlSettings Settings { get; }
        public ValveData[] Valves { get; } = new ValveData[MultiPumpSettings.NUMBER_OF_VALVES_TOTAL];
        public AcidPumpData AcidPumpData { get; } = new AcidPumpData();
        public DeviceCommands DeviceCommands { get; }
        public MissileValveControl[] MissileValveControls { get; }
        public List<ChannelModel> DasChannels { get; } = new List<ChannelModel>();

        public MultiMissileValveControl(MultiPumpControl multiPumpControl, MultiMissileValveControlSettings settings)
        {
            this.multiPumpControl = multiPumpControl;
            Settings = settings;
            for (int i = 0; i < Valves.Length; i++)
            {
                Valves[i] = new ValveData { MissileIndex = i / VALVES_PER_MISSILE, MissileValveIndex = i % VALVES_PER_MISSILE };
                DasChannels.Add(Valves[i]._Position);
            }
            DeviceCommands = new DeviceCommands(this, null, multiPumpControl, true);
            DeviceCommands.NewCommand += HandOnCommands;
            MissileValveControls = settings.MissileValveControlsSettings
                .Select(s => new MissileValveControl(multiPumpControl, s, ref extensionDevices)).ToArray();
        }

        /// <summary>
        /// Valves with a pump attached; the others take no part in the all-open/all-closed state.
        /// </summary>
        private IEnumerable<ValveData> AttachedValves => Valves.Where(v => v.DeviceAttached != null);
        public bool AllValvesOpened => AttachedValves.All(v => v.IsOpened);
        public bool AllValvesClosed => AttachedValves.All(v => v.IsClosed);

        /// <summary>
        /// A valve command that a pump link hands on (DeviceComm.ForwardCommandToExtensionDevices):
        /// Open/CloseValve without a valve index get the valve of pump deviceIndex.
        /// </summary>
        public void ExecuteCommand(DeviceCommands.CommandModel command, int deviceIndex)
        {
            if ((command.Command == DeviceCommands.Commands.OpenValve || command.Command == DeviceCommands.Commands.CloseValve)
                && command.Value == null && deviceIndex >= 0 && deviceIndex < multiPumpControl.Devices.Length)
            {
                command = new DeviceCommands.CommandModel(command.Command, multiPumpControl.Devices[deviceIndex].DeviceSettings.ValveIndex) { Mode = command.Mode };
            }
            DeviceCommands.SendCommand(command);
        }

        /// <summary>
        /// Hands the commands that pass the interlock rules on to the blocks that hold their valves:
        /// a valve's to its missile's block, the acid valve's to the block that has it, the others to all.
        /// </summary>
        private void HandOnCommands()
        {
            while (DeviceCommands.GetCommandToWrite(out DeviceCommands.CommandModel command))
            {
                foreach (MissileValveControl block in MissileValveControls.Where(b => command.Command switch
                {
                    DeviceCommands.Commands.OpenValve or DeviceCommands.Commands.CloseValve
                        => command.Value is int valve && valve / VALVES_PER_MISSILE == ((MissileValveControlSettings)b.Settings).MissileId,
                    DeviceCommands.Commands.OpenAcidValve or DeviceCommands.Commands.CloseAcidValve => b.Data.AcidValveIsInstalled,
                    _ => true
                }))
                    block.DeviceCommands.AddCommandToQueue(command);
            }
        }

        public void Start()
        {
            foreach (var device in extensionDevices) device.Start();
        }

        public void Stop()
        {
            foreach (var device in extensionDevices) device.Stop();
        }

        public void Restart()
        {
            foreach (var device in extensionDevices) device.Restart();
        }
    }
}
