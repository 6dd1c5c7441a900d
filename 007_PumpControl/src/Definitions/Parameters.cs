/*
 * Defines a fixed catalog of string constants that name the pump unit's signals, set points,
 * commands and indicator lamps, grouped under section comments. Non-empty values come in two
 * shapes: dotted paths such as POWERTRAIN1.ENGINE_RPM, where the leading segment names a unit and
 * the rest names an item, and flat upper-case names such as ENGINE_HOURS. Because every member is
 * const, C# copies each value into the code that reads it at compile time. A changed value
 * therefore reaches a reader only once that code is rebuilt.
 */
namespace Definitions
{
    /// <summary>
    /// Internal limits the catalog to its own assembly. It holds only const fields, so members are
    /// read through the type name and an instance would carry no data.
    /// </summary>
    internal class Parameters
    {
        //Analog Broadcasting

        public const string GET_BROADCASTING_CONFIGURATION = "";
        public const string GET_BROADCASTING_STATUS = "";
        public const string GET_BROADCASTING_SENSORS = "";
        public const string GET_BROADCASTING_STATUSES = "";
        public const string LAST_SUCCESS_BROADCASTING_PACKAGE = "";

        //Command
        public const string ENGINE_DGB_MODE_SET_POINT = "ENGINE_DGB_MODE_SET_POINT";
        public const string START_BROADCAST_CONFIGURATION = "";
        public const string START = "START";
        /// <summary>
        /// The whole dotted text, including the POWERTRAIN1 prefix, is the value. Matching only the
        /// part after the dot would not equal this constant.
        /// </summary>
        public const string POWERTRAIN1_SOFTWARE_STOP_ENGINE = "POWERTRAIN1.SOFTWARE_STOP_ENGINE";
        /// <summary>
        /// The member is named INSTANT_NUETRAL, but its value holds the field IN_INSTANT_NEUTRAL
        /// under POWERTRAIN1. A search by value text must use the value's spelling, not the member
        /// name's.
        /// </summary>
        public const string INSTANT_NUETRAL = "POWERTRAIN1.IN_INSTANT_NEUTRAL";
        public const string START_BROADCAST = "";
        public const string STOP_BROADCAST = "";
        public const string SIGNAL_LED = "";
        public const string CONNECT_DEVICE = "";
        public const string E_KILL = "E_KILL";
        public const string POWERTRAIN1_PRESSURE_TRIPPED = "POWERTRAIN1.PRESSURE_TRIPPED";
        public const string SIG_LIGHT = "";
        public const string RESET_ALARMS = "";
        public const string ALARM = "";
        public const string SET_CONFIGURATION_CODE = "";
        public const string ENGINE_DGB_AUTO_ENABLED_SET_POINT = "ENGINE_DGB_AUTO_ENABLED_SET_POINT";
        public const string POWERTRAIN1_TRANS_LOCKUP_DISABLED = "POWERTRAIN1.TRANS_LOCKUP_DISABLED";
        public const string WRITE_CONFIGURATION_CODES = "";

        //DecodeResult 
        public const string DIRTY_OIL = "";


