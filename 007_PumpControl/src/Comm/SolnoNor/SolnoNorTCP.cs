using DeviceData;
using unitconverter;

namespace PumpControl.Comm.SolnoNor
{
    public partial class SolnoNorTCP : DeviceComm
    {
        #region Constants

        private void SetDataUnits()
        {


            cam = new UnitConverter();


            /* Engine setters */
            bzy.DeviceData.EngineSpeedControl.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.CPumpSpeedControl.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.OverpressureSetPoint.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.LZ() }));
            bzy.DeviceData.ITRBatteryVoltageSystem.SetUnit(A(new string[] { na.tf.KF(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.ITRBatteryVoltageStarter.SetUnit(A(new string[] { na.tf.KF(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.ExternalSensor1.SetUnit(na.tf.U(), na.tf.U());
            bzy.DeviceData.ExternalSensor2.SetUnit(na.tf.U(), na.tf.U());
            bzy.DeviceData.ExternalSensor3.SetUnit(na.tf.U(), na.tf.U());
            bzy.DeviceData.ExternalSensor4.SetUnit(na.tf.U(), na.tf.U());


            /* ECU setters */
            bzy.DeviceData.WorkhoursIgnition.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursEngineRunning.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursEngineIdle.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursEngineITR.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursTransmissionRunning.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursTransmissionInGear.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursPumpRunning.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursPumpPERunning.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursPumpFERunning.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.WorkhoursReserve.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));

            /* Engine - Control */
            bzy.DeviceData.EngineData.LILL.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.LILL_Power.SetUnit(A(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.LIUL.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.LIUL_Power.SetUnit(A(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.HILL.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.HILL_Power.SetUnit(A(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.RSUL.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.RSUL_Power.SetUnit(A(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineData.TotalAuxPower.SetUnit(A(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineSpeed.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineSpeedSetpoint.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineSpeedSetpointRpm.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineTorque.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineLoad.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineOilPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.EngineOilTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.EngineOilQuality.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineCrankasePressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.EngineCoolantPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.EngineCoolantTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.EngineIntercoolerPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.EngineIntercoolerTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.EngineChargeAirPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.EngineChargeAirTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.EngineFuelPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.EngineFuelTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.EngineFuelLevel.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineFuelRate.SetUnit(A(new string[] { na.tf.lA(), na.tf.lA(), na.tf.LY(), na.tf.lA(), na.tf.lA() }));
            bzy.DeviceData.EngineTotalFuelUsed.SetUnit(A(new string[] { na.tf.la(), na.tf.la(), na.tf.lB(), na.tf.la(), na.tf.la() }));
            bzy.DeviceData.EngineBatteryVoltage.SetUnit(A(new string[] { na.tf.KF(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineTotalHoursOfOperation.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.EngineDefLevel.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));

            /* Turbine */
            bzy.DeviceData.TurbineIntakeTemperature1.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.TurbineIntakeTemperature2.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.TurbineIntakeTemperature3.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.TurbineIntakeTemperature4.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));

            /* Gearbox */
            for (int IdxGear = 0; IdxGear < bzy.DeviceData.TransmissionData.GearsData.Length; IdxGear++)
            {
                bzy.DeviceData.TransmissionData.GearsData[IdxGear].Ratio.SetUnit(A(128));
                bzy.DeviceData.TransmissionData.GearsData[IdxGear].LockupEngage.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
                bzy.DeviceData.TransmissionData.GearsData[IdxGear].LockupDisengage.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            }
            bzy.DeviceData.TransmissionData.Efficiency.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.TransmissionOilPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.TransmissionOilTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.TransmissionOilTemperatureTorqueConverter.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.TransmissionOilQuality.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.TransmissionInputSpeed.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.TransmissionOutputSpeed.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.TransmissionRatio.SetUnit(A(128));
            bzy.DeviceData.TransmissionTotalHoursOfOperation.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));

            /* Pump - Control */
            bzy.DeviceData.PumpData.NumberOfPlungers.SetUnit(na.tf.U(), na.tf.U());
            bzy.DeviceData.PumpData.PlungerDiameter.SetUnit(A(new string[] { na.tf.lb(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpData.PlungerStroke.SetUnit(A(new string[] { na.tf.lb(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpData.Ratio.SetUnit(A(128));
            bzy.DeviceData.PumpData.MaxPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            bzy.DeviceData.PumpData.VolEfficiency.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpData.MechEfficiency.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpData.BrakeHorsePower.SetUnit(A(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpData.MaxRodload.SetUnit(A(new string[] { na.tf.lC(), na.tf.lC(), na.tf.lc(), na.tf.lC(), na.tf.lC() }));
            bzy.DeviceData.PumpPELubeOilPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.PumpPELubeOilTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.PumpPELubeOilQuality.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpFEOilPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.PumpFEOilTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.PumpSuctionPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.PumpSpeed.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpRate.SetUnit(A(new string[] { na.tf.CG(), na.tf.CG(), na.tf.Cg(), na.tf.CG(), na.tf.CG() }));
            bzy.DeviceData.PumpTotal.SetUnit(A(new string[] { na.tf.KH(), na.tf.KH(), na.tf.KG(), na.tf.KH(), na.tf.KH() }));
            bzy.DeviceData.PumpDischargePressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            bzy.DeviceData.PumpDischargePressurePrimary.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            bzy.DeviceData.PumpDischargePressureBackup.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            bzy.DeviceData.PumpOverpressureSetpoint.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            bzy.DeviceData.PumpHydraulicHorsePower.SetUnit(A(new string[] { na.tf.Kg(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpTotalHoursOfOperation.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpRodLoad.SetUnit(A(new string[] { na.tf.lC(), na.tf.lC(), na.tf.lc(), na.tf.lC(), na.tf.lC() }));
            bzy.DeviceData.PumpRodLoadPercent.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.PumpPEGearboxPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.PumpFluidTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));

            /* Hydraulics */
            bzy.DeviceData.HydraulicFANSpeed.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.HydraulicFANChargePressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.HydraulicFANWorkPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.HydraulicFANSpeedSetpoint.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.HydraulicCPumpSpeed.SetUnit(A(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.HydraulicCPumpChargePressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.HydraulicCPumpWorkPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.HydraulicCPumpSpeedSetpoint.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.HydraulicCPumpSpeedSetpointOutput.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.HydraulicValveBlockWorkPressure.SetUnit(A(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            bzy.DeviceData.HydraulicOilTemperature.SetUnit(A(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            bzy.DeviceData.HydraulicOilQuality.SetUnit(A(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            bzy.DeviceData.HydraulicTotalHoursOfOperation.SetUnit(A(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));

        }
        #endregion
    }
}
