/*
 * The Modbus TCP link of one missile valve block (see ModbusTCPBase). Each cycle it reads the
 * block's holding registers into the valve slots of its missile and, on the block that has the
 * acid valve, into the acid skid state; then it writes the valve commands queued for the block as
 * setpoints. The block's registers:
 *   0       protocol number
 *   1       acid valve installed (1)
 *   2..9    valve positions as ValveData holds them (0 closed, 45 between, 90 open, -1 inactive)
 *   10..17  valve setpoints (1 open, 0 close), written to open or close a valve
 *   18, 19  acid valve position and setpoint;  20  acid pump running (1)
 */
using PumpControl.Models;
using static PumpControl.Commands.DeviceCommands;
using static PumpControl.Models.DiagMessageModel;

namespace PumpControl.Comm
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    public class MissileValveModbusTCP : ModbusTCPBase
    {
        private const int VALVES = MultiMissileValveControl.VALVES_PER_MISSILE;
        private const int REG_PROTOCOL_NUMBER = 0;
        private const int REG_ACID_VALVE_INSTALLED = 1;
        private const int REG_VALVE_POSITIONS = 2;
        private const int REG_VALVE_SETPOINTS = REG_VALVE_POSITIONS + VALVES;
        private const int REG_ACID_VALVE_POSITION = REG_VALVE_SETPOINTS + VALVES;
        private const int REG_ACID_VALVE_SETPOINT = REG_ACID_VALVE_POSITION + 1;
        private const int REG_ACID_PUMP_RUNNING = REG_ACID_VALVE_SETPOINT + 1;
        private const int REGISTERS_COUNT = REG_ACID_PUMP_RUNNING + 1;

        private readonly MissileValveControl missileValveControl;
        private readonly int firstValve;

        public MissileValveModbusTCP(MultiPumpControl mpc, MissileValveControl missileValveControl, int missileId)
            : base(mpc, missileValveControl.Settings, missileValveControl.ExtensionDeviceData, MessageSources.MissileValveControl1 + missileId, $"MissileValveControl{missileId + 1}: ")
        {
            this.missileValveControl = missileValveControl;
            firstValve = missileId * VALVES;
        }

        // The valve control is read when the link runs: it is still being built when its blocks are.
        private MultiMissileValveControl ValveControl => mpc.MultiMissileValveControl;

        protected override async Task ReadDataAsync()
        {
            ushort[] registers = (await ReadWithTimeoutAsync(0, REGISTERS_COUNT, "valves")).ToArray();
            MissileValveControlData data = missileValveControl.Data;
            data.ProtocolNumber = registers[REG_PROTOCOL_NUMBER];
            data.AcidValveIsInstalled = registers[REG_ACID_VALVE_INSTALLED] == 1;
            for (int i = 0; i < VALVES; i++)
            {
                ValveData valve = ValveControl.Valves[firstValve + i];
                valve.Position = (short)registers[REG_VALVE_POSITIONS + i];
                valve.Setpoint = registers[REG_VALVE_SETPOINTS + i];
            }
            if (data.AcidValveIsInstalled)
            {
                AcidPumpData acidPumpData = ValveControl.AcidPumpData;
                acidPumpData.AcidValve.Position = (short)registers[REG_ACID_VALVE_POSITION];
                acidPumpData.AcidValve.Setpoint = registers[REG_ACID_VALVE_SETPOINT];
                acidPumpData.PumpIsRunning = registers[REG_ACID_PUMP_RUNNING] == 1;
            }

            while (missileValveControl.DeviceCommands.GetCommandToWrite(out CommandModel command))
            {
                switch (command.Command)
                {
                    case Commands.OpenValve:
                    case Commands.CloseValve:
                        await WriteSetpointAsync(REG_VALVE_SETPOINTS + (int)command.Value - firstValve, command.Command == Commands.OpenValve);
                        break;
                    case Commands.OpenAllValves:
                    case Commands.CloseAllValves:
                        for (int i = 0; i < VALVES; i++)
                            if (ValveControl.Valves[firstValve + i].DeviceAttached != null)
                                await WriteSetpointAsync(REG_VALVE_SETPOINTS + i, command.Command == Commands.OpenAllValves);
                        break;
                    case Commands.OpenAcidValve:
                    case Commands.CloseAcidValve:
                        await WriteSetpointAsync(REG_ACID_VALVE_SETPOINT, command.Command == Commands.OpenAcidValve);
                        break;
                }
            }
        }

        private Task WriteSetpointAsync(int register, bool open) => WriteWithTimeoutAsync(register, new ushort[] { (ushort)(open ? 1 : 0) }, "valve setpoint");

        /// <summary>
        /// The acid skid's channels, offered by the HTTP API, come from the block that has the acid valve.
        /// </summary>
        protected override void InitChannelSettings()
        {
            if (missileValveControl.Data.AcidValveIsInstalled && missileValveControl.AcidSkidDasChannels.Count == 0)
                missileValveControl.AcidSkidDasChannels.Add(ValveControl.AcidPumpData.AcidValve._Position);
        }
    }
}
