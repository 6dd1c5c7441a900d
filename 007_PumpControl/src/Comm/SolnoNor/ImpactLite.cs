/*
 * Fixed table of register addresses for one device map, grouped into control, engine,
 * transmission, pump, hydraulic, diagnostic, DM1 and five info blocks, plus one global value. Each
 * block pairs a DATA_START_REG_ADDRESS constant with a DATA_REG_LENGTH constant, so the block
 * spans start to start plus length minus one. A field's index within a block read is its address
 * minus the block start. ImpactPro uses the same field names at mostly different addresses, so
 * values read with one map do not line up with the other's. The class holds only compile-time
 * ushort constants, with no state.
 */
namespace PumpControl.Comm.SolnoNor;

public static class ImpactLite
{
    // Control
    public const ushort CONTROL_DATA_START_REG_ADDRESS = 0;
    /// <summary>
    /// The control block covers registers 0 to 41 (0 + 42 − 1), ending on the second register of
    /// WORKHOURS_RESERVE at 40. Registers 0 to 13 lie inside it but have no named constant here.
    /// </summary>
    public const ushort CONTROL_DATA_REG_LENGTH = 42;
    public const ushort GEAR_CONTROL_MAX = 6;
    /// <summary>
    /// ITR_MODE and ITR_COUNTDOWN_TO_START_STOP sit at adjacent addresses 14 and 15, so each takes
    /// one register, while the two battery voltages that follow step by two.
    /// </summary>
    public const ushort ITR_MODE = 14;
    public const ushort ITR_COUNTDOWN_TO_START_STOP = 15;
    public const ushort ITR_BATTERY_VOLTAGE_SYSTEM = 16;
    public const ushort ITR_BATTERY_VOLTAGE_STARTER = 18;
    /// <summary>
    /// The two ITR conditions again take one register each (20, 21). From 22 on, the ten work-hour
    /// counters step by two, up to 40.
    /// </summary>
    public const ushort ITR_CONDITIONS_STOP = 20;
    public const ushort ITR_CONTITIONS_START = 21;
    public const ushort WORKHOURS_IGNITION = 22;
    public const ushort WORKHOURS_ENGINE_RUNNING = 24;
    public const ushort WORKHOURS_ENGINE_IDLE = 26;
    public const ushort WORKHOURS_ENGINE_ITR = 28;
    public const ushort WORKHOURS_TRANSMISSION_RUNNING = 30;
    public const ushort WORKHOURS_TRANSMISSION_IN_GEAR = 32;
    public const ushort WORKHOURS_PUMP_RUNNING = 34;
    public const ushort WORKHOURS_PUMP_PE_RUNNING = 36;
    public const ushort WORKHOURS_PUMP_FE_RUNNING = 38;
    public const ushort WORKHOURS_RESERVE = 40;

    // Engine
    public const ushort ENGINE_DATA_START_REG_ADDRESS = 50;
    /// <summary>
    /// The engine block spans 50 to 109. Its first register, 50, has no name, since
    /// ENGINE_CONDITION sits at 51.
    /// </summary>
    public const ushort ENGINE_DATA_REG_LENGTH = 60;
    public const ushort ENGINE_CONDITION = 51;
    public const ushort ENGINE_SPEED = 52;
    public const ushort ENGINE_SPEED_SETPOINT = 54;
    public const ushort ENGINE_SPEED_SETPOINT_RPM = 56;
    public const ushort ENGINE_SPEED_SETPOINT_OUTPUT = 58;
    public const ushort ENGINE_TORQUE = 60;
    public const ushort ENGINE_LOAD = 62;
    public const ushort ENGINE_OIL_PRESSURE = 64;
    public const ushort ENGINE_OIL_TEMPERATURE = 66;
    public const ushort ENGINE_OIL_QUALITY = 68;
    public const ushort ENGINE_CRANKCASE_PRESSURE = 70;
    public const ushort ENGINE_COOLANT_PRESSURE = 72;
    public const ushort ENGINE_COOLANT_TEMPERATURE = 74;
    public const ushort ENGINE_INTERCOOLER_PRESSURE = 76;
    public const ushort ENGINE_INTERCOOLER_TEMPERATURE = 78;
    public const ushort ENGINE_CHARGE_AIR_PRESSURE = 80;
    public const ushort ENGINE_CHARGE_AIR_TEMPERATURE = 82;
    public const ushort ENGINE_FUEL_PRESSURE = 84;
    public const ushort ENGINE_FUEL_TEMPERATURE = 86;
    public const ushort ENGINE_FUEL_LEVEL = 88;
    public const ushort ENGINE_FUEL_RATE = 90;
    public const ushort ENGINE_TOTAL_FUEL_USED = 92;
    public const ushort ENGINE_SCR_SYSTEM_STATE = 94;
    public const ushort ENGINE_BATTERY_VOLTAGE = 98;
    public const ushort ENGINE_TOTAL_HOURS_OF_OPERATION = 100;
    /// <summary>
    /// Declaration order is not address order here: ENGINE_DEF_LEVEL (96) falls between
    /// ENGINE_SCR_SYSTEM_STATE (94) and ENGINE_BATTERY_VOLTAGE (98). Sort by value, not by line,
    /// when laying out the block.
    /// </summary>
    public const ushort ENGINE_DEF_LEVEL = 96;
    public const ushort ENGINE_TURBINE_INTAKE_TEMPERATURE_1 = 102;
    public const ushort ENGINE_TURBINE_INTAKE_TEMPERATURE_2 = 104;
    public const ushort ENGINE_TURBINE_INTAKE_TEMPERATURE_3 = 106;
    /// <summary>
    /// The fourth turbine intake temperature at 108 takes 108 and 109, the last two registers of
    /// the engine block.
    /// </summary>
    public const ushort ENGINE_TURBINE_INTAKE_TEMPERATURE_4 = 108;

