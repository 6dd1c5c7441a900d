/*
 * Second register address map with the same field names as ImpactLite but a layout on round block
 * starts: control from 0, then 100, 200, 300, 400, units at 500, diagnostics at 600, DM1 at 700,
 * info blocks from 800 to 1200 and config at 1300. Each block is a start address plus a length in
 * registers, and a field's index in a block read is its address minus the start. The engine,
 * transmission, pump and hydraulic conditions sit on their block starts, each with a companion
 * BYTE_NUMBER constant. The rating figures live in one config block rather than in the info
 * blocks. Only compile-time constants, no state.
 */
namespace PumpControl.Comm.SolnoNor;

public static class ImpactPro
{
    // Control
    public const ushort CONTROL_DATA_START_REG_ADDRESS = 0;
    /// <summary>
    /// The control block spans 0 to 69, ending on the second register of WORKHOURS_RESERVE at 68.
    /// Compared with ImpactLite, the ITR fields sit one lower (13 instead of 14), and the work-hour
    /// counters move from 22 to 50.
    /// </summary>
    public const ushort CONTROL_DATA_REG_LENGTH = 70;
    public const ushort GEAR_CONTROL_MAX = 6;
    public const ushort ITR_MODE = 13;
    public const ushort ITR_COUNTDOWN_TO_START_STOP = 14;
    public const ushort ITR_BATTERY_VOLTAGE_SYSTEM = 15;
    public const ushort ITR_BATTERY_VOLTAGE_STARTER = 17;
    public const ushort ITR_CONDITIONS_STOP = 19;
    public const ushort ITR_CONTITIONS_START = 20;
    /// <summary>
    /// The PP fields at 21 to 23 are single registers. Registers 24 to 29 have no name before the
    /// external sensors, which step by two from 30 to 36.
    /// </summary>
    public const ushort PP_VALUE = 21;
    public const ushort PP_ANSWER_MPC = 22;
    public const ushort PP_ANSWER_HPPU = 23;
    public const ushort EXTERNAL_SENSOR_1 = 30;
    public const ushort EXTERNAL_SENSOR_2 = 32;
    public const ushort EXTERNAL_SENSOR_3 = 34;
    public const ushort EXTERNAL_SENSOR_4 = 36;
    /// <summary>
    /// Registers 38 to 49 carry no constant. The ten work-hour counters then run in pairs from 50
    /// to 69.
    /// </summary>
    public const ushort WORKHOURS_IGNITION = 50;
    public const ushort WORKHOURS_ENGINE_RUNNING = 52;
    public const ushort WORKHOURS_ENGINE_IDLE = 54;
    public const ushort WORKHOURS_ENGINE_ITR = 56;
    public const ushort WORKHOURS_TRANSMISSION_RUNNING = 58;
    public const ushort WORKHOURS_TRANSMISSION_IN_GEAR = 60;
    public const ushort WORKHOURS_PUMP_RUNNING = 62;
    public const ushort WORKHOURS_PUMP_PE_RUNNING = 64;
    public const ushort WORKHOURS_PUMP_FE_RUNNING = 66;
    public const ushort WORKHOURS_RESERVE = 68;