        //ENGINE VCU - MODULE 1
        public const string ENGINE_HOURS = "ENGINE_HOURS";
        public const string ENGINE_SPEED_SENSOR = "";
        public const string ENGINE_OIL_PRESS_SENS = "";
        public const string TRANS1_VH_TVH = "TRANS1.VH.TVH";
        public const string ENGINE_COOLANT_TEMP_SENS = "";
        public const string POWERTRAIN1_PUMP_TRACKER_PUMPING_TIME = "POWERTRAIN1.PUMP_TRACKER.PUMPING_TIME";
        /// <summary>
        /// Holds the same text as POWERTRAIN1_PUMP_TRACKER_PUMPING_TIME and
        /// POWERTRAIN1_PUMP_TRACKER_PUMPING_TIME3, so all three compare equal. Editing only one of
        /// them would make them differ.
        /// </summary>
        public const string POWERTRAIN1_PUMP_TRACKER_PRUMPING_TIME2 = "POWERTRAIN1.PUMP_TRACKER.PUMPING_TIME";
        public const string ENGINE_RPM_MEASURED = "";
        public const string CHK_ENG_LED = "CHK_ENG_LED";
        public const string POWERTRAIN1_ENGINE_RPM = "POWERTRAIN1.ENGINE_RPM";
        public const string POWERTRAIN1_ENGINE_SPEED_REQ_PERC = "POWERTRAIN1.ENGINE_SPEED_REQ_PERC";
        /// <summary>
        /// This value and POWERTRAIN1_ENGINE_RPM differ only by the _SET_POINT suffix. A StartsWith
        /// test on POWERTRAIN1.ENGINE_RPM would match both, so only a full comparison keeps them
        /// apart.
        /// </summary>
        public const string POWERTRAIN1_ENGINE_RPM_SET_POINT = "POWERTRAIN1.ENGINE_RPM_SET_POINT";
        public const string ENGINE_PERCENT_TORQUE = "ENGINE_PERCENT_TORQUE";
        public const string ENGINE1_EEC2_EPLACS = "ENGINE1.EEC2.EPLACS";
        public const string ENGINE_OIL_PRESSURE = "ENGINE_OIL_PRESSURE";
        public const string ENGINE1_ET1_EOT1 = "ENGINE1.ET1.EOT1";
        public const string POWERTRAIN1_ENGINE_TEMP = "POWERTRAIN1.ENGINE_TEMP";
        public const string ENGINE_BOOST_PRESS_MEASURED = "";
        public const string FUEL_RATE = "";
        /// <summary>
        /// The slash in EFL/P1 is a literal character of one segment, so splitting this value on
        /// dots gives ENGINE1, EFL/P1 and ECP.
        /// </summary>
        public const string ENGINE1_EFL_P1_ECP = "ENGINE1.EFL/P1.ECP";
        public const string ENGINE_TEMPERATURE = "ENGINE_TEMPERATURE";
        public const string ENGINE1_IC1_EIM1P = "ENGINE1.IC1.EIM1P";
        public const string ENGINE1_IC1_EIM1T = "ENGINE1.IC1.EIM1T";
        public const string ENGINE_BOOST_PRESSURE = "ENGINE_BOOST_PRESSURE";
        public const string ENGINE_BOOST_TEMP_DIRECT = "ENGINE_BOOST_TEMP_DIRECT";
        public const string ENGINE_FUEL_PRESSURE = "ENGINE_FUEL_PRESSURE";
        public const string FUEL_DELIVERY_PRESSURE = "";
        public const string ENGINE_OIL_PRESSURE_SENSOR = "";
        public const string ENGINE1_FUEL_RATE = "ENGINE.FUEL_RATE";
        public const string ENGINE1_LFC_ETFU = "ENGINE1.LFC.ETFU";
        public const string ENGINE_BOOST_PRESSURE_SENSOR = "";
        public const string DIRTY_POWER = "DIRTY_POWER";

        //Dual Gas
        public const string ENGINE_HOURS_ANALOG = "ENGINE_HOURS";
        public const string TEMP_PRESS = "";
        public const string ENGINE_DGB_GAS_SUBSTITUTION = "ENGINE_DGB_GAS_SUBSTITUTION";
        /// <summary>
        /// Told apart from ENGINE_DGB_GAS_SUBSTITUTION only by its full text, since both start with
        /// ENGINE_DGB_GAS_SUBST.
        /// </summary>
        public const string ENGINE_DGB_GAS_SUBST_SET_POINT = "ENGINE_DGB_GAS_SUBST_SET_POINT";




        public const string TORQUE_CONVERTER_TEMP_SENSOR = "";
        public const string TRANS_OUTPUT_PERCENT_TORQUE = "";
        public const string TRANS_OUTPUT_RPM = "";
        public const string FLYWHEEL_TORQUE = "";
        public const string TRANS_FAULT_LED = "TRANS_FAULT_LED";
        public const string TRANS_LUBE_PRESS_SENSOR = "TRANS_LUBE_PRESS_SENSOR";
        public const string TRANS_LUBE_TEMP_SENSOR = "TRANS_LUBE_TEMP_SENSOR";
        public const string TRANS_TORQUE_CONV_TEMP = "TRANS_TORQUE_CONV_TEMP";
        public const string VEHICLE_SPEED_SENSOR_INPUT = "";
        public const string FAMILIAR_LOADS = "";
        public const string POWERTRAIN1_TRANS_OUTPUT_RPM = "POWERTRAIN1.TRANS_OUTPUT_RPM";
        public const string EXHAUST_TEMPERATURE_LEFT_SIDE = "";
        public const string POWERTRAIN1_TRANS_REQUESTED_GEAR = "POWERTRAIN1.TRANS_REQUESTED_GEAR";
        /// <summary>
        /// Shares the POWERTRAIN1.TRANS_ prefix with TRANS_REQUESTED_GEAR above it. Only the word
        /// after that prefix separates the current gear from the requested one.
        /// </summary>
        public const string POWERTRAIN1_TRANS_CURRENT_GEAR = "POWERTRAIN1.TRANS_CURRENT_GEAR";
        public const string IN_LOCKUP = "IN_LOCKUP";
        public const string LOCKUP_LED = "LOCKUP_LED";
        /// <summary>
        /// IN_LOCKUP and LOCKUP_LED above are flat names, while this lockup state is dotted under
        /// POWERTRAIN1. The three values share no common prefix.
        /// </summary>
        public const string POWERTRAIN1_TRANS_TORQUE_CONVERTER_LOCKUP_STATE = "POWERTRAIN1.TRANS_TORQUE_CONVERTER_LOCKUP_STATE";
        public const string EXHAUST_TEMPERATURE_RIGHT_SIDE = "";
        public const string PUMP_DRIVE_SPEED_SENSOR = "";
        public const string NUMBER_OF_PRESSURE_CHANGES_PER_REVOLUTION = "";
        public const string VCU = "";
        /// <summary>
        /// Has the same text as TRANS1_VH_TVH in the engine section, so either member gives one
        /// value.
        /// </summary>
        public const string TRANS1_VH_TVH2 = "TRANS1.VH.TVH";