    // Transmission
    public const ushort TRANSMISSION_DATA_START_REG_ADDRESS = 110;
    /// <summary>
    /// The transmission block spans 110 to 139 and starts right after the engine block ends at 109,
    /// leaving no gap.
    /// </summary>
    public const ushort TRANSMISSION_DATA_REG_LENGTH = 30;
    public const ushort TRANSMISSION_CONDITION = 111;
    public const ushort TRANSMISSION_OIL_PRESSURE = 112;
    public const ushort TRANSMISSION_OIL_TEMPERATURE = 114;
    public const ushort TRANSMISSION_OIL_TEMPERATURE_TORQUE_CONVERTER = 116;
    public const ushort TRANSMISSION_OIL_QUALITY = 118;
    public const ushort TRANSMISSION_INPUT_SPEED = 120;
    public const ushort TRANSMISSION_OUTPUT_SPEED = 122;
    public const ushort TRANSMISSION_RATIO = 124;
    /// <summary>
    /// The gear fields from 126 to 130 and TRANSMISSION_LOCKUP at 131 step by one, so each is a
    /// single register, unlike the paired values before them.
    /// </summary>
    public const ushort TRANSMISSION_REQUESTED_GEAR = 126;
    public const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK = 127;
    public const ushort TRANSMISSION_CUURENT_GEAR_FEEDBACK_SET = 128;
    public const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK_ACTUAL = 129;
    public const ushort TRANSMISSION_REQUESTED_GEAR_OUTPUT = 130;
    public const ushort TRANSMISSION_LOCKUP = 131;
    public const ushort INTERMEDIATE_SHAFT_TWIST = 132;
    public const ushort OIL_LEVEL_1_MEASUREMENT_STATUS = 134;
    public const ushort OIL_LEVEL_1_MEASUREMENT_TIMER = 135;
    public const ushort OIL_LEVEL_COMPARED_TO_RECOMMENDED = 136;
    /// <summary>
    /// Total hours at 138 occupy 138 and 139, the last two registers of the transmission block.
    /// </summary>
    public const ushort TRANSMISSION_TOTAL_HOURS_OF_OPERATION = 138;

