/*
 * Polls one device over Modbus TCP, decodes its holding-register blocks into the shared device
 * model, and writes operator commands back. Start launches two background tasks on a fresh
 * cancellation source: StartAsync connects and runs ExchangeDataAsync, while CheckIfCancelled
 * waits for that source to fire. Every read and every loop pass calls CancelAfter to push a
 * three-second deadline forward, so a stalled exchange cancels the source and is reported as a
 * lost connection. Each block read is followed by a Parse method that decodes words by register
 * address minus block start. Unless Stop was called, an ended session restarts itself after three
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using FluentModbus;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;

namespace PumpControl
{
    /// <summary>
    /// Class for modbus communication
    /// </summary>
    public class DeviceComm
    {
        //communication timeout in ms
        private const ushort COMMUNICATION_TIMEOUT = 3000;

        //communication timeout in ms
        private const ushort MODBUS_CONNECT_TIMEOUT = 3000;

        //communication timeout in ms
        private const ushort MODBUS_READWRITE_TIMEOUT = 1000;

        #region Private fields

        /// <summary>
        /// Static so that the static decoding helpers further down can log their own failures;
        /// GetCurrentClassLogger names the logger after this class.
        /// </summary>
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Device object
        /// </summary>
        private readonly Device device;

        /// <summary>
        /// Modbus TCP client
        /// </summary>
        private ModbusTcpClient modbusClient = new ModbusTcpClient()
        {
            ConnectTimeout = MODBUS_CONNECT_TIMEOUT,
            ReadTimeout = MODBUS_READWRITE_TIMEOUT,
            WriteTimeout = MODBUS_READWRITE_TIMEOUT,
        };


        /// <summary>
        /// Byte order
        /// </summary>
        readonly ModbusEndianness modbusEndiannes = ModbusEndianness.BigEndian;

        /// <summary>
        /// True if the task has been cancelled by the user
        /// </summary>
        private bool isCancelledByUser = false;



        /// <summary>
        /// Cancellation token
        /// </summary>
        private System.Threading.CancellationTokenSource cancelToken;

        /// <summary>
        /// Last function-register word read from the control block. GetFunctionRegisterToWrite
        /// starts from it, so a command changes one bit and sends every other bit back as last
        /// read. It stays zero until the first control block read, so a command arriving before
        /// that is built on zero.
        /// </summary>
        private ushort functionRegister;
        /// <summary>
        /// Last mode-register word read from the control block; it is the base that
        /// GetModeRegisterToWrite edits for TakeControl, and it is likewise zero before the first
        /// control read.
        /// </summary>
        private ushort modeRegister;

        /// <summary>
        /// Prefix for debug lines, log lines and the status text in ErrorMessage, so each message
        /// names the IP and port of the device it concerns.
        /// </summary>
        string logPrefix = "";

        #endregion

        #region Register addreses and bit positions


        /// <summary>
        /// Control block: 13 registers from address 0. Its last value, the overpressure setpoint
        /// float at 11, takes registers 11 and 12, which is why the length is 13; a field added
        /// past it needs the length raised as well.
        /// </summary>
        private const ushort CONTROL_DATA_START_REG_ADDRESS = 0;
        private const ushort CONTROL_DATA_REG_LENGTH = 13;

        /// <summary>
        /// Word addresses inside the control block. Because the block starts at 0, each address
        /// equals its index into ControlRawDataArray.
        /// </summary>
        private const ushort PROTOCOL_REGISTER = 0;
        private const ushort STATUS_REGISTER = 1;
        private const ushort MODE_REGISTER = 2;
        /// <summary>
        /// A bit position in the mode register at address 2, not an address; GetModeRegisterToWrite
        /// changes it for TakeControl.
        /// </summary>
        private const ushort ACTIVATE_CONTROL_BIT = 0;

        /// <summary>
        /// Function register and its bit positions. Each named bit is read back as a DeviceData
        /// flag and written by GetFunctionRegisterToWrite for the matching command; bit n has mask
        /// 1 &lt;&lt; n, so RESET_TOTALIZER_BIT 5 is mask 0x20.
        /// </summary>
        private const ushort FUNCTIONS_REGISTER = 3;
        private const ushort START_ENGINE_BIT = 0;
        private const ushort STOP_ENGINE_BIT = 1;
        private const ushort INSTANT_NEUTRAL_BIT = 2;
        private const ushort PRESSURE_TEST_BIT = 3;
        private const ushort CAL_HIGH_PRESSURE_BIT = 4;
        private const ushort RESET_TOTALIZER_BIT = 5;

        /// <summary>
        /// The feedback register is only read, never written; bit 0 becomes OverpressureActive.
        /// </summary>
        private const ushort FEEDBACK_REGISTER = 4;
        private const ushort OVERPRESSURE_ACTIVE_BIT = 0;

        /// <summary>
        /// The two gear values are single signed registers; the three control values from 7 on are
        /// floats of two registers each, at 7-8, 9-10 and 11-12.
        /// </summary>
        private const ushort GEAR_CONTROL = 5;
        private const ushort GEAR_CONTROL_MAX = 6;
        private const ushort ENGINE_SPEED_CONTROL = 7;
        private const ushort CPUMP_SPEED_CONTROL = 9;
        private const ushort OVERPRESSURE_SETPOINT = 11;



        /// <summary>
        /// Engine block: 47 registers from 100. After the condition word at 100 every value is a
        /// two-register float, so addresses step by two from 101, and the last one at 145 ends at
        /// register 146, which is 100 + 47 - 1.
        /// </summary>
        private const ushort ENGINE_DATA_START_REG_ADDRESS = 100;
        private const ushort ENGINE_DATA_REG_LENGTH = 47;

        /// <summary>
        /// The condition is one byte inside register 100; byte number 0 makes GetByte take the high
        /// byte.
        /// </summary>
        private const ushort ENGINE_CONDITION = 100;
        private const ushort ENGINE_CONDITION_BYTE_NUMBER = 0;
        private const ushort ENGINE_SPEED = 101;
        private const ushort ENGINE_SPEED_SETPOINT = 103;
        private const ushort ENGINE_SPEED_SETPOINT_RPM = 105;
        private const ushort ENGINE_SPEED_SETPOINT_OUTPUT = 107;
        private const ushort ENGINE_TORQUE = 109;
        private const ushort ENGINE_LOAD = 111;
        private const ushort ENGINE_OIL_PRESSURE = 113;
        private const ushort ENGINE_OIL_TEMPERATURE = 115;
        private const ushort ENGINE_OIL_QUALITY = 117;
        private const ushort ENGINE_CRANKCASE_PRESSURE = 119;
        private const ushort ENGINE_COOLANT_PRESSURE = 121;
        private const ushort ENGINE_COOLANT_TEMPERATURE = 123;
        private const ushort ENGINE_INTERCOOLER_PRESSURE = 125;
        private const ushort ENGINE_INTERCOOLER_TEMPERATURE = 127;
        private const ushort ENGINE_CHARGE_AIR_PRESSURE = 129;
        private const ushort ENGINE_CHARGE_AIR_TEMPERATURE = 131;
        private const ushort ENGINE_FUEL_PRESSURE = 133;
        private const ushort ENGINE_FUEL_TEMPERATURE = 135;
        private const ushort ENGINE_FUEL_LEVEL = 137;
        private const ushort ENGINE_FUEL_RATE = 139;
        private const ushort ENGINE_TOTAL_FUEL_USED = 141;
        private const ushort ENGINE_BATTERY_VOLTAGE = 143;
        private const ushort ENGINE_TOTAL_HOURS_OF_OPERATION = 145;


        /// <summary>
        /// Transmission block: 23 registers from 200. Floats step by two up to 213, addresses 215
        /// to 220 are single-register signed values, and the closing float at 221-222 sets the
        /// length.
        /// </summary>
        private const ushort TRANSMISSION_DATA_START_REG_ADDRESS = 200;
        private const ushort TRANSMISSION_DATA_REG_LENGTH = 23;

        private const ushort TRANSMISSION_CONDITION = 200;
        private const ushort TRANSMISSION_CONDITION_BYTE_NUMBER = 0;
        private const ushort TRANSMISSION_OIL_PRESSURE = 201;
        private const ushort TRANSMISSION_OIL_TEMPERATURE = 203;
        private const ushort TRANSMISSION_OIL_TEMPERATURE_TORQUE_CONVERTER = 205;
        private const ushort TRANSMISSION_OIL_QUALITY = 207;
        private const ushort TRANSMISSION_INPUT_SPEED = 209;
        private const ushort TRANSMISSION_OUTPUT_SPEED = 211;
        private const ushort TRANSMISSION_RATIO = 213;
        /// <summary>
        /// From here to 220 each value is a single register, read with GetShort rather than
        /// GetFloat.
        /// </summary>
        private const ushort TRANSMISSION_REQUESTED_GEAR = 215;
        private const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK = 216;
        private const ushort TRANSMISSION_CUURENT_GEAR_FEEDBACK_SET = 217;
        private const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK_ACTUAL = 218;
        private const ushort TRANSMISSION_REQUESTED_GEAR_OUTPUT = 219;
        private const ushort TRANSMISSION_LOCKUP = 220;
        private const ushort TRANSMISSION_TOTAL_HOURS_OF_OPERATION = 221;


        /// <summary>
        /// Pump block: 31 registers from 300. A condition word at 300 is followed by floats on odd
        /// addresses up to 329, whose second register, 330, is the last one in the block.
        /// </summary>
        private const ushort PUMP_DATA_START_REG_ADDRESS = 300;
        private const ushort PUMP_DATA_REG_LENGTH = 31;

        private const ushort PUMP_CONDITION = 300;
        private const ushort PUMP_CONDITION_BYTE_NUMBER = 0;
        private const ushort PUMP_PE_LUBE_OIL_PRESSURE = 301;
        private const ushort PUMP_PE_LUBE_OIL_TEMPERATURE = 303;
        private const ushort PUMP_LUBE_OIL_QUALITY = 305;
        private const ushort PUMP_FE_LUBE_OIL_PRESSURE = 307;
        private const ushort PUMP_FE_LUBE_OIL_TEMPERATURE = 309;
        private const ushort PUMP_SUCTION_PRESSURE = 311;
        private const ushort PUMP_SPEED = 313;
        private const ushort PUMP_RATE = 315;
        private const ushort PUMP_TOTAL = 317;


        private const ushort PUMP_DISCHARGE_PRESSURE = 319;
        private const ushort PUMP_DISCHARGE_PRESSURE_PRIMARY = 321;
        private const ushort PUMP_DISCHARGE_PRESSURE_BACKUP = 323;
        private const ushort PUMP_HYDRAULIC_HORSE_POWER = 325;
        private const ushort PUMP_OVERPRESSURE_SETPOINT = 327;
        private const ushort PUMP_TOTAL_HOURS_OF_OPERATION = 329;



        /// <summary>
        /// Hydraulic block: 33 registers from 400. It mixes single-register mode words (401 and 412
        /// to 414) with two-register floats, so the addresses are not evenly spaced; the final
        /// float at 431-432 fixes the length.
        /// </summary>
        private const ushort HYDRAULIC_DATA_START_REG_ADDRESS = 400;
        private const ushort HYDRAULIC_DATA_REG_LENGTH = 33;

        private const ushort HYDRAULIC_CONDITION = 400;
        private const ushort HYDRAULIC_CONDITION_BYTE_NUMBER = 0;
        /// <summary>
        /// A single-register mode word; the fan floats start right after it at 402.
        /// </summary>
        private const ushort HYDRAULIC_FAN_MODE = 401;
        private const ushort HYDRAULIC_FAN_SPEED = 402;
        private const ushort HYDRAULIC_FAN_CHARGE_PRESSURE = 404;
        private const ushort HYDRAULIC_FAN_WORK_PRESSURE = 406;
        private const ushort HYDRAULIC_FAN_SPEED_SETPOINT = 408;
        private const ushort HYDRAULIC_FAN_SPEED_SETPOINT_OUTPUT = 410;
        private const ushort HYDRAULIC_ADDITIONAL_FAN1_MODE = 412;
        private const ushort HYDRAULIC_ADDITIONAL_FAN2_MODE = 413;
        private const ushort HYDRAULIC_C_PUMP_MODE = 414;
        private const ushort HYDRAULIC_C_PUMP_SPEED = 415;
        private const ushort HYDRAULIC_C_PUMP_CHARGE_PRESSURE = 417;
        private const ushort HYDRAULIC_C_PUMP_WORK_PRESSURE = 419;
        private const ushort HYDRAULIC_C_PUMP_SPEED_SETPOINT = 421;
        private const ushort HYDRAULIC_C_PUMP_SPEED_SETPOINT_OUTPUT = 423;
        private const ushort HYDRAULIC_VALVE_BLOCK_WORK_PRESSURE = 425;
        private const ushort HYDRAULIC_OIL_TEMPERATURE = 427;
        private const ushort HYDRAULIC_OIL_QUALITY = 429;
        private const ushort HYDRAULIC_TOTAL_HOURS_OF_OPERATION = 431;



        /// <summary>
        /// Units block: 32 registers from 500, one unit index per channel. It is copied whole into
        /// ChannelsUnitIndexes and indexed through UnitIndexes.
        /// </summary>
        private const ushort UNITS_DATA_START_REG_ADDRESS = 500;
        private const ushort UNITS_DATA_REG_LENGTH = 32;




        /// <summary>
        /// Diagnostic bitfield block: six groups of eight registers from 600, 48 in all. Each set
        /// bit in a group is one active message, identified by its register address and bit.
        /// </summary>
        private const ushort DIAG_DATA_START_REG_ADDRESS = 600;
        private const ushort DIAG_DATA_REG_LENGTH = 48;

        /// <summary>
        /// Start addresses of the groups; each starts 8 registers after the previous one, matching
        /// the eight words that GetDiagArray slices.
        /// </summary>
        private const ushort ENGINE_MESSAGES = 600;
        private const ushort TRANSMISSION_MESSAGES = 608;
        private const ushort PUMP_MESSAGES = 616;
        private const ushort HYDRAULIC_MESSAGES = 624;
        private const ushort INTERFACE_MESSAGES = 632;
        private const ushort SYSTEM_MESSAGES = 640;


        /// <summary>
        /// DM1 block: four sources of 24 registers from 700, 96 in all. Each source holds eight
        /// entries of three registers, as GetDM1Messages reads them.
        /// </summary>
        private const ushort DIAG_DM1_DATA_START_REG_ADDRESS = 700;
        private const ushort DIAG_DM1_DATA_REG_LENGTH = 96;

        private const ushort ENGINE_DM1 = 700;
        private const ushort TRANSMISSION_DM1 = 724;
        private const ushort PUMP_DM1 = 748;
        private const ushort HYDRAULIC_DM1 = 772;


        /// <summary>
        /// Five identification blocks of 100 registers each, read only once per connection. Each
        /// block holds two text fields 50 registers apart, both decoded by GetText.
        /// </summary>
        private const ushort INFO1_DATA_START_REG_ADDRESS = 800;
        private const ushort INFO1_DATA_REG_LENGTH = 100;

        /// <summary>
        /// Start of a text field: GetText takes the length from the next register, 801, and the
        /// characters from 802 on.
        /// </summary>
        private const ushort DEVICE_NAME = 800;
        private const ushort DEVICE_PRODUCTION_NUMBER = 850;


        private const ushort INFO2_DATA_START_REG_ADDRESS = 900;
        private const ushort INFO2_DATA_REG_LENGTH = 100;

        private const ushort ENGINE_MODEL = 900;
        private const ushort ENGINE_SERIAL_NUMBER = 950;

        private const ushort INFO3_DATA_START_REG_ADDRESS = 1000;
        private const ushort INFO3_DATA_REG_LENGTH = 100;

        private const ushort TRANSMISSION_MODEL = 1000;
        private const ushort TRANSMISSION_SERIAL_NUMBER = 1050;

        private const ushort INFO4_DATA_START_REG_ADDRESS = 1100;
        private const ushort INFO4_DATA_REG_LENGTH = 100;

        private const ushort PUMP_MODEL = 1100;
        private const ushort PUMP_SERIAL_NUMBER = 1150;

        private const ushort INFO5_DATA_START_REG_ADDRESS = 1200;
        private const ushort INFO5_DATA_REG_LENGTH = 100;

        private const ushort HYDRAULIC_MODEL = 1200;
        private const ushort HYDRAULIC_SERIAL_NUMBER = 1250;

        #endregion

        /// <summary>
        /// Slot numbers into ChannelsUnitIndexes, matching the 32 registers of the units block;
        /// SetUnitsAndDecimalPlaces picks a slot for each measured value and GetUnit turns it into
        /// a unit string.
        /// </summary>
        public enum UnitIndexes // Must be "reordered" according to the proper file from measurement units directory in Pump Panel
        {
            /// <summary>
            /// Each member's value is its zero-based slot while the name counts from one, so UNITnn
            /// maps to element nn - 1.
            /// </summary>
            UNIT01 = 0,
            UNIT02 = 1,
            UNIT03 = 2,
            UNIT04 = 3,
            UNIT05 = 4,
            UNIT06 = 5,
            UNIT07 = 6,
            UNIT08 = 7,
            UNIT09 = 8,
            UNIT10 = 9,
            UNIT11 = 10,
            UNIT12 = 11,
            UNIT13 = 12,
            UNIT14 = 13,
            UNIT15 = 14,
            UNIT16 = 15,
            UNIT17 = 16,
            UNIT18 = 17,
            UNIT19 = 18,
            UNIT20 = 19,
            UNIT21 = 20,
            UNIT22 = 21,
            UNIT23 = 22,
            UNIT24 = 23,
            UNIT25 = 24,
            UNIT26 = 25,
            UNIT27 = 26,
            UNIT28 = 27,
            UNIT29 = 28,
            UNIT30 = 29,
            UNIT31 = 30,
            UNIT32 = 31,
        }


        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseControlRawDataArray()
        {
            // Each helper gets the block start as offset, and address minus offset gives the index
            // into the raw array; address 3 in a block starting at 0 is element 3.
            Memory<ushort> data = device.DeviceData.ControlRawDataArray;
            ushort offset = CONTROL_DATA_START_REG_ADDRESS;
            device.DeviceParams.ProtocolNumber = GetShort(data, PROTOCOL_REGISTER, offset);

            device.DeviceState.IsActive = GetUshort(data, STATUS_REGISTER, offset) == 4; // Device always reports 4 when control is from PC
            // Both words are kept so that the next mode or function command can change one bit and
            // keep the rest as last read.
            modeRegister = GetUshort(data, MODE_REGISTER, offset);
            functionRegister = GetUshort(data, FUNCTIONS_REGISTER, offset);

            // Each flag reflects one bit of the function register as the device reports it, so
            // after a write the flags change only once the control block is read again.
            device.DeviceData.StartEngine = CheckBit(functionRegister, START_ENGINE_BIT);
            device.DeviceData.StopEngine = CheckBit(functionRegister, STOP_ENGINE_BIT);
            device.DeviceData.InstandNeutral = CheckBit(functionRegister, INSTANT_NEUTRAL_BIT);
            device.DeviceData.PressureTest = CheckBit(functionRegister, PRESSURE_TEST_BIT);
            device.DeviceData.CalHighPressure = CheckBit(functionRegister, CAL_HIGH_PRESSURE_BIT);
            device.DeviceData.ResetTotalizer = CheckBit(functionRegister, RESET_TOTALIZER_BIT);

            var feedbackRegister = GetUshort(data, FEEDBACK_REGISTER, offset);
            device.DeviceData.OverpressureActive = CheckBit(feedbackRegister, OVERPRESSURE_ACTIVE_BIT);

            // GetShort reads the register as signed, so a raw 0xFFFE gives -2, the value that
            // SetGearAsync treats specially.
            device.DeviceData.GearControl = GetShort(data, GEAR_CONTROL, offset);
            device.DeviceData.GearControlMax = GetShort(data, GEAR_CONTROL_MAX, offset);
            // These are the current setpoints; SetEngineSpeedAsync and SetCPumpSpeedAsync add
            // their up or down steps to these values or subtract them.
            device.DeviceData.EngineSpeedControl.Value = GetFloat(data, ENGINE_SPEED_CONTROL, offset);
            device.DeviceData.CPumpSpeedControl.Value = GetFloat(data, CPUMP_SPEED_CONTROL, offset);
            device.DeviceData.OverpressureSetPoint.Value = GetFloat(data, OVERPRESSURE_SETPOINT, offset);

        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseEngineRawDataArray()
        {
            // Decodes the engine block read from address 100 into the engine measurements.
            Memory<ushort> data = device.DeviceData.EngineRawDataArray;
            ushort offset = ENGINE_DATA_START_REG_ADDRESS;
            // The condition comes from the high byte of register 100, since byte number 0 selects
            // the high byte; a raw 0x0200 gives 2, which is highlighted.
            device.DeviceData.EngineCondition = GetByte(data, ENGINE_CONDITION, ENGINE_CONDITION_BYTE_NUMBER, offset);
            device.DeviceData.EngineConditionHighlight = device.DeviceData.EngineCondition == 1 || device.DeviceData.EngineCondition == 2;  // 1 Warning / 2 Trip

            device.DeviceData.EngineSpeed.Value = GetFloat(data, ENGINE_SPEED, offset);
            // Running is judged only by a reported speed above zero. A NaN or infinite reading was
            // already turned into 0 by GetFloat and so counts as stopped; the StartEngine command
            // reads this flag to decide whether to zero the speed setpoint first.
            device.DeviceData.EngineIsRunning = device.DeviceData.EngineSpeed.Value > 0f;

            device.DeviceData.EngineSpeedSetpoint.Value = GetFloat(data, ENGINE_SPEED_SETPOINT, offset);
            device.DeviceData.EngineSpeedSetpointRpm.Value = GetFloat(data, ENGINE_SPEED_SETPOINT_RPM, offset);
            device.DeviceData.EngineSpeedSetpointOutput.Value = GetFloat(data, ENGINE_SPEED_SETPOINT_OUTPUT, offset);
            device.DeviceData.EngineTorque.Value = GetFloat(data, ENGINE_TORQUE, offset);
            device.DeviceData.EngineLoad.Value = GetFloat(data, ENGINE_LOAD, offset);
            device.DeviceData.EngineOilPressure.Value = GetFloat(data, ENGINE_OIL_PRESSURE, offset);
            device.DeviceData.EngineOilTemperature.Value = GetFloat(data, ENGINE_OIL_TEMPERATURE, offset);
            device.DeviceData.EngineOilQuality.Value = GetFloat(data, ENGINE_OIL_QUALITY, offset);
            device.DeviceData.EngineCrankasePressure.Value = GetFloat(data, ENGINE_CRANKCASE_PRESSURE, offset);
            device.DeviceData.EngineCoolantPressure.Value = GetFloat(data, ENGINE_COOLANT_PRESSURE, offset);
            device.DeviceData.EngineCoolantTemperature.Value = GetFloat(data, ENGINE_COOLANT_TEMPERATURE, offset);
            device.DeviceData.EngineIntercoolerPressure.Value = GetFloat(data, ENGINE_INTERCOOLER_PRESSURE, offset);
            device.DeviceData.EngineIntercoolerTemperature.Value = GetFloat(data, ENGINE_INTERCOOLER_TEMPERATURE, offset);
            device.DeviceData.EngineChargeAirPressure.Value = GetFloat(data, ENGINE_CHARGE_AIR_PRESSURE, offset);
            device.DeviceData.EngineChargeAirTemperature.Value = GetFloat(data, ENGINE_CHARGE_AIR_TEMPERATURE, offset);
            device.DeviceData.EngineFuelPressure.Value = GetFloat(data, ENGINE_FUEL_PRESSURE, offset);
            device.DeviceData.EngineFuelTemperature.Value = GetFloat(data, ENGINE_FUEL_TEMPERATURE, offset);
            device.DeviceData.EngineFuelLevel.Value = GetFloat(data, ENGINE_FUEL_LEVEL, offset);
            device.DeviceData.EngineFuelRate.Value = GetFloat(data, ENGINE_FUEL_RATE, offset);
            device.DeviceData.EngineTotalFuelUsed.Value = GetFloat(data, ENGINE_TOTAL_FUEL_USED, offset);
            device.DeviceData.EngineBatteryVoltage.Value = GetFloat(data, ENGINE_BATTERY_VOLTAGE, offset);
            device.DeviceData.EngineTotalHoursOfOperation.Value = GetFloat(data, ENGINE_TOTAL_HOURS_OF_OPERATION, offset);



        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseTransmissionRawDataArray()
        {
            // Decodes the transmission block read from 200: gear values are signed single
            // registers, the rest are floats.
            Memory<ushort> data = device.DeviceData.TransmissionRawDataArray;
            ushort offset = TRANSMISSION_DATA_START_REG_ADDRESS;
            device.DeviceData.TransmissionCondition = GetByte(data, TRANSMISSION_CONDITION, TRANSMISSION_CONDITION_BYTE_NUMBER, offset);
            device.DeviceData.TransmissionConditionHighlight = device.DeviceData.TransmissionCondition == 1 || device.DeviceData.TransmissionCondition == 2;  // 1 Warning / 2 Trip

            device.DeviceData.TransmissionOilPressure.Value = GetFloat(data, TRANSMISSION_OIL_PRESSURE, offset);
            device.DeviceData.TransmissionOilTemperature.Value = GetFloat(data, TRANSMISSION_OIL_TEMPERATURE, offset);
            device.DeviceData.TransmissionOilTemperatureTorqueConverter.Value = GetFloat(data, TRANSMISSION_OIL_TEMPERATURE_TORQUE_CONVERTER, offset);
            device.DeviceData.TransmissionOilQuality.Value = GetFloat(data, TRANSMISSION_OIL_QUALITY, offset);
            device.DeviceData.TransmissionInputSpeed.Value = GetFloat(data, TRANSMISSION_INPUT_SPEED, offset);
            device.DeviceData.TransmissionOutputSpeed.Value = GetFloat(data, TRANSMISSION_OUTPUT_SPEED, offset);
            device.DeviceData.TransmissionRatio.Value = GetFloat(data, TRANSMISSION_RATIO, offset);
            device.DeviceData.TransmissionRequestedGear = GetShort(data, TRANSMISSION_REQUESTED_GEAR, offset);
            device.DeviceData.TransmissionCurrentGearFeedback = GetShort(data, TRANSMISSION_CURRENT_GEAR_FEEDBACK, offset);
            device.DeviceData.TransmissionCurrentGearFeedbackSet = GetShort(data, TRANSMISSION_CUURENT_GEAR_FEEDBACK_SET, offset);
            device.DeviceData.TransmissionCurrentGearFeedbackActual = GetShort(data, TRANSMISSION_CURRENT_GEAR_FEEDBACK_ACTUAL, offset);
            // Neutral is judged from the gear feedback register, not from the requested gear.
            device.DeviceData.TransmissionIsGearNeutral = device.DeviceData.TransmissionCurrentGearFeedback == 0;
            device.DeviceData.TransmissionRequestedGearOutput = GetShort(data, TRANSMISSION_REQUESTED_GEAR_OUTPUT, offset);
            device.DeviceData.TransmissionLockup = GetShort(data, TRANSMISSION_LOCKUP, offset);
            // The lockup is highlighted only for the exact value 1.
            device.DeviceData.TransmissionLockupHighlight = device.DeviceData.TransmissionLockup == 1;
            // Copies PressureTest from the control block. Within one ReadDataAsync call the
            // control block is parsed first, so this uses the same pass's value when both blocks
            // are read and an older one otherwise.
            device.DeviceData.TransmissionLockupInhibitHighlight = device.DeviceData.PressureTest;
            device.DeviceData.TransmissionTotalHoursOfOperation.Value = GetFloat(data, TRANSMISSION_TOTAL_HOURS_OF_OPERATION, offset);



        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParsePumpRawDataArray()
        {
            // Decodes the pump block read from 300; every value after the condition byte is a
            // two-register float.
            Memory<ushort> data = device.DeviceData.PumpRawDataArray;
            ushort offset = PUMP_DATA_START_REG_ADDRESS;
            device.DeviceData.PumpCondition = GetByte(data, PUMP_CONDITION, PUMP_CONDITION_BYTE_NUMBER, offset);
            device.DeviceData.PumpConditionHighlight = device.DeviceData.PumpCondition == 1 || device.DeviceData.PumpCondition == 2;  // 1 Warning / 2 Trip

            device.DeviceData.PumpPELubeOilPressure.Value = GetFloat(data, PUMP_PE_LUBE_OIL_PRESSURE, offset);
            device.DeviceData.PumpPELubeOilTemperature.Value = GetFloat(data, PUMP_PE_LUBE_OIL_TEMPERATURE, offset);
            device.DeviceData.PumpPELubeOilQuality.Value = GetFloat(data, PUMP_LUBE_OIL_QUALITY, offset);
            device.DeviceData.PumpFEOilPressure.Value = GetFloat(data, PUMP_FE_LUBE_OIL_PRESSURE, offset);
            device.DeviceData.PumpFEOilTemperature.Value = GetFloat(data, PUMP_FE_LUBE_OIL_TEMPERATURE, offset);
            device.DeviceData.PumpSuctionPressure.Value = GetFloat(data, PUMP_SUCTION_PRESSURE, offset);
            device.DeviceData.PumpSpeed.Value = GetFloat(data, PUMP_SPEED, offset);
            // Rate and total are stored directly rather than through a Value property, unlike the
            // other pump values.
            device.DeviceData.PumpRateInt = GetFloat(data, PUMP_RATE, offset);
            device.DeviceData.PumpTotalInt = GetFloat(data, PUMP_TOTAL, offset);
            device.DeviceData.PumpDischargePressure.Value = GetFloat(data, PUMP_DISCHARGE_PRESSURE, offset);
            device.DeviceData.PumpOverpressureSetpoint.Value = GetFloat(data, PUMP_OVERPRESSURE_SETPOINT, offset);
            device.DeviceData.PumpDischargePressurePrimary.Value = GetFloat(data, PUMP_DISCHARGE_PRESSURE_PRIMARY, offset);
            device.DeviceData.PumpDischargePressureBackup.Value = GetFloat(data, PUMP_DISCHARGE_PRESSURE_BACKUP, offset);
            device.DeviceData.PumpHydraulicHorsePower.Value = GetFloat(data, PUMP_HYDRAULIC_HORSE_POWER, offset);
            device.DeviceData.PumpTotalHoursOfOperation.Value = GetFloat(data, PUMP_TOTAL_HOURS_OF_OPERATION, offset);



        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseHydraulicRawDataArray()
        {
            // Decodes the hydraulic block read from 400: mode words use GetShort and the rest
            // GetFloat, following the uneven address layout of the block.
            Memory<ushort> data = device.DeviceData.HydraulicRawDataArray;
            ushort offset = HYDRAULIC_DATA_START_REG_ADDRESS;
            device.DeviceData.HydraulicCondition = GetByte(data, HYDRAULIC_CONDITION, HYDRAULIC_CONDITION_BYTE_NUMBER, offset);
            device.DeviceData.HydraulicConditionHighlight = device.DeviceData.HydraulicCondition == 1 || device.DeviceData.HydraulicCondition == 2;  // 1 Warning / 2 Trip

            device.DeviceData.HydraulicFANMode = GetShort(data, HYDRAULIC_FAN_MODE, offset);
            device.DeviceData.HydraulicFANSpeed.Value = GetFloat(data, HYDRAULIC_FAN_SPEED, offset);
            device.DeviceData.HydraulicFANChargePressure.Value = GetFloat(data, HYDRAULIC_FAN_CHARGE_PRESSURE, offset);
            device.DeviceData.HydraulicFANWorkPressure.Value = GetFloat(data, HYDRAULIC_FAN_WORK_PRESSURE, offset);
            device.DeviceData.HydraulicFANSpeedSetpoint.Value = GetFloat(data, HYDRAULIC_FAN_SPEED_SETPOINT, offset);
            device.DeviceData.HydraulicFANSpeedSetpoinOutput.Value = GetFloat(data, HYDRAULIC_FAN_SPEED_SETPOINT_OUTPUT, offset);
            device.DeviceData.HydraulicAdditionalFAN1Mode = GetShort(data, HYDRAULIC_ADDITIONAL_FAN1_MODE, offset);
            device.DeviceData.HydraulicAdditionalFAN2Mode = GetShort(data, HYDRAULIC_ADDITIONAL_FAN2_MODE, offset);
            device.DeviceData.HydraulicCPumpMode = GetShort(data, HYDRAULIC_C_PUMP_MODE, offset);
            device.DeviceData.HydraulicCPumpSpeed.Value = GetFloat(data, HYDRAULIC_C_PUMP_SPEED, offset);
            device.DeviceData.HydraulicCPumpChargePressure.Value = GetFloat(data, HYDRAULIC_C_PUMP_CHARGE_PRESSURE, offset);
            device.DeviceData.HydraulicCPumpWorkPressure.Value = GetFloat(data, HYDRAULIC_C_PUMP_WORK_PRESSURE, offset);
            device.DeviceData.HydraulicCPumpSpeedSetpoint.Value = GetFloat(data, HYDRAULIC_C_PUMP_SPEED_SETPOINT, offset);
            device.DeviceData.HydraulicCPumpSpeedSetpointOutput.Value = GetFloat(data, HYDRAULIC_C_PUMP_SPEED_SETPOINT_OUTPUT, offset);
            device.DeviceData.HydraulicValveBlockWorkPressure.Value = GetFloat(data, HYDRAULIC_VALVE_BLOCK_WORK_PRESSURE, offset);
            device.DeviceData.HydraulicOilTemperature.Value = GetFloat(data, HYDRAULIC_OIL_TEMPERATURE, offset);
            device.DeviceData.HydraulicOilQuality.Value = GetFloat(data, HYDRAULIC_OIL_QUALITY, offset);
            device.DeviceData.HydraulicTotalHoursOfOperation.Value = GetFloat(data, HYDRAULIC_TOTAL_HOURS_OF_OPERATION, offset);




        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseUnitsRawDataArray()
        {
            // ToArray copies the 32 words, so later reads into UnitsRawDataArray do not change the
            // saved indexes.
            Memory<ushort> data = device.DeviceData.UnitsRawDataArray;

            // At first need data from file channels.bin has to be readen
            // This data has to be copied to array and passed to MeasurmentUnits class
            device.DeviceParams.ChannelsUnitIndexes = data.ToArray();

            // To get unit string use the GetUnit(int index, int language) method of MeasurmentUnits class

        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseInfoRawDataArray1()
        {
            // Decodes the first identification block; both texts are addressed from 800, the block
            // start.
            Memory<ushort> data = device.DeviceData.InfoRawDataArray1;
            ushort offset = INFO1_DATA_START_REG_ADDRESS;
            device.DeviceParams.UnitName = GetText(data, DEVICE_NAME, offset);
            device.DeviceParams.ProductionNumber = GetText(data, DEVICE_PRODUCTION_NUMBER, offset);


        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseInfoRawDataArray2()
        {
            // Same layout as the first identification block, moved to 900, with texts at 900 and
            // 950.
            Memory<ushort> data = device.DeviceData.InfoRawDataArray2;
            ushort offset = INFO2_DATA_START_REG_ADDRESS;
            device.DeviceParams.EngineModel = GetText(data, ENGINE_MODEL, offset);
            device.DeviceParams.EngineSerialNumber = GetText(data, ENGINE_SERIAL_NUMBER, offset);


        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseInfoRawDataArray3()
        {
            // Same layout moved to 1000, with texts at 1000 and 1050.
            Memory<ushort> data = device.DeviceData.InfoRawDataArray3;
            ushort offset = INFO3_DATA_START_REG_ADDRESS;
            device.DeviceParams.TransmissionModel = GetText(data, TRANSMISSION_MODEL, offset);
            device.DeviceParams.TransmissionSerialNumber = GetText(data, TRANSMISSION_SERIAL_NUMBER, offset);


        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseInfoRawDataArray4()
        {
            // Same layout moved to 1100, with texts at 1100 and 1150.
            Memory<ushort> data = device.DeviceData.InfoRawDataArray4;
            ushort offset = INFO4_DATA_START_REG_ADDRESS;
            device.DeviceParams.PumpModel = GetText(data, PUMP_MODEL, offset);
            device.DeviceParams.PumpSerialNumber = GetText(data, PUMP_SERIAL_NUMBER, offset);


        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseInfoRawDataArray5()
        {
            // Same layout moved to 1200, with texts at 1200 and 1250.
            Memory<ushort> data = device.DeviceData.InfoRawDataArray5;
            ushort offset = INFO5_DATA_START_REG_ADDRESS;
            device.DeviceParams.HydraulicModel = GetText(data, HYDRAULIC_MODEL, offset);
            device.DeviceParams.HydraulicSerialNumber = GetText(data, HYDRAULIC_SERIAL_NUMBER, offset);


        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseDiagRawDataArray()
        {
            // Rebuilds a source's message list only when its eight raw words differ from those
            // stored last time, so an unchanged state keeps the same list and its timestamps. The
            // same pattern repeats for all six sources, from 600 to 640.
            Memory<ushort> data = device.DeviceData.DiagRawDataArray1;
            ushort offset = DIAG_DATA_START_REG_ADDRESS;
            ushort[] arr = GetDiagArray(data, ENGINE_MESSAGES, offset);
            // CompareArrays treats a null stored array as different, so a source with no stored
            // words always gets its list built.
            if (!CompareArrays(arr, device.DeviceData.EngineMessagesArray))
            {
                device.DeviceData.EngineDiagMessages = GetDiagMessages(ENGINE_MESSAGES, arr, device.DeviceData.EngineDiagMessages, DiagMessageModel.MessageSources.Engine);
                // The new words are stored only after the list is built, so the next comparison is
                // made against the state that the list describes.
                device.DeviceData.EngineMessagesArray = arr;
            }
            arr = GetDiagArray(data, TRANSMISSION_MESSAGES, offset);
            if (!CompareArrays(arr, device.DeviceData.TransmissionMessagesArray))
            {
                device.DeviceData.TransmissionDiagMessages = GetDiagMessages(TRANSMISSION_MESSAGES, arr, device.DeviceData.TransmissionDiagMessages, DiagMessageModel.MessageSources.Transmission);
                device.DeviceData.TransmissionMessagesArray = arr;
            }
            arr = GetDiagArray(data, PUMP_MESSAGES, offset);
            if (!CompareArrays(arr, device.DeviceData.PumpMessagesArray))
            {
                device.DeviceData.PumpDiagMessages = GetDiagMessages(PUMP_MESSAGES, arr, device.DeviceData.PumpDiagMessages, DiagMessageModel.MessageSources.Pump);
                device.DeviceData.PumpMessagesArray = arr;
            }
            arr = GetDiagArray(data, HYDRAULIC_MESSAGES, offset);
            if (!CompareArrays(arr, device.DeviceData.HydraulicMessagesArray))
            {
                device.DeviceData.HydraulicDiagMessages = GetDiagMessages(HYDRAULIC_MESSAGES, arr, device.DeviceData.HydraulicDiagMessages, DiagMessageModel.MessageSources.Hydraulic);
                device.DeviceData.HydraulicMessagesArray = arr;
            }
            arr = GetDiagArray(data, INTERFACE_MESSAGES, offset);
            if (!CompareArrays(arr, device.DeviceData.InterfaceMessagesArray))
            {
                device.DeviceData.InterfaceDiagMessages = GetDiagMessages(INTERFACE_MESSAGES, arr, device.DeviceData.InterfaceDiagMessages, DiagMessageModel.MessageSources.Interface);
                device.DeviceData.InterfaceMessagesArray = arr;
            }
            arr = GetDiagArray(data, SYSTEM_MESSAGES, offset);
            if (!CompareArrays(arr, device.DeviceData.SystemMessagesArray))
            {
                device.DeviceData.SystemDiagMessages = GetDiagMessages(SYSTEM_MESSAGES, arr, device.DeviceData.SystemDiagMessages, DiagMessageModel.MessageSources.System);
                device.DeviceData.SystemMessagesArray = arr;
            }



        }

        /// <summary>
        /// Parse raw data from array to string, float and bit fields. Raw data is exchanged using uchar arrays. Communication protocol defines the order of values and data types
        /// </summary>
        void ParseDiagDM1RawDataArray()
        {
            // Decodes the DM1 block read from 700; unlike the diagnostic messages these arrays are
            // replaced on every read, without a change check.
            Memory<ushort> data = device.DeviceData.DiagRawDataArray2;
            ushort offset = DIAG_DM1_DATA_START_REG_ADDRESS;

            device.DeviceData.EngineDM1Messages = GetDM1Messages(data, ENGINE_DM1, offset);
            device.DeviceData.TransmissionDM1Messages = GetDM1Messages(data, TRANSMISSION_DM1, offset);
            device.DeviceData.PumpDM1Messages = GetDM1Messages(data, PUMP_DM1, offset);
            device.DeviceData.HydraulicDM1Messages = GetDM1Messages(data, HYDRAULIC_DM1, offset);
        }

        /// <summary>
        /// Device communication class
        /// </summary>
        /// <param name="device"></param>
        public DeviceComm(Device device)
        {
            this.device = device;
            // Built once per instance, while Connect reads IP and Port from the settings on every
            // attempt; a later settings change reaches the connection but not this prefix.
            this.logPrefix = $"#{device.DeviceSettings.IP}.{device.DeviceSettings.Port}: ";
        }


        #region Start stop

        /// <summary>
        /// Called by task to start the task
        /// </summary>
        public void Start()
        {
            // Stop needs Start to have run first, since only here is the cancellation source
            // created. Each call replaces the field, so any code that reads cancelToken afterwards
            // sees the new source.
            Debug.WriteLine(logPrefix + "Start");

            // Create new cancellation token
            this.cancelToken = new System.Threading.CancellationTokenSource();
            this.cancelToken.Token.ThrowIfCancellationRequested();
            // Cleared so that a stop from an earlier run neither blocks the automatic restart nor
            // hides a timeout report in this run.
            this.isCancelledByUser = false;
            // Start async function
            System.Threading.Tasks.Task.Run(() => StartAsync(), cancelToken.Token);
            // Both methods run on the thread pool and Start returns at once; CheckIfCancelled
            // reports how the session run by StartAsync ends.
            System.Threading.Tasks.Task.Run(() => CheckIfCancelled(), cancelToken.Token);
        }

        /// <summary>
        /// Called by "Main" or ShellViewModel to stop the task
        /// </summary>
        public void Stop()
        {
            // Set before Cancel, so that CheckIfCancelled and the finally block in StartAsync,
            // which both wake on that cancellation, already see a user stop and neither report a
            // timeout nor restart.
            this.isCancelledByUser = true;
            // Cancel(false) runs the registered callbacks without stopping at the first exception;
            // any awaiting read, write or delay then throws OperationCanceledException.
            cancelToken.Cancel(false);
        }

        #endregion


        /// <summary>
        /// Check if cancelled
        /// </summary>
        private async void CheckIfCancelled()
        {
            // Waits in 100 ms steps until the source is cancelled, by Stop or by the three-second
            // deadline that CancelAfter keeps extending. The loop reads the cancelToken field on
            // every pass, so after Start replaces it the loop watches the new source.
            try
            {
                while (!cancelToken.Token.IsCancellationRequested) // Cancelled by timeout because token was not rested in CancellationTokenSource.CancelAfter
                {
                    // The delay takes the same token, so cancellation ends the wait at once with
                    // an exception, which the empty catch swallows.
                    await System.Threading.Tasks.Task.Delay(100, cancelToken.Token);
                }
            }
            catch
            {

            }
            finally
            {
                // Without a user stop, cancellation means the deadline passed, so the device is
                // marked disconnected and the error text is set.
                if (isCancelledByUser == false)
                {
                    device.DeviceState.Connected = false;
                    device.DeviceState.ReadOrWriteData = false;
                    device.DeviceState.ErrorMessage = this.logPrefix + "Connection error ";
                    Debug.WriteLine($"{logPrefix}Communication timeout.");
                    logger.Error($"{logPrefix}Communication timeout. ");

                }
                else
                    Debug.WriteLine($"{logPrefix}Task canncelled by the user. ");
            }
        }

        /// <summary>
        /// Read data from device and query it to update the data
        /// </summary>
        private async System.Threading.Tasks.Task StartAsync()
        {
            // Runs one connection session: connect, exchange data until something ends it, then
            // disconnect and, unless the user stopped, schedule a new session.
            try
            {
                // Connect throws rather than returning false on failure, for example when
                // IPAddress.Parse rejects the configured IP; the general catch below then records
                // the message.
                Connect();

                if (device.DeviceState.Connected)
                {
                    Debug.WriteLine(logPrefix + "Connected. ");
                    logger.Info(logPrefix + "Connected. ");
                    device.DeviceState.ErrorMessage = this.logPrefix + "Connected ";

                    // Process read/write to device
                    await ExchangeDataAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // Reached on Stop and also when the three-second deadline cancels a pending read,
                // write or delay; the finally block tells the two apart by isCancelledByUser.
                Debug.WriteLine(logPrefix + "Task canncelled by the user. ");
            }
            catch (Exception ex)
            {
                // Any other failure, such as a Modbus error or the NotImplementedException for an
                // unhandled command, ends the session here and puts the exception text into
                // ErrorMessage.
                logger.Error(ex, logPrefix + "Connecting/reading error. ");
                this.device.DeviceState.ErrorMessage = logPrefix + "Connecting/reading error. " + Environment.NewLine + ex.Message;
            }
            finally
            {
                logger.Debug(logPrefix + "Disconnecting. ");
                // Runs on every exit path, so the TCP connection is closed before any restart
                // opens a new one.
                modbusClient.Disconnect();
                device.DeviceState.Connected = false;
                device.DeviceState.ReadOrWriteData = false;

                if (!isCancelledByUser)
                {
                    logger.Error(logPrefix + "Reading proccess exited. ");
                    Debug.WriteLine(logPrefix + "Reading proccess exited. ");

                    // The pause is not tied to the token, so it always lasts three seconds; the
                    // flag is checked again afterwards, so a Stop during the pause still prevents
                    // the restart.
                    await Task.Delay(3000);
                    if (!isCancelledByUser)
                        Start(); // Award restart
                }
                else
                {
                    Debug.WriteLine(logPrefix + "Reading proccess exited. Cancelled by user. ");
                }
            }
        }

        #region Connection functions

        /// <summary>
        /// Connect device
        /// </summary>
        /// <returns></returns>
        private bool Connect()
        {
            // Opens the TCP connection with big-endian byte order for register values, within the
            // connect timeout set on the client.
            Debug.WriteLine(logPrefix + "Connecting... ");
            logger.Info(logPrefix + "Connecting... ");
            this.device.DeviceState.ErrorMessage = this.logPrefix + "Connecting... ";

            // IPAddress.Parse accepts only a literal IP address, not a host name.
            modbusClient.Connect(new IPEndPoint(IPAddress.Parse(device.DeviceSettings.IP), device.DeviceSettings.Port), modbusEndiannes);

            // Only reached when Connect did not throw, so the method never returns false.
            device.DeviceState.Connected = true;

            return true;
        }

        #endregion

        #region Other method

        /// <summary>
        /// Communication with the device
        /// </summary>
        private async Task ExchangeDataAsync()
        {
            // Starts the deadline before the one-off reads; until CancelAfter is first called, the
            // source cannot time out on its own.
            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT); // This has to be done in every loop cycle

            // Units and identification blocks are read once per session; the unit indexes must be
            // in place before SetUnitsAndDecimalPlaces, which looks them up.
            await ReadDataAsync(
                readControlData: false,
                readEngineData: false,
                readTransmissionData: false,
                readPumpData: false,
                readHydraulicData: false,
                readUnitsData: true,
                readInfoData: true,
                readDiagData: false,
                readDiagDM1Data: false
                );

            // Has to follow the units read above, because every unit lookup indexes
            // ChannelsUnitIndexes.
            SetUnitsAndDecimalPlaces();

            // Idle-cycle counter that counts down from 100. Each idle pass decrements it and its
            // remainders pick what to read; a handled command resets it to 100, so polling
            // restarts its cycle after each command.
            var cnt = 100;
            

            // Each pass handles at most one queued command or one idle step, then waits 10 ms.
            while (!cancelToken.Token.IsCancellationRequested)
            {
                cancelToken.CancelAfter(COMMUNICATION_TIMEOUT); // This has to be done in every loop cycle
               
                // GetCommandToWrite hands over the next queued command, if any, so commands take
                // priority and the idle reads pause while commands keep arriving.
                if (device.DeviceCommands.GetCommandToWrite(out CommandModel commandModel))
                {

                    cnt = 100;

                    switch (commandModel.Command)
                    {

                        case Commands.DeviceCommands.Commands.StartEngine:
                            // A start on a stopped engine first writes speed setpoint 0 as an
                            // absolute EngineSpeed command; SetEngineSpeedAsync skips that write
                            // when the current setpoint is already 0.
                            if (!device.DeviceData.EngineIsRunning)
                            { // WA for "Start engine" on stopped engine with gear and hydraulic pump engaged
                                float initialEngineSpeedSetpoint = 0;
                                await SetEngineSpeedAsync(new CommandModel(Commands.DeviceCommands.Commands.EngineSpeed, initialEngineSpeedSetpoint));
                            }
                            // Only after that is the start bit written. Every case then rereads
                            // the control block, so the cached function and mode words and the
                            // flags match the device before the next command.
                            await WriteCommandsRegisterAsync(commandModel);
                            await ReadDataAsync(
                                readControlData: true,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                            break;
                        // These five share one path: set, clear or toggle their bit in the
                        // function register and write the whole register.
                        case Commands.DeviceCommands.Commands.StopEngine:
                        case Commands.DeviceCommands.Commands.IstandNeutral:
                        case Commands.DeviceCommands.Commands.PressureTest:
                        case Commands.DeviceCommands.Commands.CalHighPressure:
                        case Commands.DeviceCommands.Commands.ResetTotalizer:
                            await WriteCommandsRegisterAsync(commandModel);
                            await ReadDataAsync(
                                readControlData: true,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                            break;
                        // TakeControl edits the mode register instead, then rereads the control
                        // block so that IsActive reflects the status word.
                        case Commands.DeviceCommands.Commands.TakeControl:
                            await TakeControlAsync(commandModel);
                            await ReadDataAsync(
                                readControlData: true,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                            break;
                        // Speed steps are computed from the setpoint last read, so rereading the
                        // control block lets a run of up or down steps build on each other.
                        case Commands.DeviceCommands.Commands.EngineSpeed:
                        case Commands.DeviceCommands.Commands.EngineSpeedUp:
                        case Commands.DeviceCommands.Commands.EngineSpeedDown:
                            await SetEngineSpeedAsync(commandModel);
                            await ReadDataAsync(
                                readControlData: true,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                            break;
                        case Commands.DeviceCommands.Commands.GearUp:
                        case Commands.DeviceCommands.Commands.GearDown:
                        case Commands.DeviceCommands.Commands.SetGear:
                            await SetGearAsync(commandModel);
                            await ReadDataAsync(
                                readControlData: true,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                            break;
                        // After the overpressure setpoint changes, the pump block is read as well,
                        // since it also reports an overpressure setpoint, at 327.
                        case Commands.DeviceCommands.Commands.OverpressureSetPoint:
                            await SetOverpressureAsync(commandModel);
                            await ReadDataAsync(
                                readControlData: true,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: true,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                            break;
                        // After a C-pump step, the engine block is reread along with the control
                        // block.
                        case Commands.DeviceCommands.Commands.CPumpSpeedUp:
                        case Commands.DeviceCommands.Commands.CPumpSpeedDown:
                            await SetCPumpSpeedAsync(commandModel);
                            await ReadDataAsync(
                                readControlData: true,
                                readEngineData: true,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                            break;
                        default:
                            // Any other command ends the session through the general catch in
                            // StartAsync, which restarts it after three seconds unless stopped.
                            throw new NotImplementedException();
                    }
                }
                else
                {
                    // Idle schedule traced from 100: 99 reads nothing; 90, 80 and so on down to 0
                    // read the control, engine, transmission, pump and hydraulic blocks; 50 and 0
                    // also read the diagnostic bits; 75 and 25 read the DM1 block. Every 100 idle
                    // passes thus give ten main reads, two diagnostic reads and two DM1 reads.
                    cnt--;

                    // Each pass lasts the 10 ms delay plus any read time, so the intervals noted
                    // here are lower bounds.
                    if (cnt % 10 == 0) // 10  * 10 ms = 100ms
                    {
                        await ReadDataAsync(
                                readControlData: true,
                                readEngineData: true,
                                readTransmissionData: true,
                                readPumpData: true,
                                readHydraulicData: true,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: false
                                );
                    }

                    if (cnt % 50 == 0) // 50  * 10 ms = 500ms
                    {
                        await ReadDataAsync(
                                readControlData: false,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: true,
                                readDiagDM1Data: false
                                );
                    }

                    // Offset by 25 so the DM1 read never falls on the same pass as the diagnostic
                    // read.
                    if (cnt % 50 == 25) // 50  * 10 ms = 500ms
                    {
                        await ReadDataAsync(
                                readControlData: false,
                                readEngineData: false,
                                readTransmissionData: false,
                                readPumpData: false,
                                readHydraulicData: false,
                                readUnitsData: false,
                                readInfoData: false,
                                readDiagData: false,
                                readDiagDM1Data: true
                                );
                    }

                    // Reached at 0, after the reads for that value; resetting to 100 restarts the
                    // cycle, so the count never goes negative.
                    if (cnt <= 0)
                    {
                        cnt = 100;
                    }



                }
                // The delay takes the token, so a Stop or a timeout during the wait ends the loop
                // with OperationCanceledException rather than through the while test.
                await Task.Delay(10, cancelToken.Token);
                // Set after every pass, command or idle, so the indicator shows that the loop is
                // still cycling.
                device.DeviceState.ReadOrWriteData = true; // Flash the response indicator
            }
        }

        /// <summary>
        /// Writes the whole function register, built from the last word read with one bit changed,
        /// as a single register write to address 3.
        /// </summary>
        private async Task WriteCommandsRegisterAsync(CommandModel commandModel)
        {
            ushort value = GetFunctionRegisterToWrite(commandModel);
            await modbusClient.WriteSingleRegisterAsync(device.DeviceSettings.UnitID, FUNCTIONS_REGISTER, value, this.cancelToken.Token);
        }

        /// <summary>
        /// Same single-register write for the mode register at address 2, built from the last mode
        /// word read.
        /// </summary>
        private async Task TakeControlAsync(CommandModel commandModel)
        {
            ushort value = GetModeRegisterToWrite(commandModel);
            await modbusClient.WriteSingleRegisterAsync(device.DeviceSettings.UnitID, MODE_REGISTER, value, this.cancelToken.Token); 
        }

        /// <summary>
        /// Computes a new gear value from the last GearControl read and writes it only when it
        /// differs from that value.
        /// </summary>
        private async Task SetGearAsync(CommandModel commandModel)
        {

            // GearUp does nothing while the current gear value is negative.
            if (commandModel.Command == Commands.DeviceCommands.Commands.GearUp && device.DeviceData.GearControl < 0) 
                return;
            short[] values;
            switch (commandModel.Command)
            {
                case Commands.DeviceCommands.Commands.GearUp:
                    short buffor = device.DeviceData.GearControl;
                    // GearUp steps by one up to 9 and holds there: from 3 it writes 4, and from 9
                    // nothing is written, because the value equals the current one.
                    switch (buffor)
                    {
                        case < 0:                           
                            buffor = device.DeviceData.GearControl;
                            break;
                        case >= 9:
                            buffor = device.DeviceData.GearControl;
                            break;
                        default:
                            buffor = (short)(device.DeviceData.GearControl + 1);
                            break;
                    }
                    values = new short[1] { buffor };

                    break;
                case Commands.DeviceCommands.Commands.GearDown:
                    // GearDown steps by one down to 0 and holds there: from 1 it writes 0, and
                    // from 0 nothing is written.
                    values = new short[1] { device.DeviceData.GearControl > 0 ? (short)(device.DeviceData.GearControl-1) : device.DeviceData.GearControl };
                    break;
                default:
                    // SetGear writes Value as given, cast to short.
                    values = new short[1] { (short)commandModel.Value };
                    break;
            }

            // WA braku wyjścia -2 ze sterownika jeśli skrzynia byla w neutralu a uzytkownik wlacza zekownik i podnosi bieg
            if (values[0] == -2 && device.DeviceData.GearControl != 0)
            {
                // A request for -2 is dropped unless the current gear is 0, so -2 can only be
                // entered from neutral; from gear 2, SetGear -2 writes nothing.
                return;
            }



            // Skipping equal values means no write happens while a step is held at a limit.
            if (values[0] != device.DeviceData.GearControl)
            {               
                // One short becomes one register; the client converts it with the big-endian
                // setting given at connect.
                await modbusClient.WriteMultipleRegistersAsync(device.DeviceSettings.UnitID, GEAR_CONTROL, values, this.cancelToken.Token);
            }
        }

        /// <summary>
        /// Writes the absolute overpressure setpoint as a float over registers 11 and 12, with no
        /// comparison against the current value.
        /// </summary>
        private async Task SetOverpressureAsync(CommandModel commandModel)
        {
            float[] values = new float[1] { (float)commandModel.Value }; ;
            await modbusClient.WriteMultipleRegistersAsync(device.DeviceSettings.UnitID, OVERPRESSURE_SETPOINT, values, this.cancelToken.Token);
        }

        /// <summary>
        /// EngineSpeed writes Value as is, while up and down add Value to the setpoint last read or
        /// subtract it: from 1200 with Value 50, EngineSpeedUp writes 1250. No limit is applied
        /// here.
        /// </summary>
        private async Task SetEngineSpeedAsync(CommandModel commandModel)
        {
            float[] values;
            switch (commandModel.Command)
            {
                case Commands.DeviceCommands.Commands.EngineSpeed:
                    values = new float[1] { (float)commandModel.Value };
                    break;
                case Commands.DeviceCommands.Commands.EngineSpeedUp:
                    values = new float[1] { device.DeviceData.EngineSpeedControl.Value + (float)commandModel.Value };
                    break;
                case Commands.DeviceCommands.Commands.EngineSpeedDown:
                    values = new float[1] { device.DeviceData.EngineSpeedControl.Value - (float)commandModel.Value };
                    break;
                default:
                    values = new float[1] { (float)commandModel.Value };
                    break;
            }
            // Exact float comparison: any difference at all causes a write, and a step of 0 writes
            // nothing.
            if (values[0] != device.DeviceData.EngineSpeedControl.Value)
            {

                // The float is sent as two registers starting at 7.
                await modbusClient.WriteMultipleRegistersAsync(device.DeviceSettings.UnitID, ENGINE_SPEED_CONTROL, values, this.cancelToken.Token);
            }
        }

        /// <summary>
        /// Same scheme for the C-pump setpoint at registers 9-10; any command other than up or down
        /// writes Value directly.
        /// </summary>
        private async Task SetCPumpSpeedAsync(CommandModel commandModel)
        {
            float[] values;
            switch (commandModel.Command)
            {
                case Commands.DeviceCommands.Commands.CPumpSpeedUp:
                    values = new float[1] { device.DeviceData.CPumpSpeedControl.Value + (float)commandModel.Value };
                    break;
                case Commands.DeviceCommands.Commands.CPumpSpeedDown:
                    values = new float[1] { device.DeviceData.CPumpSpeedControl.Value - (float)commandModel.Value };
                    break;
                default:
                    values = new float[1] { (float)commandModel.Value };
                    break;
            }
            if (values[0] != device.DeviceData.CPumpSpeedControl.Value)
            {

                await modbusClient.WriteMultipleRegistersAsync(device.DeviceSettings.UnitID, CPUMP_SPEED_CONTROL, values, this.cancelToken.Token);
            }
        }


        /// <summary>
        /// Reads the chosen blocks in a fixed order: control, engine, transmission, pump,
        /// hydraulic, units, diagnostic, DM1, then the five identification blocks. Each read is
        /// parsed at once, so later parses, such as the transmission's copy of PressureTest, can
        /// use values from earlier ones. The deadline is extended before every block, giving each
        /// read up to three seconds; a read that throws leaves the remaining blocks unread.
        /// </summary>
        private async Task ReadDataAsync(bool readControlData = true,
                                         bool readEngineData = true,
                                         bool readTransmissionData = true,
                                         bool readPumpData = true,
                                         bool readHydraulicData = true,
                                         bool readUnitsData = false,
                                         bool readInfoData = false,
                                         bool readDiagData = false,
                                         bool readDiagDM1Data = false
                             )
        {
            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT); // This has to be done in every loop cycle

            if (readControlData)
            {
                // The returned memory becomes the block's raw array; the parse that follows
                // indexes it by address minus the block start.
                device.DeviceData.ControlRawDataArray = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    CONTROL_DATA_START_REG_ADDRESS,
                    CONTROL_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseControlRawDataArray();
            }

            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
            if (readEngineData)
            {
                device.DeviceData.EngineRawDataArray = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    ENGINE_DATA_START_REG_ADDRESS,
                    ENGINE_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseEngineRawDataArray();
            }

            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
            if (readTransmissionData)
            {
                device.DeviceData.TransmissionRawDataArray = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    TRANSMISSION_DATA_START_REG_ADDRESS,
                    TRANSMISSION_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseTransmissionRawDataArray();
            }

            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
            if (readPumpData)
            {
                device.DeviceData.PumpRawDataArray = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    PUMP_DATA_START_REG_ADDRESS,
                    PUMP_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParsePumpRawDataArray();
            }

            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
            if (readHydraulicData)
            {
                device.DeviceData.HydraulicRawDataArray = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    HYDRAULIC_DATA_START_REG_ADDRESS,
                    HYDRAULIC_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseHydraulicRawDataArray();
            }

            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
            // Units are requested only at session start, so a unit change on the device shows
            // after the next reconnect.
            if (readUnitsData)
            {
                device.DeviceData.UnitsRawDataArray = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    UNITS_DATA_START_REG_ADDRESS,
                    UNITS_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseUnitsRawDataArray();
            }

            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
            // Diagnostic and DM1 reads come only from the idle schedule, never after a command.
            if (readDiagData)
            {
                device.DeviceData.DiagRawDataArray1 = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    DIAG_DATA_START_REG_ADDRESS,
                    DIAG_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseDiagRawDataArray();
            }

            cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
            if (readDiagDM1Data)
            {
                device.DeviceData.DiagRawDataArray2 = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    DIAG_DM1_DATA_START_REG_ADDRESS,
                    DIAG_DM1_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseDiagDM1RawDataArray();
            }

            // Here the deadline is extended inside the branch, once per block, since these five
            // reads happen only when info is requested.
            if (readInfoData)
            {
                cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
                device.DeviceData.InfoRawDataArray1 = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    INFO1_DATA_START_REG_ADDRESS,
                    INFO1_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseInfoRawDataArray1();

                cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
                device.DeviceData.InfoRawDataArray2 = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    INFO2_DATA_START_REG_ADDRESS,
                    INFO2_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseInfoRawDataArray2();

                cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
                device.DeviceData.InfoRawDataArray3 = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    INFO3_DATA_START_REG_ADDRESS,
                    INFO3_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseInfoRawDataArray3();

                cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
                device.DeviceData.InfoRawDataArray4 = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    INFO4_DATA_START_REG_ADDRESS,
                    INFO4_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseInfoRawDataArray4();

                cancelToken.CancelAfter(COMMUNICATION_TIMEOUT);  // This has to be done in every loop cycle
                device.DeviceData.InfoRawDataArray5 = await modbusClient.ReadHoldingRegistersAsync<ushort>(
                    device.DeviceSettings.UnitID,
                    INFO5_DATA_START_REG_ADDRESS,
                    INFO5_DATA_REG_LENGTH,
                    this.cancelToken.Token);
                ParseInfoRawDataArray5();
            }

        }


        /// <summary>
        /// Gets modified function register (contains information to control engine, pressure test, reset totalizer, cal high pressure etc.)
        /// </summary>
        /// <param name="commandModel"></param>
        /// <returns></returns>
        private ushort GetFunctionRegisterToWrite(CommandModel commandModel)
        {
            // Starts from the last word read, finds the command's bit, and sets, clears or toggles
            // it: with a cached 0x0001, StopEngine in Set mode gives 0x0003, and Toggle on
            // StartEngine gives 0x0000. A command with no bit here, or a mode outside these three,
            // returns the cached word unchanged.
            ushort modifiedRegisterValue = functionRegister; // Get current value

            int bitPosition = commandModel.Command switch
            {
                Commands.DeviceCommands.Commands.StartEngine => START_ENGINE_BIT,
                Commands.DeviceCommands.Commands.StopEngine => STOP_ENGINE_BIT,
                Commands.DeviceCommands.Commands.IstandNeutral => INSTANT_NEUTRAL_BIT,
                Commands.DeviceCommands.Commands.PressureTest => PRESSURE_TEST_BIT,
                Commands.DeviceCommands.Commands.CalHighPressure => CAL_HIGH_PRESSURE_BIT,
                Commands.DeviceCommands.Commands.ResetTotalizer => RESET_TOTALIZER_BIT,
                _ => -1,
            };

            if (bitPosition != -1)
            {
                //Set the bit
                switch (commandModel.Mode)
                {
                    case CommandModes.Clear:
                        {
                            // ~(1 << bitPosition) is an int with every other bit set, so after the
                            // cast back to ushort the other register bits stay as they were.
                            modifiedRegisterValue = (ushort)(modifiedRegisterValue & ~(1 << bitPosition));
                        }
                        break;
                    case CommandModes.Set:
                        {
                            modifiedRegisterValue = (ushort)(modifiedRegisterValue | (1 << bitPosition));
                        }
                        break;
                    case CommandModes.Toggle:
                        {
                            if ((modifiedRegisterValue & (ushort)(1 << bitPosition)) != 0)
                                modifiedRegisterValue = (ushort)(modifiedRegisterValue & ~(1 << bitPosition));
                            else
                                modifiedRegisterValue = (ushort)(modifiedRegisterValue | (1 << bitPosition));
                        }
                        break;
                }
            }

            return modifiedRegisterValue;
        }

        /// <summary>
        /// Gets modified mode register (contains information to activate control, calibrate high pressure etc.)
        /// </summary>
        /// <param name="commandModel"></param>
        /// <returns></returns>
        private ushort GetModeRegisterToWrite(CommandModel commandModel)
        {
            // Same edit on the mode word. Only TakeControl maps to a bit, bit 0, so Set on a
            // cached 0x0000 gives 0x0001.
            ushort modifiedRegisterValue = modeRegister; // Get current value

            int bitPosition = commandModel.Command switch
            {
                Commands.DeviceCommands.Commands.TakeControl => ACTIVATE_CONTROL_BIT,
                _ => -1,
            };

            if (bitPosition != -1 )
            {
                //Set the bit
                switch (commandModel.Mode)
                {
                    case CommandModes.Clear:
                        {
                            modifiedRegisterValue = (ushort)(modifiedRegisterValue & ~(1 << bitPosition));
                        }
                        break;
                    case CommandModes.Set:
                        {
                            modifiedRegisterValue = (ushort)(modifiedRegisterValue | (1 << bitPosition));
                        }
                        break;
                    case CommandModes.Toggle:
                        {
                            if ((modifiedRegisterValue & (ushort)(1 << bitPosition)) != 0)
                                modifiedRegisterValue = (ushort)(modifiedRegisterValue & ~(1 << bitPosition));
                            else
                                modifiedRegisterValue = (ushort)(modifiedRegisterValue | (1 << bitPosition));
                        }
                        break;
                }
            }

            return modifiedRegisterValue;
        }
        /// <summary>
        ///Compare binary value to exact bit and gets the status of the bit after change.
        /// </summary>
        /// <param name="previousValue"></param>
        /// <param name="newValue"></param>
        /// <param name="position"></param>
        /// <param name="newState">Out parameter with new state of the bit</param>
        /// <returns>True if the value of the bit has not been changed</returns>
        public static bool CompareBits(ushort previousValue, ushort newValue, int position, out bool newState)
        {
            // Tests the same bit in both words: previous 0x0004, new 0x0000 and position 2 return
            // false with newState false, because the bit changed.
            bool oldState = (previousValue & (ushort)(1 << position)) > 0;
            newState = (newValue & (ushort)(1 << position)) > 0;

            return oldState == newState;
        }

        /// <summary>
        /// Returns the status of the bit of the register
        /// </summary>
        /// <param name="register"></param>
        /// <param name="bitPosition"></param>
        /// <returns>True if bit is set</returns>
        public static bool CheckBit(ushort register, ushort bitPosition)
        {
            // Masks one bit: register 0x0024 gives true for position 5 and false for position 0.
            return (register & (ushort)(1 << bitPosition)) != 0;
        }

        /// <summary>
        /// Return float representation of uchar array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="registerAddress"></param>
        /// <param name="offset"></param>
        public static float GetFloat(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            try
            {
                // Takes two words from address minus offset. Reversing them makes the first word
                // the high half when the span is read as a float on a little-endian host, so
                // 0x4148 then 0x0000 give 12.5. Reverse works in place, so the pair is also
                // swapped in the raw array, and each pair must be decoded only once per read.
                var orderedData = data.Slice(registerAddress - offset, 2).Span;
                orderedData.Reverse();
                float result = MemoryMarshal.Cast<ushort, float>(orderedData)[0];
                // NaN and infinity are reported as 0 so consumers always get a number; such a
                // reading then looks the same as a true zero.
                if (float.IsNaN(result) || float.IsInfinity(result))
                    return 0;
                else 
                    return result;
            }
            catch (Exception ex)
            {
                // A slice past the end of the array throws; it is logged with the register address
                // and 0 is returned, so one bad address does not stop the rest of the parse.
                logger.Error(ex, $"GetFloat error. Register: {registerAddress}. ");
                return 0;
            }
        }

        /// <summary>
        /// Return ushort representation of uchar array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="registerAddress"></param>
        /// <param name="offset"></param>
        public static ushort GetUshort(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            try
            {
                // Returns the word at address minus offset as read, or 0 when the address lies
                // outside the array.
                var tempmem = data.Slice(registerAddress - offset, 1);
                var orderedData = tempmem.Span;
                return orderedData[0];
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetUshort error. Register: {registerAddress}. ");
                return 0;
            }
        }

        /// <summary>
        /// Return uint representation of uchar array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="registerAddress"></param>
        /// <param name="offset"></param>
        public static uint GetUint(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            try
            {
                // Same word order as GetFloat: the first word becomes the high half, so 0x0001
                // then 0x0002 give 0x00010002 (65538), and the pair is again swapped in place.
                // Unlike GetFloat, no value is filtered.
                var orderedData = data.Slice(registerAddress - offset, 2).Span;
                
                orderedData.Reverse();
                var result = MemoryMarshal.Cast<ushort, uint>(orderedData)[0];
                return result;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetUint error. Register: {registerAddress}. ");
                return 0;
            }
        }

        /// <summary>
        /// Return byte representation of uchar array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="registerAddress"></param>
        /// <param name="offset"></param>
        /// <param name="bytePosition"></param>
        public static byte GetByte(Memory<ushort> data, ushort registerAddress, int bytePosition, ushort offset)
        {
            try
            {
                // Byte number 1 is the low byte and any other number, including 0, is the high
                // byte: for 0x0203, 1 gives 0x03 and 0 gives 0x02.
                if (bytePosition == 1)
                {
                    var buffor = data.Slice(registerAddress - offset, 1);
                    var values = buffor.Span;
                    return (byte)(values[0] & 0xFF);
                }
                else
                {
                    var buffor = data.Slice(registerAddress - offset, 1);
                    var values = buffor.Span;
                    return (byte)(values[0] >> 8);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetByte error. Register: {registerAddress}. ");
                return 0;
            }
        }


        /// <summary>
        /// Return short representation of uchar array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="registerAddress"></param>
        /// <param name="offset"></param>
        public static short GetShort(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            try
            {
                // Reinterprets the word as signed: 0x0005 gives 5 and 0xFFFE gives -2.
                var buffor = data.Slice(registerAddress - offset, 1);
                var values = buffor.Span;
                return (short)values[0];
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetShort error. Register: {registerAddress}. ");
                return 0;
            }
        }


        /// <summary>
        /// Returns the array contained diagnostic messages
        /// </summary>
        /// <param name="data"></param>
        /// <param name="registerAddress"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static ushort[] GetDiagArray(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            try
            {
                // Copies eight words, one diagnostic group; on failure four zero words are
                // returned instead.
                var buffor = data.Slice(registerAddress - offset, 8);
                var values = buffor.Span;
                return (ushort[])values.ToArray();
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetDiagArray error. Register: {registerAddress}. ");
                return new ushort[4];
            }
        }

        /// <summary>
        /// Compare two arrays if those are identical
        /// </summary>
        /// <param name="array1"></param>
        /// <param name="array2"></param>
        /// <returns></returns>
        public static bool CompareArrays(ushort[] array1, ushort[] array2)
        {
            // Nulls never compare equal, not even two nulls, so a missing stored array always
            // counts as a change.
            if (array1 == null || array2 == null) return false;
            if (array1.Length != array2.Length) return false;
            // sequence equals
            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Parses diagnostic messages from the array to the list of diagnostic models
        /// </summary>
        /// <param name="registerAddress"></param>
        /// <param name="diagArray"></param>
        /// <param name="previousDiagMessages"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public List<DiagMessageModel> GetDiagMessages(ushort registerAddress, ushort[] diagArray, List<DiagMessageModel> previousDiagMessages, DiagMessageModel.MessageSources source)
        {
            // Builds a fresh list with one entry per set bit across eight words of 16 bits; bits
            // that cleared since the last call do not appear.
            List < DiagMessageModel > diagMessages = new List<DiagMessageModel>();
            try
            {
                for (ushort i = 0; i < 8; i++) // iteration on channels
                {
                    // The identifier uses the absolute register address, not the index: bit 5 of
                    // the third engine word is looked up as register 602, bit 5.
                    ushort reg = (ushort)(registerAddress + i);
                    for (ushort j = 0; j < 16; j++) // iteration on bit positions
                    {
                        bool val = CheckBit(diagArray[i], j);
                        if (val)
                        {
                            string ID = device.DeviceParams.DiagnosticMessages.GetIdentifier(reg, j);
                            // Reusing an existing entry keeps its first-seen timestamp; only new
                            // identifiers get DateTime.Now.
                            int index = previousDiagMessages.FindIndex(x => x.ID == ID);
                            if (index == -1) // ID doesn't exist on the list
                            {
                                DiagMessageModel.MessageType messageType = DiagMessageModel.MessageType.Warning;
                                // Words 0 to 3 of each group give warnings and words 4 to 7 give
                                // errors.
                                if (i >= 4)
                                    messageType = DiagMessageModel.MessageType.Error;

                                string message = device.DeviceParams.DiagnosticMessages.GetMessage(ID, device.DeviceSettings.Language);

                                // The text is fetched in the configured language when the entry is
                                // created, and it is not refreshed while the entry persists.
                                diagMessages.Add(new DiagMessageModel(ID, DateTime.Now, message, source, messageType));
                            }
                            else // ID exist on the list
                            {
                                diagMessages.Add(previousDiagMessages[index]);
                            }
                        }


                    }
                }

                return diagMessages;
            }
            catch (Exception ex)
            {
                // On failure, for example a null previous list, the entries collected so far are
                // returned, and ParseDiagRawDataArray still stores the new words.
                logger.Error(ex, $"GetDiagMessages error. Register: {registerAddress}. ");
                return diagMessages;
            }
        }

        public static DM1MessageModel[] GetDM1Messages(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            // Eight entries per source, three registers each: SPN from the first two words in
            // GetUint's order, then FMI from the high byte and OC from the low byte of the third.
            // Entry 2 of the engine source uses registers 706-707 and 708.
            DM1MessageModel[] dM1Messages = new DM1MessageModel[8];

            try
            {
                for (int i = 0; i < dM1Messages.Length; i++)
                {
                    // The helpers catch their own errors and return 0, so an out-of-range entry is
                    // still created, with zero fields.
                    dM1Messages[i] = new DM1MessageModel()
                    {
                        SPN = GetUint(data, (ushort)(registerAddress + i * 3), offset),
                        FMI = GetByte(data, (ushort)(registerAddress + i * 3+ 2), 0, offset),
                        OC = GetByte(data, (ushort)(registerAddress + i * 3 + 2), 1, offset)
                    };
                            
                }
                return dM1Messages;
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetDM1Messages error. Register: {registerAddress}. ");
                // If anything else throws, the partly filled array is returned with its remaining
                // slots null.
                return dM1Messages;
            }
        }

        /// <summary>
        /// Return string representation of uchar array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="registerAddress"></param>
        /// <param name="offset"></param>
        public static string GetText(Memory<ushort> data, ushort registerAddress, ushort offset) //registerAddress is address of first register
        {
            try
            {
                // The register after the field start holds the length in registers, and the text
                // starts two registers after the start. For the production number at 850 in a
                // block starting at 800, the length is at index 51 and the text at index 52,
                // leaving room for 48 registers before the block ends.
                int txtLength = GetShort(data, (ushort)(registerAddress + 1), offset); // second register of this block
                // A zero, negative or 1000-plus length gives an empty string; a length that runs
                // past the array makes Slice throw, and the catch turns that into an empty string
                // too.
                if (txtLength > 0 && txtLength < 1000)
                {
                    var buffor = data.Slice(registerAddress - offset + 2, txtLength);
                    var localData = buffor.Span;
                    // Reading the words as bytes uses the host byte order; on a little-endian host
                    // each word becomes one UTF-16LE code unit for Encoding.Unicode, so a length
                    // of 5 decodes 10 bytes into five code units.
                    var localData2 = MemoryMarshal.Cast<ushort, byte>(localData);

                    return Encoding.Unicode.GetString(localData2.ToArray(), 0, txtLength * 2); // txtLength is number of regiters containing 2 byte each
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                logger.Error(ex, $"GetString error. Register: {registerAddress}. ");
                return "";
            }
        }


        /// <summary>
        /// Set units and decimal places to engine and transmission tachometer
        /// </summary>
        private void SetUnitsAndDecimalPlaces()
        {
            // Gives each value a unit through a channel slot, plus a fixed number of decimals.
            // UNIT01, for instance, looks up element 0 of ChannelsUnitIndexes. Several values
            // share a slot, so a unit change for one slot on the device changes every value mapped
            // to it.
            device.DeviceData.CPumpSpeedControl.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.CPumpSpeedControl.DecimalPlaces = 0;

            device.DeviceData.OverpressureSetPoint.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.OverpressureSetPoint.DecimalPlaces = 0;

            device.DeviceData.EngineSpeed.Unit = GetUnit(UnitIndexes.UNIT02);
            device.DeviceData.EngineSpeed.DecimalPlaces = 0;

            device.DeviceData.EngineSpeedSetpoint.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.EngineSpeedSetpoint.DecimalPlaces = 0;

            device.DeviceData.EngineSpeedSetpointRpm.Unit = GetUnit(UnitIndexes.UNIT02);
            device.DeviceData.EngineSpeedSetpointRpm.DecimalPlaces = 0;

            device.DeviceData.EngineTorque.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.EngineTorque.DecimalPlaces = 0;

            device.DeviceData.EngineLoad.Unit = GetUnit(UnitIndexes.UNIT01);
            // Load keeps one decimal, while the other UNIT01 values above show none.
            device.DeviceData.EngineLoad.DecimalPlaces = 1;

            device.DeviceData.EngineOilPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.EngineOilPressure.DecimalPlaces = 1;

            device.DeviceData.EngineOilTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.EngineOilTemperature.DecimalPlaces = 1;

            device.DeviceData.EngineOilQuality.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.EngineOilQuality.DecimalPlaces = 0;

            device.DeviceData.EngineCrankasePressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.EngineCrankasePressure.DecimalPlaces = 0;

            device.DeviceData.EngineCoolantPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.EngineCoolantPressure.DecimalPlaces = 1;

            device.DeviceData.EngineCoolantTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.EngineCoolantTemperature.DecimalPlaces = 1;

            device.DeviceData.EngineIntercoolerPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.EngineIntercoolerPressure.DecimalPlaces = 1;

            device.DeviceData.EngineIntercoolerTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.EngineIntercoolerTemperature.DecimalPlaces = 1;

            device.DeviceData.EngineChargeAirPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.EngineChargeAirPressure.DecimalPlaces = 1;

            device.DeviceData.EngineChargeAirTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.EngineChargeAirTemperature.DecimalPlaces = 1;

            device.DeviceData.EngineFuelPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.EngineFuelPressure.DecimalPlaces = 1;

            device.DeviceData.EngineFuelTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.EngineFuelTemperature.DecimalPlaces = 1;

            device.DeviceData.EngineFuelLevel.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.EngineFuelLevel.DecimalPlaces = 1;

            device.DeviceData.EngineFuelRate.Unit = GetUnit(UnitIndexes.UNIT06);
            device.DeviceData.EngineFuelRate.DecimalPlaces = 1;

            device.DeviceData.EngineTotalFuelUsed.Unit = GetUnit(UnitIndexes.UNIT07);
            device.DeviceData.EngineTotalFuelUsed.DecimalPlaces = 0;

            device.DeviceData.EngineBatteryVoltage.Unit = GetUnit(UnitIndexes.UNIT31);
            device.DeviceData.EngineBatteryVoltage.DecimalPlaces = 1;

            device.DeviceData.EngineTotalHoursOfOperation.Unit = GetUnit(UnitIndexes.UNIT28);
            device.DeviceData.EngineTotalHoursOfOperation.DecimalPlaces = 1;


            device.DeviceData.TransmissionOilPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.TransmissionOilPressure.DecimalPlaces = 1;

            device.DeviceData.TransmissionOilTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.TransmissionOilTemperature.DecimalPlaces = 1;

            device.DeviceData.TransmissionOilTemperatureTorqueConverter.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.TransmissionOilTemperatureTorqueConverter.DecimalPlaces = 1;

            device.DeviceData.TransmissionOilQuality.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.TransmissionOilQuality.DecimalPlaces = 0;

            device.DeviceData.TransmissionInputSpeed.Unit = GetUnit(UnitIndexes.UNIT02);
            device.DeviceData.TransmissionInputSpeed.DecimalPlaces = 0;

            device.DeviceData.TransmissionOutputSpeed.Unit = GetUnit(UnitIndexes.UNIT02);
            device.DeviceData.TransmissionOutputSpeed.DecimalPlaces = 0;

            device.DeviceData.TransmissionRatio.Unit = GetUnit(UnitIndexes.UNIT25);
            // The ratio is the only value shown with four decimals.
            device.DeviceData.TransmissionRatio.DecimalPlaces = 4;

            device.DeviceData.TransmissionTotalHoursOfOperation.Unit = GetUnit(UnitIndexes.UNIT28);
            device.DeviceData.TransmissionTotalHoursOfOperation.DecimalPlaces = 1;


            device.DeviceData.PumpPELubeOilPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.PumpPELubeOilPressure.DecimalPlaces = 1;

            device.DeviceData.PumpPELubeOilTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.PumpPELubeOilTemperature.DecimalPlaces = 1;

            device.DeviceData.PumpPELubeOilQuality.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.PumpPELubeOilQuality.DecimalPlaces = 0;

            device.DeviceData.PumpFEOilPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.PumpFEOilPressure.DecimalPlaces = 1;

            device.DeviceData.PumpFEOilTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.PumpFEOilTemperature.DecimalPlaces = 1;

            device.DeviceData.PumpSuctionPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.PumpSuctionPressure.DecimalPlaces = 1;

            device.DeviceData.PumpSpeed.Unit = GetUnit(UnitIndexes.UNIT02);
            device.DeviceData.PumpSpeed.DecimalPlaces = 0;

            // Rate and total get units here, although the pump parse stores their readings in
            // PumpRateInt and PumpTotalInt.
            device.DeviceData.PumpRate.Unit = GetUnit(UnitIndexes.UNIT08);
            device.DeviceData.PumpRate.DecimalPlaces = 2;

            device.DeviceData.PumpTotal.Unit = GetUnit(UnitIndexes.UNIT10);
            device.DeviceData.PumpTotal.DecimalPlaces = 2;

            device.DeviceData.PumpDischargePressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.PumpDischargePressure.DecimalPlaces = 0;

            device.DeviceData.PumpDischargePressurePrimary.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.PumpDischargePressurePrimary.DecimalPlaces = 0;

            device.DeviceData.PumpDischargePressureBackup.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.PumpDischargePressureBackup.DecimalPlaces = 0;

            device.DeviceData.PumpHydraulicHorsePower.Unit = GetUnit(UnitIndexes.UNIT26);
            device.DeviceData.PumpHydraulicHorsePower.DecimalPlaces = 0;

            device.DeviceData.PumpOverpressureSetpoint.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.PumpOverpressureSetpoint.DecimalPlaces = 0;

            device.DeviceData.PumpTotalHoursOfOperation.Unit = GetUnit(UnitIndexes.UNIT28);
            device.DeviceData.PumpTotalHoursOfOperation.DecimalPlaces = 1;


            device.DeviceData.HydraulicFANSpeed.Unit = GetUnit(UnitIndexes.UNIT02);
            device.DeviceData.HydraulicFANSpeed.DecimalPlaces = 0;

            device.DeviceData.HydraulicFANChargePressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.HydraulicFANChargePressure.DecimalPlaces = 1;

            device.DeviceData.HydraulicFANWorkPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.HydraulicFANWorkPressure.DecimalPlaces = 1;

            device.DeviceData.HydraulicFANSpeedSetpoint.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.HydraulicFANSpeedSetpoint.DecimalPlaces = 0;

            device.DeviceData.HydraulicFANSpeedSetpoinOutput.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.HydraulicFANSpeedSetpoinOutput.DecimalPlaces = 0;

            device.DeviceData.HydraulicCPumpSpeed.Unit = GetUnit(UnitIndexes.UNIT02);
            device.DeviceData.HydraulicCPumpSpeed.DecimalPlaces = 0;

            device.DeviceData.HydraulicCPumpChargePressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.HydraulicCPumpChargePressure.DecimalPlaces = 1;

            device.DeviceData.HydraulicCPumpWorkPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.HydraulicCPumpWorkPressure.DecimalPlaces = 1;

            device.DeviceData.HydraulicCPumpSpeedSetpoint.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.HydraulicCPumpSpeedSetpoint.DecimalPlaces = 0;

            device.DeviceData.HydraulicCPumpSpeedSetpointOutput.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.HydraulicCPumpSpeedSetpointOutput.DecimalPlaces = 0;

            device.DeviceData.HydraulicValveBlockWorkPressure.Unit = GetUnit(UnitIndexes.UNIT03);
            device.DeviceData.HydraulicValveBlockWorkPressure.DecimalPlaces = 1;

            device.DeviceData.HydraulicOilTemperature.Unit = GetUnit(UnitIndexes.UNIT04);
            device.DeviceData.HydraulicOilTemperature.DecimalPlaces = 1;

            device.DeviceData.HydraulicOilQuality.Unit = GetUnit(UnitIndexes.UNIT01);
            device.DeviceData.HydraulicOilQuality.DecimalPlaces = 0;

            device.DeviceData.HydraulicTotalHoursOfOperation.Unit = GetUnit(UnitIndexes.UNIT28);
            device.DeviceData.HydraulicTotalHoursOfOperation.DecimalPlaces = 1;

        }

        private string GetUnit(UnitIndexes unitIndex)
        {
            // Two-step lookup: the slot's position gives a unit index from the device, and
            // MeasurementUnits turns that index and the language into text. A slot past the
            // array's length, or a null array, throws, and the exception ends the session through
            // the catch in StartAsync.
            return device.DeviceParams.MeasurementUnits.GetUnit(device.DeviceParams.ChannelsUnitIndexes[(int)unitIndex], device.DeviceSettings.Language);
        }

        #endregion

    }
}