        //Pump
        public const string PE_FAULT_LED = "PE_FAULT_LED";
        public const string PUMP_LUBE_PRESS_SENSOR = "PUMP_LUBE_PRESS_SENSOR";
        public const string PUMP_LUBE_TEMP_SENSOR = "PUMP_LUBE_TEMP_SENSOR";
        public const string SUCTION_PRESSURE_PUMP = "";
        public const string SUCTION_PRESSURE_ENGINE = "";
        public const string SUCTION_PRESSURE_PUMP_BYTE = "";
        public const string SUCTION_PRESSURE_PUMP_SENSOR = "";
        public const string SUCTION_PRESSURE_SENSOR = "SUCTION_PRESSURE_SENSOR";
        public const string AUXILIARY_DISCHARGE_PRESSURE = "";
        public const string POWERTRAIN1_PUMP_RPM = "POWERTRAIN1.PUMP_RPM";
        public const string POWERTRAIN1_PUMP_FLOW_RATE = "POWERTRAIN1.PUMP_FLOW_RATE";
        public const string POWERTRAIN1_PUMP_FLOW_TOTAL = "POWERTRAIN1.PUMP_FLOW_TOTAL";
        public const string DISCHARGE_PRESS_SENSOR = "DISCHARGE_PRESS_SENSOR";
        /// <summary>
        /// Has the same text as DISCHARGE_PRESS_SENSOR, so the two members are equal and
        /// interchangeable wherever values are compared.
        /// </summary>
        public const string DISCHARGE_PRESS_SENSOR2 = "DISCHARGE_PRESS_SENSOR";
        public const string DISCHARGE_TEMPERATURE_LEFT_SIDE = "";
        /// <summary>
        /// POWERTRAIN1_PRESSURE_TRIPPED in the command group and this entry both begin with
        /// POWERTRAIN1.PRESSURE_TRIP. That shared prefix is enough to tell them from other entries
        /// but not from each other.
        /// </summary>
        public const string POWERTRAIN1_PRESSURE_TRIP_SET_POINT = "POWERTRAIN1.PRESSURE_TRIP_SET_POINT";
        public const string POWERTRAIN1_PUMP_HHP = "POWERTRAIN1.PUMP_HHP";
        public const string DISCHARGE_TEMPERATURE_RIGHT_SIDE = "";
        public const string PCU02_ADVANCED_DATA_SERVICE = "";


        //Automation
        public const string POWERTRAIN1_PUMP_TRACKER_PUMPING_TIME3 = "POWERTRAIN1.PUMP_TRACKER.PUMPING_TIME";
        public const string EnrouteTest = "";
        public const string POWERTRAIN1_FAN_OUTPUT_PERC_REQ = "POWERTRAIN1.FAN_OUTPUT_PERC_REQ";
        public const string ESP = "";
        public const string StationaryMode = "";

        /// <summary>
        /// A flat name, unlike the dotted POWERTRAIN1_FAN_OUTPUT_PERC_REQ a few entries above it,
        /// so code reading both cannot assume a dot is present.
        /// </summary>
        public const string VOLTAGE_FAN_CONTROL = "VOLTAGE_FAN_CONTROL";
        public const string VehicleSpeedSensor_S = "";
        public const string VehicleMoving = "";
        public const string IndependentPump = "";
        public const string DualGas = "";
        public const string BroadcastCoolingSystem = "";
        public const string TurnOffSignalLight = "";
        public const string PCU_MAIN_MODULE = "";


    }
}