    // Pump
    public const ushort PUMP_DATA_START_REG_ADDRESS = 150;
    /// <summary>
    /// The pump block spans 150 to 189. Registers 140 to 149, between the transmission and pump
    /// blocks, belong to neither.
    /// </summary>
    public const ushort PUMP_DATA_REG_LENGTH = 40;
    public const ushort PUMP_CONDITION = 151;
    public const ushort PUMP_PE_LUBE_OIL_PRESSURE = 152;
    public const ushort PUMP_PE_LUBE_OIL_TEMPERATURE = 154;
    public const ushort PUMP_GEARBOX_PRESSURE = 156;
    public const ushort PUMP_LUBE_OIL_QUALITY = 158;
    public const ushort PUMP_FE_LUBE_OIL_PRESSURE = 160;
    public const ushort PUMP_FE_LUBE_OIL_TEMPERATURE = 162;
    public const ushort PUMP_SUCTION_PRESSURE = 164;
    public const ushort PUMP_SUCTION_TEMPERATURE = 166;
    public const ushort PUMP_SPEED = 168;
    public const ushort PUMP_RATE = 170;
    public const ushort PUMP_TOTAL = 172;
    public const ushort PUMP_DISCHARGE_PRESSURE = 174;
    public const ushort PUMP_DISCHARGE_PRESSURE_PRIMARY = 176;
    public const ushort PUMP_DISCHARGE_PRESSURE_BACKUP = 178;
    /// <summary>
    /// PUMP_HYDRAULIC_HORSE_POWER (182) is declared before PUMP_OVERPRESSURE_SETPOINT (180), and
    /// total hours (188) before the rod-load pair. By address, the block runs: backup pressure 178,
    /// overpressure 180, horsepower 182, rod load 184, percent 186, total hours 188.
    /// </summary>
    public const ushort PUMP_HYDRAULIC_HORSE_POWER = 182;
    public const ushort PUMP_OVERPRESSURE_SETPOINT = 180;
    public const ushort PUMP_TOTAL_HOURS_OF_OPERATION = 188;
    public const ushort PUMP_ROD_LOAD = 184;
    public const ushort PUMP_ROD_LOAD_PERCENT = 186;

    // Hydraulic Pack
    public const ushort HYDRAULIC_DATA_START_REG_ADDRESS = 200;
    /// <summary>
    /// The hydraulic block spans 200 to 223, ending on the second register of total hours at 222.
    /// </summary>
    public const ushort HYDRAULIC_DATA_REG_LENGTH = 24;
    public const ushort HYDRAULIC_CONDITION = 201;
    public const ushort HYDRAULIC_FAN_SPEED = 202;
    public const ushort HYDRAULIC_FAN_CHARGE_PRESSURE = 204;
    public const ushort HYDRAULIC_FAN_WORK_PRESSURE = 206;
    public const ushort HYDRAULIC_FAN_SPEED_SETPOINT = 208;
    public const ushort HYDRAULIC_C_PUMP_SPEED = 210;
    public const ushort HYDRAULIC_C_PUMP_CHARGE_PRESSURE = 212;
    public const ushort HYDRAULIC_C_PUMP_WORK_PRESSURE = 214;
    public const ushort HYDRAULIC_C_PUMP_SPEED_SETPOINT = 216;
    public const ushort HYDRAULIC_OIL_TEMPERATURE = 218;
    public const ushort HYDRAULIC_OIL_QUALITY = 220;
    public const ushort HYDRAULIC_TOTAL_HOURS_OF_OPERATION = 222;

    // Diag
    public const ushort DIAG_DATA_START_REG_ADDRESS = 300;
    /// <summary>
    /// The diagnostic block spans 300 to 419 and holds twelve message groups ten registers apart.
    /// By address, INTERFACE_MESSAGES (300) is the first and INTERFACE_MESSAGES_2 (360) the
    /// seventh, though both are declared after their siblings. SYSTEM_MESSAGES_2 at 410 ends the
    /// block.
    /// </summary>
    public const ushort DIAG_DATA_REG_LENGTH = 120;
    public const ushort ENGINE_MESSAGES = 310;
    public const ushort TRANSMISSION_MESSAGES = 320;
    public const ushort PUMP_MESSAGES = 330;
    public const ushort HYDRAULIC_MESSAGES = 340;
    public const ushort INTERFACE_MESSAGES = 300;
    public const ushort SYSTEM_MESSAGES = 350;
    public const ushort ENGINE_MESSAGES_2 = 370;
    public const ushort TRANSMISSION_MESSAGES_2 = 380;
    public const ushort PUMP_MESSAGES_2 = 390;
    public const ushort HYDRAULIC_MESSAGES_2 = 400;
    public const ushort INTERFACE_MESSAGES_2 = 360;
    public const ushort SYSTEM_MESSAGES_2 = 410;
    /// <summary>
    /// The DM1 block starts directly after the diagnostic block and spans 420 to 467. DM1_MESSAGE_1
    /// is its first register and the only one named.
    /// </summary>
    public const ushort DIAG_DM1_DATA_START_REG_ADDRESS = 420;
    public const ushort DIAG_DM1_DATA_REG_LENGTH = 48;
    public const ushort DM1_MESSAGE_1 = 420;