    // Engine
    public const ushort ENGINE_DATA_START_REG_ADDRESS = 100;
    /// <summary>
    /// The engine block spans 100 to 161. ENGINE_CONDITION is the block start itself (index 0),
    /// unlike ImpactLite, where the condition is start plus one.
    /// </summary>
    public const ushort ENGINE_DATA_REG_LENGTH = 62;
    public const ushort ENGINE_CONDITION = 100;
    /// <summary>
    /// Every BYTE_NUMBER constant in this map is 0, and none has a counterpart in ImpactLite.
    /// </summary>
    public const ushort ENGINE_CONDITION_BYTE_NUMBER = 0;
    /// <summary>
    /// Paired fields start on odd addresses here (101, 103 and so on) because the single condition
    /// register takes 100.
    /// </summary>
    public const ushort ENGINE_SPEED = 101;
    public const ushort ENGINE_SPEED_SETPOINT = 103;
    public const ushort ENGINE_SPEED_SETPOINT_RPM = 105;
    public const ushort ENGINE_SPEED_SETPOINT_OUTPUT = 107;
    public const ushort ENGINE_TORQUE = 109;
    public const ushort ENGINE_LOAD = 111;
    public const ushort ENGINE_OIL_PRESSURE = 113;
    public const ushort ENGINE_OIL_TEMPERATURE = 115;
    public const ushort ENGINE_OIL_QUALITY = 117;
    public const ushort ENGINE_CRANKCASE_PRESSURE = 119;
    public const ushort ENGINE_COOLANT_PRESSURE = 121;
    public const ushort ENGINE_COOLANT_TEMPERATURE = 123;
    public const ushort ENGINE_INTERCOOLER_PRESSURE = 125;
    public const ushort ENGINE_INTERCOOLER_TEMPERATURE = 127;
    public const ushort ENGINE_CHARGE_AIR_PRESSURE = 129;
    public const ushort ENGINE_CHARGE_AIR_TEMPERATURE = 131;
    public const ushort ENGINE_FUEL_PRESSURE = 133;
    public const ushort ENGINE_FUEL_TEMPERATURE = 135;
    public const ushort ENGINE_FUEL_LEVEL = 137;
    public const ushort ENGINE_FUEL_RATE = 139;
    public const ushort ENGINE_TOTAL_FUEL_USED = 141;
    public const ushort ENGINE_BATTERY_VOLTAGE = 143;
    public const ushort ENGINE_TOTAL_HOURS_OF_OPERATION = 145;
    public const ushort ENGINE_DEF_LEVEL = 147;
    /// <summary>
    /// ENGINE_SCR_SYSTEM_STATE at 149 steps by one to 150, so it is a single register. Here it
    /// comes after DEF level and battery voltage, whereas ImpactLite places it before them.
    /// </summary>
    public const ushort ENGINE_SCR_SYSTEM_STATE = 149;
    public const ushort ENGINE_ACTUAL_SUBSTITUTION_RATE = 150;
    public const ushort ENGINE_SETPOINT_SUBSTITUTION_RATE = 152;
    /// <summary>
    /// Knock level at 154 fills 154 and 155. Registers 156 to 161 lie inside the engine block
    /// length but have no constant.
    /// </summary>
    public const ushort ENGINE_CYLINDER_KNOCK_LEVEL = 154;

    // Transmission
    public const ushort TRANSMISSION_DATA_START_REG_ADDRESS = 200;
    /// <summary>
    /// The transmission block spans 200 to 222. As in the engine block, the condition sits at the
    /// start and paired values begin on odd addresses.
    /// </summary>
    public const ushort TRANSMISSION_DATA_REG_LENGTH = 23;
    public const ushort TRANSMISSION_CONDITION = 200;
    public const ushort TRANSMISSION_CONDITION_BYTE_NUMBER = 0;
    public const ushort TRANSMISSION_OIL_PRESSURE = 201;
    public const ushort TRANSMISSION_OIL_TEMPERATURE = 203;
    public const ushort TRANSMISSION_OIL_TEMPERATURE_TORQUE_CONVERTER = 205;
    public const ushort TRANSMISSION_OIL_QUALITY = 207;
    public const ushort TRANSMISSION_INPUT_SPEED = 209;
    public const ushort TRANSMISSION_OUTPUT_SPEED = 211;
    public const ushort TRANSMISSION_RATIO = 213;
    /// <summary>
    /// The gear fields and lockup from 215 to 220 step by one, and total hours at 221 takes the
    /// final two registers, 221 and 222. This map has no shaft-twist or oil-level constants, which
    /// ImpactLite places at 132 to 136.
    /// </summary>
    public const ushort TRANSMISSION_REQUESTED_GEAR = 215;
    public const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK = 216;
    public const ushort TRANSMISSION_CUURENT_GEAR_FEEDBACK_SET = 217;
    public const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK_ACTUAL = 218;
    public const ushort TRANSMISSION_REQUESTED_GEAR_OUTPUT = 219;
    public const ushort TRANSMISSION_LOCKUP = 220;
    public const ushort TRANSMISSION_TOTAL_HOURS_OF_OPERATION = 221;

