using PumpControl.Comm.SolnoNor;
using PumpControl.Models;

namespace PumpControl.Comm.SolnoNor
{
    public static class ControlReg
    {
        //ALL Protocols
        public const ushort PROTOCOL_REG_ADDRESS = 0;
        public const ushort ACTIVATE_CONTROL_BIT = 0; //Same as watchdog
        public const ushort OVERPRESSURE_SHUTDOWN_MPC_BIT = 8; //No changes
        public const ushort OVERPRESSURE_SHUTDOWN_OPTA_BIT = 9; //No changes
        public const ushort MANUAL_LOCKUP_BIT = 10; //No changes
        public const ushort AUTORATE_THROTTLE_RAMP_BIT = 11; //No changes
        public const ushort DUAL_FUEL_ON_OFF_BIT = 12;
        public const ushort DUAL_FUEL_ACTICE_BIT = 13;
        public const ushort TRIGGER_DM11_BIT = 15;
        /*
        ENGINE SPEED STARTS HERE
         */
        public const ushort START_ENGINE_BIT = 0;
        public const ushort STOP_ENGINE_BIT = 1;
        public const ushort INSTANT_NEUTRAL_BIT = 2;
        public const ushort PRESSURE_TEST_BIT = 3;
        public const ushort CAL_HIGH_PRESSURE_BIT = 4;
        public const ushort RESET_TOTALIZER_BIT = 5;
        public const ushort ITR_TOGGLE_BIT = 6;
        public const ushort E_STOP_BIT = 7;
        public const ushort OVERPRESSURE_ACTIVE_BIT = 0;
        public const ushort C_PUMP_AVAILABLE_BIT = 1;
        public const ushort ITR_INSTALLED_BIT = 2;
        public const ushort ITR_ENABLED_BIT = 3;
        public const ushort MANUAL_LOCKUP_ENABLED_BIT = 4;
        public const ushort DUAL_FUEL_INSTALLED_BIT = 7;
        public const ushort PROTOCOL_REGISTER = 0;
        public const ushort STATUS_REGISTER = 1;
        public const ushort MODE_REGISTER = 2;
        public const ushort FUNCTIONS_REGISTER = 3;
        public const ushort FEEDBACK_REGISTER = 4;

        /*
        The registers start at 3 now, before they would've started a 5 and for 200 it would've been 9
        SPEED SETPOINT CONTROL -- Step number 2 --
        200: WHERE ENGINE SPEED SETPOINT
        5 = COMMUNICATION WATCHDOG REGISTER
        */
        private const ushort ENGINE_SPEED_SETPOINT_SELECT_REG = 5;
        private const ushort ENGINE_SPEED_SETPOINT_SELECT_REG_GOES = 7;
        private const ushort ENGINE_SPEED_SETPOINT_SELECT_REG_200 = 9;
        private const ushort ENGINE_SPEED_SETPOINT_SELECT_REG_GOES_200 = 11;
        /*
        200: WHERE THE SETPOINT ACTUALLY GETS WRITTEN
        7 = ENGINE ERRORS REGISTER
        */
        private const ushort WRITE_ENGINE_SPEED_SETPOINT_REG = 5;
        private const ushort WRITE_ENGINE_SPEED_SETPOINT_REG_GOES = 8;
        private const ushort WRITE_ENGINE_SPEED_SETPOINT_REG_200 = 10;
        private const ushort WRITE_ENGINE_SPEED_SETPOINT_REG_GOES_200 = 12;  //Dual Band
        /*
        KB registers:
           RW 0000 ---> Watchdog CommunicationControl
           R  0001, 1 ---> Status
           RW 0002, 2 ---> Mode
           RW 0003, 3 ---> Function
           R  0004, 4 ---> Feedback
           R  0005, 5 ---> Engine Governor Status
           RW 0006, 6 ---> Idle Speed Command
           R  0007, Engine Governor Fault
           RW 0008, 8 ---> C-Pump Speed Command
           R  0009, 9 ---> C-Pump Sensor Speed
           R  000A, 10 - > C-Pump Status
           RW 000B, 11 - > Overpressure Setpoint


           where 200 is possible, the KB Commands are only 16 bit.
        */
        public static ushort GearControl(Device device)
        {
            return GearControl((int)device.DeviceData.ProtocolNumber);
        }

        public static ushort GearControl(int protocol)
        {
            if (protocol < 1000)
                return 5; //5
            else
                return 5;
        }

        public static ushort EngineSpeedControl(Device device)
        {
            return EngineSpeedControl((int)device.DeviceData.ProtocolNumber);
        }

        public static ushort EngineSpeedControl(int protocol)
        {
            if (protocol < 1000)
                return 7; //7
            else
                return 8;//8
        }

        public static ushort CPumpSpeedControl(Device device)
        {
            return CPumpSpeedControl((int)device.DeviceData.ProtocolNumber);
        }

        public static ushort CPumpSpeedControl(int protocol)
        {
            if (protocol < 1000)
                return 9; //9
            else
                return 10;//10
        }

        public static ushort OverpressureSetpoint(Device device) 
        {
            return OverpressureSetpoint((int)device.DeviceData.ProtocolNumber);
        }

        public static ushort OverpressureSetpoint(int protocol) 
        { //Original numbers in order are 10 ->  11 -> 11 -> 12
            if (protocol < 1000)
                return 11;
            else
                return 12;
        }
    }
}