    // Info 1
    public const ushort INFO1_DATA_START_REG_ADDRESS = 500;
    /// <summary>
    /// Info 1 spans 500 to 532. DEVICE_NAME and DEVICE_PRODUCTION_NUMBER are 16 registers apart,
    /// and LICENSE_STATUS is the block's last register.
    /// </summary>
    public const ushort INFO1_DATA_REG_LENGTH = 33;
    public const ushort DEVICE_NAME = 500;
    public const ushort DEVICE_PRODUCTION_NUMBER = 516;
    public const ushort LICENSE_STATUS = 532;

    // Info 2
    public const ushort INFO2_DATA_START_REG_ADDRESS = 540;
    /// <summary>
    /// Info 2 spans 540 to 580. Model and serial number are again 16 apart, followed by four RPM
    /// and power pairs at one register each from 572, with TOTAL_AUX_POWER as the final register.
    /// </summary>
    public const ushort INFO2_DATA_REG_LENGTH = 41;
    public const ushort ENGINE_MODEL = 540;
    public const ushort ENGINE_SERIAL_NUMBER = 556;
    public const ushort LILL_RPM = 572;
    public const ushort LILL_POWER = 573;
    public const ushort LIUL_RPM = 574;
    public const ushort LIUL_POWER = 575;
    public const ushort HILL_RPM = 576;
    public const ushort HILL_POWER = 577;
    public const ushort RSUL_RPM = 578;
    public const ushort RSUL_POWER = 579;
    public const ushort TOTAL_AUX_POWER = 580;

    // Info 3
    public const ushort INFO3_DATA_START_REG_ADDRESS = 582;
    /// <summary>
    /// Info 3 spans 582 to 662. Only gear 1 has constants, so registers 618 to 661 fall inside the
    /// block unnamed, and TRANSMISSION_EFFICIENCY is the last register.
    /// </summary>
    public const ushort INFO3_DATA_REG_LENGTH = 81;
    public const ushort TRANSMISSION_MODEL = 582;
    public const ushort TRANSMISSION_SERIAL_NUMBER = 598;
    public const ushort GEAR_1_RATIO = 614;
    public const ushort GEAR_1_LOCKUP_ENGAGE = 616;
    public const ushort GEAR_1_LOCKUP_DISENGAGE = 617;
    public const ushort TRANSMISSION_EFFICIENCY = 662;

    // Info 4
    public const ushort INFO4_DATA_START_REG_ADDRESS = 664;
    /// <summary>
    /// Info 4 spans 664 to 729. The two serial numbers are 16 apart, and the pump figures from 712
    /// step by two, with PUMP_MAX_RODLOAD at 728 filling the last two registers.
    /// </summary>
    public const ushort INFO4_DATA_REG_LENGTH = 66;
    public const ushort PUMP_MODEL = 664;
    public const ushort PUMP_PE_SERIAL_NUMBER = 680;
    public const ushort PUMP_FE_SERIAL_NUMBER = 696;
    public const ushort PUMP_RATIO = 712;
    public const ushort PLUNGER_STROKE = 714;
    public const ushort PLUNGER_SIZE = 716;
    public const ushort NR_OF_PLUNGERS = 718;
    public const ushort PUMP_VOL_EFFICIENCY = 720;
    public const ushort PUMP_MECH_EFFICIENCY = 722;
    public const ushort PUMP_MAX_PRESSURE = 724;
    public const ushort PUMP_BRAKE_HORSEPOWER = 726;
    public const ushort PUMP_MAX_RODLOAD = 728;

    // Info 5
    public const ushort INFO5_DATA_START_REG_ADDRESS = 730;
    /// <summary>
    /// Info 5 spans 730 to 762, ending on HYDRAULIC_TOTAL_USED_POWER. UNIT_SYSTEM at 770 falls
    /// outside every block defined in this class, so no block span covers it.
    /// </summary>
    public const ushort INFO5_DATA_REG_LENGTH = 33;
    public const ushort HYDRAULIC_MODEL = 730;
    public const ushort HYDRAULIC_SERIAL_NUMBER = 746;
    public const ushort HYDRAULIC_TOTAL_USED_POWER = 762;

    // Global
    public const ushort UNIT_SYSTEM = 770;
}