    // Pump
    public const ushort PUMP_DATA_START_REG_ADDRESS = 300;
    /// <summary>
    /// The pump block spans 300 to 338, ending on PUMP_FLUID_TEMPERATURE at 337 and 338.
    /// </summary>
    public const ushort PUMP_DATA_REG_LENGTH = 39;
    public const ushort PUMP_CONDITION = 300;
    public const ushort PUMP_CONDITION_BYTE_NUMBER = 0;
    public const ushort PUMP_PE_LUBE_OIL_PRESSURE = 301;
    public const ushort PUMP_PE_LUBE_OIL_TEMPERATURE = 303;
    /// <summary>
    /// Lube oil quality follows PE oil temperature directly, and gearbox pressure moves to the end
    /// as PUMP_PE_GEARBOX_PRESSURE (335). This map has no suction temperature constant.
    /// </summary>
    public const ushort PUMP_LUBE_OIL_QUALITY = 305;
    public const ushort PUMP_FE_LUBE_OIL_PRESSURE = 307;
    public const ushort PUMP_FE_LUBE_OIL_TEMPERATURE = 309;
    public const ushort PUMP_SUCTION_PRESSURE = 311;
    public const ushort PUMP_SPEED = 313;
    public const ushort PUMP_RATE = 315;
    public const ushort PUMP_TOTAL = 317;
    public const ushort PUMP_DISCHARGE_PRESSURE = 319;
    public const ushort PUMP_DISCHARGE_PRESSURE_PRIMARY = 321;
    public const ushort PUMP_DISCHARGE_PRESSURE_BACKUP = 323;
    public const ushort PUMP_HYDRAULIC_HORSE_POWER = 325;
    /// <summary>
    /// Unlike in ImpactLite, declaration order matches address order in this block: overpressure
    /// 327, total hours 329, rod load 331, percent 333, gearbox 335, fluid temperature 337.
    /// </summary>
    public const ushort PUMP_OVERPRESSURE_SETPOINT = 327;
    public const ushort PUMP_TOTAL_HOURS_OF_OPERATION = 329;
    public const ushort PUMP_ROD_LOAD = 331;
    public const ushort PUMP_ROD_LOAD_PERCENT = 333;
    public const ushort PUMP_PE_GEARBOX_PRESSURE = 335;
    public const ushort PUMP_FLUID_TEMPERATURE = 337;

    // Hydraulic Pack
    public const ushort HYDRAULIC_DATA_START_REG_ADDRESS = 400;
    /// <summary>
    /// The hydraulic block spans 400 to 432. The mode fields at 401, 412, 413 and 414 are single
    /// registers, so paired values start on even addresses after 401 but on odd ones after 414.
    /// </summary>
    public const ushort HYDRAULIC_DATA_REG_LENGTH = 33;
    public const ushort HYDRAULIC_CONDITION = 400;
    public const ushort HYDRAULIC_CONDITION_BYTE_NUMBER = 0;
    public const ushort HYDRAULIC_FAN_MODE = 401;
    public const ushort HYDRAULIC_FAN_SPEED = 402;
    public const ushort HYDRAULIC_FAN_CHARGE_PRESSURE = 404;
    public const ushort HYDRAULIC_FAN_WORK_PRESSURE = 406;
    public const ushort HYDRAULIC_FAN_SPEED_SETPOINT = 408;
    public const ushort HYDRAULIC_FAN_SPEED_SETPOINT_OUTPUT = 410;
    public const ushort HYDRAULIC_ADDITIONAL_FAN1_MODE = 412;
    public const ushort HYDRAULIC_ADDITIONAL_FAN2_MODE = 413;
    public const ushort HYDRAULIC_C_PUMP_MODE = 414;
    public const ushort HYDRAULIC_C_PUMP_SPEED = 415;
    public const ushort HYDRAULIC_C_PUMP_CHARGE_PRESSURE = 417;
    public const ushort HYDRAULIC_C_PUMP_WORK_PRESSURE = 419;
    public const ushort HYDRAULIC_C_PUMP_SPEED_SETPOINT = 421;
    public const ushort HYDRAULIC_C_PUMP_SPEED_SETPOINT_OUTPUT = 423;
    public const ushort HYDRAULIC_VALVE_BLOCK_WORK_PRESSURE = 425;
    public const ushort HYDRAULIC_OIL_TEMPERATURE = 427;
    public const ushort HYDRAULIC_OIL_QUALITY = 429;
    /// <summary>
    /// Total hours at 431 occupy 431 and 432, the last two registers of the block.
    /// </summary>
    public const ushort HYDRAULIC_TOTAL_HOURS_OF_OPERATION = 431;

    // Units
    public const ushort UNITS_DATA_START_REG_ADDRESS = 500;
    /// <summary>
    /// The units block spans 500 to 531, and this class defines no field constants inside it.
    /// </summary>
    public const ushort UNITS_DATA_REG_LENGTH = 32;

    // Diag
    public const ushort DIAG_DATA_START_REG_ADDRESS = 600;
    /// <summary>
    /// The diagnostic block spans 600 to 659. The six primary message groups are eight registers
    /// apart (600 to 640), while the six second groups are two apart (648 to 658), so
    /// SYSTEM_MESSAGES_2 ends the block at 659. ImpactLite spaces all twelve ten apart.
    /// </summary>
    public const ushort DIAG_DATA_REG_LENGTH = 60;
    public const ushort ENGINE_MESSAGES = 600;
    public const ushort TRANSMISSION_MESSAGES = 608;
    public const ushort PUMP_MESSAGES = 616;
    public const ushort HYDRAULIC_MESSAGES = 624;
    public const ushort INTERFACE_MESSAGES = 632;
    public const ushort SYSTEM_MESSAGES = 640;
    public const ushort ENGINE_MESSAGES_2 = 648;
    public const ushort TRANSMISSION_MESSAGES_2 = 650;
    public const ushort PUMP_MESSAGES_2 = 652;
    public const ushort HYDRAULIC_MESSAGES_2 = 654;
    public const ushort INTERFACE_MESSAGES_2 = 656;
    public const ushort SYSTEM_MESSAGES_2 = 658;
    public const ushort DIAG_DM1_DATA_START_REG_ADDRESS = 700;
    /// <summary>
    /// The DM1 block spans 700 to 795, split into four 24-register groups at 700, 724, 748 and 772;
    /// 772 + 24 = 796 is one past the end.
    /// </summary>
    public const ushort DIAG_DM1_DATA_REG_LENGTH = 96;
    public const ushort ENGINE_DM1 = 700;
    public const ushort TRANSMISSION_DM1 = 724;
    public const ushort PUMP_DM1 = 748;
    public const ushort HYDRAULIC_DM1 = 772;

    // Info 1
    public const ushort INFO1_DATA_START_REG_ADDRESS = 800;
    /// <summary>
    /// Each info block is 100 registers long, starting on a multiple of 100 from 800. The model or
    /// name sits at the start, and the serial or production number sits 50 registers later, where
    /// ImpactLite spaces these pairs 16 apart.
    /// </summary>
    public const ushort INFO1_DATA_REG_LENGTH = 100;
    public const ushort DEVICE_NAME = 800;
    public const ushort DEVICE_PRODUCTION_NUMBER = 850;

    // Info 2
    public const ushort INFO2_DATA_START_REG_ADDRESS = 900;
    public const ushort INFO2_DATA_REG_LENGTH = 100;
    public const ushort ENGINE_MODEL = 900;
    public const ushort ENGINE_SERIAL_NUMBER = 950;

    // Info 3
    public const ushort INFO3_DATA_START_REG_ADDRESS = 1000;
    public const ushort INFO3_DATA_REG_LENGTH = 100;
    public const ushort TRANSMISSION_MODEL = 1000;
    public const ushort TRANSMISSION_SERIAL_NUMBER = 1050;

    // Info 4
    public const ushort INFO4_DATA_START_REG_ADDRESS = 1100;
    public const ushort INFO4_DATA_REG_LENGTH = 100;
    public const ushort PUMP_MODEL = 1100;
    /// <summary>
    /// The pump has a single serial number here, where ImpactLite has separate PE and FE serial
    /// numbers.
    /// </summary>
    public const ushort PUMP_SERIAL_NUMBER = 1150;

    // Info 5
    public const ushort INFO5_DATA_START_REG_ADDRESS = 1200;
    public const ushort INFO5_DATA_REG_LENGTH = 100;
    public const ushort HYDRAULIC_MODEL = 1200;
    public const ushort HYDRAULIC_SERIAL_NUMBER = 1250;

    // Config Data
    public const ushort CONFIG_DATA_START_REG_ADDRESS = 1300;
    /// <summary>
    /// The config block spans 1300 to 1375 and gathers the RPM and power pairs, gear data and pump
    /// ratings that ImpactLite spreads across info 2, 3 and 4. Register 1300 itself has no
    /// constant, since LILL_RPM starts at 1301.
    /// </summary>
    public const ushort CONFIG_DATA_LENGTH = 76;
    public const ushort LILL_RPM = 1301;
    public const ushort LILL_POWER = 1302;
    public const ushort LIUL_RPM = 1303;
    public const ushort LIUL_POWER = 1304;
    public const ushort HILL_RPM = 1305;
    public const ushort HILL_POWER = 1306;
    public const ushort RSUL_RPM = 1307;
    public const ushort RSUL_POWER = 1308;
    public const ushort TOTAL_AUX_POWER = 1309;
    /// <summary>
    /// The span from GEAR_1_RATIO at 1310 up to efficiency at 1358 is 48 registers, the same as 614
    /// to 662 in ImpactLite. Each gear and efficiency field here is its ImpactLite address plus
    /// 696, so 616 becomes 1312.
    /// </summary>
    public const ushort GEAR_1_RATIO = 1310;
    public const ushort GEAR_1_LOCKUP_ENGAGE = 1312;
    public const ushort GEAR_1_LOCKUP_DISENGAGE = 1313;
    public const ushort TRANSMISSION_EFFICIENCY = 1358;
    /// <summary>
    /// PUMP_RATIO through NR_OF_PLUNGERS sit 647 above their ImpactLite addresses (712 becomes
    /// 1359). NR_OF_PLUNGERS takes one register here instead of two, so the fields after it sit 646
    /// above (720 becomes 1366).
    /// </summary>
    public const ushort PUMP_RATIO = 1359;
    public const ushort PLUNGER_STROKE = 1361;
    public const ushort PLUNGER_SIZE = 1363;
    public const ushort NR_OF_PLUNGERS = 1365;
    public const ushort PUMP_VOL_EFFICIENCY = 1366;
    public const ushort PUMP_MECH_EFFICIENCY = 1368;
    public const ushort PUMP_MAX_PRESSURE = 1370;
    public const ushort PUMP_BRAKE_HORSEPOWER = 1372;
    /// <summary>
    /// PUMP_MAX_RODLOAD at 1374 fills the last two registers of the config block, 1374 and 1375.
    /// </summary>
    public const ushort PUMP_MAX_RODLOAD = 1374;
}
