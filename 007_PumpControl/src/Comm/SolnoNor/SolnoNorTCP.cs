/*
 * Assigns a unit to the data points of the shared Device.DeviceData model, one SetUnit call per
 * point, grouped by engine setters, work hours, engine, turbine, gearbox, pump and hydraulics.
 * SetDataUnits first replaces the unitConverter field with a fresh UnitConverter and then makes
 * every SetUnit call in a fixed order. Most points receive the result of UnitForUnitSystem over a
 * list of unit strings taken from na.tf. A few get two direct strings or the result of A(128). No
 * device values are read here; the method only hands unit information to the points.
 */
using DeviceData;
using unitconverter;

namespace PumpControl.Comm.SolnoNor
{
    public partial class SolnoNorTCP : DeviceComm
    {
        #region Constants

        /// <summary>
        /// Private and parameterless, so code inside the class decides when it runs; each run
        /// creates a new converter and repeats exactly the same SetUnit calls with the same
        /// arguments.
        /// </summary>
        private void SetDataUnits()
        {


            // Replaces whatever converter the field held before, and is set ahead of every SetUnit
            // call below, so any helper below that reads unitConverter sees this new instance.
            unitConverter = new UnitConverter();


            /* Engine setters */
            Device.DeviceData.EngineSpeedControl.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // Uses the same list as the engine speed control above it: Ho() first and f() in the
            // other three slots. Lists where only the first entry differs from f() recur
            // throughout this method.
            Device.DeviceData.CPumpSpeedControl.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // This overpressure setpoint takes a four-entry list ending in LZ(), while
            // PumpOverpressureSetpoint further down takes a five-entry list with gq() in the
            // fourth slot, so the two can end up with different units; change both together if
            // they must match.
            Device.DeviceData.OverpressureSetPoint.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.LZ() }));
            // Both ITR battery voltages and EngineBatteryVoltage further down share the KF() list,
            // so editing one of them alone splits their units.
            Device.DeviceData.ITRBatteryVoltageSystem.SetUnit(UnitForUnitSystem(new string[] { na.tf.KF(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.ITRBatteryVoltageStarter.SetUnit(UnitForUnitSystem(new string[] { na.tf.KF(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // The four external sensors skip UnitForUnitSystem and pass U() twice straight to
            // SetUnit; NumberOfPlungers is the only other point set this way.
            Device.DeviceData.ExternalSensor1.SetUnit(na.tf.U(), na.tf.U());
            Device.DeviceData.ExternalSensor2.SetUnit(na.tf.U(), na.tf.U());
            Device.DeviceData.ExternalSensor3.SetUnit(na.tf.U(), na.tf.U());
            Device.DeviceData.ExternalSensor4.SetUnit(na.tf.U(), na.tf.U());


            /* ECU setters */
            Device.DeviceData.WorkhoursIgnition.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // Every work-hour counter in this block and the TotalHoursOfOperation points for
            // engine, transmission, pump and hydraulics get the identical four-entry Kf() list;
            // keep them in step if the hours unit changes.
            Device.DeviceData.WorkhoursEngineRunning.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursEngineIdle.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursEngineITR.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursTransmissionRunning.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursTransmissionInGear.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursPumpRunning.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursPumpPERunning.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursPumpFERunning.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.WorkhoursReserve.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));

            /* Engine - Control */
            Device.DeviceData.EngineData.LILL.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // The limit points LILL, LIUL, HILL and RSUL come in pairs: the plain point takes HO()
            // and its _Power twin takes Lz(). TotalAuxPower and later PumpData.BrakeHorsePower
            // share Lz().
            Device.DeviceData.EngineData.LILL_Power.SetUnit(UnitForUnitSystem(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineData.LIUL.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineData.LIUL_Power.SetUnit(UnitForUnitSystem(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineData.HILL.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineData.HILL_Power.SetUnit(UnitForUnitSystem(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineData.RSUL.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineData.RSUL_Power.SetUnit(UnitForUnitSystem(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineData.TotalAuxPower.SetUnit(UnitForUnitSystem(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // EngineSpeed and EngineSpeedSetpointRpm use HO(), while EngineSpeedSetpoint just
            // below uses Ho(), so the two setpoint points get lists that differ in their first
            // entry.
            Device.DeviceData.EngineSpeed.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineSpeedSetpoint.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineSpeedSetpointRpm.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineTorque.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineLoad.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // Pressure points like this one use a five-entry list with Ch() in every slot except
            // the third (CH()) and fourth (HP()). The pump discharge, max and overpressure
            // setpoint points later put gq() in the fourth slot instead.
            Device.DeviceData.EngineOilPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            // Temperature points share one five-entry list that differs only in the third slot,
            // HQ() instead of Hp(). The turbine, transmission, pump and hydraulic temperatures
            // reuse it unchanged.
            Device.DeviceData.EngineOilTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.EngineOilQuality.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineCrankasePressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.EngineCoolantPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.EngineCoolantTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.EngineIntercoolerPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.EngineIntercoolerTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.EngineChargeAirPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.EngineChargeAirTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.EngineFuelPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.EngineFuelTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.EngineFuelLevel.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // Fuel rate and total fuel used follow the same shape as the temperature list. Only
            // their third entry differs: LY() for the rate and lB() for the total.
            Device.DeviceData.EngineFuelRate.SetUnit(UnitForUnitSystem(new string[] { na.tf.lA(), na.tf.lA(), na.tf.LY(), na.tf.lA(), na.tf.lA() }));
            Device.DeviceData.EngineTotalFuelUsed.SetUnit(UnitForUnitSystem(new string[] { na.tf.la(), na.tf.la(), na.tf.lB(), na.tf.la(), na.tf.la() }));
            Device.DeviceData.EngineBatteryVoltage.SetUnit(UnitForUnitSystem(new string[] { na.tf.KF(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineTotalHoursOfOperation.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.EngineDefLevel.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f() }));

            /* Turbine */
            Device.DeviceData.TurbineIntakeTemperature1.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.TurbineIntakeTemperature2.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.TurbineIntakeTemperature3.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.TurbineIntakeTemperature4.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));

            /* Gearbox */
            for (int IdxGear = 0; IdxGear < Device.DeviceData.TransmissionData.GearsData.Length; IdxGear++)
            {
                // Each gear's ratio gets A(128), the same call used for TransmissionRatio and
                // PumpData.Ratio. The loop runs once per GearsData element, so every gear gets
                // identical units, an empty array sets none, and added gears need no edit here.
                Device.DeviceData.TransmissionData.GearsData[IdxGear].Ratio.SetUnit(A(128));
                Device.DeviceData.TransmissionData.GearsData[IdxGear].LockupEngage.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
                Device.DeviceData.TransmissionData.GearsData[IdxGear].LockupDisengage.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            }
            // From here the transmission lists carry five entries.
            // TransmissionTotalHoursOfOperation keeps the four-entry Kf() list shared by the other
            // hour counters.
            Device.DeviceData.TransmissionData.Efficiency.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.TransmissionOilPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.TransmissionOilTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.TransmissionOilTemperatureTorqueConverter.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.TransmissionOilQuality.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.TransmissionInputSpeed.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.TransmissionOutputSpeed.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.TransmissionRatio.SetUnit(A(128));
            Device.DeviceData.TransmissionTotalHoursOfOperation.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));

            /* Pump - Control */
            Device.DeviceData.PumpData.NumberOfPlungers.SetUnit(na.tf.U(), na.tf.U());
            // Plunger diameter and stroke share the lb() list, so both lengths are given the same
            // unit choice.
            Device.DeviceData.PumpData.PlungerDiameter.SetUnit(UnitForUnitSystem(new string[] { na.tf.lb(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpData.PlungerStroke.SetUnit(UnitForUnitSystem(new string[] { na.tf.lb(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpData.Ratio.SetUnit(A(128));
            // MaxPressure uses the same list as the discharge pressures and the overpressure
            // setpoint below, with gq() in the fourth slot. As a result, the limit and the
            // measured discharge values receive matching units.
            Device.DeviceData.PumpData.MaxPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            Device.DeviceData.PumpData.VolEfficiency.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpData.MechEfficiency.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpData.BrakeHorsePower.SetUnit(UnitForUnitSystem(new string[] { na.tf.Lz(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // MaxRodload and PumpRodLoad share the lC()/lc() list. PumpRodLoadPercent gets the
            // Ho() list instead, so the absolute and relative rod loads are set apart.
            Device.DeviceData.PumpData.MaxRodload.SetUnit(UnitForUnitSystem(new string[] { na.tf.lC(), na.tf.lC(), na.tf.lc(), na.tf.lC(), na.tf.lC() }));
            Device.DeviceData.PumpPELubeOilPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.PumpPELubeOilTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.PumpPELubeOilQuality.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpFEOilPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.PumpFEOilTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.PumpSuctionPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.PumpSpeed.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // Rate and total volume also follow the one-odd-slot pattern, with Cg() and KG() in
            // the third position.
            Device.DeviceData.PumpRate.SetUnit(UnitForUnitSystem(new string[] { na.tf.CG(), na.tf.CG(), na.tf.Cg(), na.tf.CG(), na.tf.CG() }));
            Device.DeviceData.PumpTotal.SetUnit(UnitForUnitSystem(new string[] { na.tf.KH(), na.tf.KH(), na.tf.KG(), na.tf.KH(), na.tf.KH() }));
            Device.DeviceData.PumpDischargePressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            Device.DeviceData.PumpDischargePressurePrimary.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            Device.DeviceData.PumpDischargePressureBackup.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            Device.DeviceData.PumpOverpressureSetpoint.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.gq(), na.tf.Ch() }));
            // Hydraulic horsepower takes Kg() in a four-entry list, unlike BrakeHorsePower and the
            // engine _Power points, which use Lz().
            Device.DeviceData.PumpHydraulicHorsePower.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kg(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpTotalHoursOfOperation.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpRodLoad.SetUnit(UnitForUnitSystem(new string[] { na.tf.lC(), na.tf.lC(), na.tf.lc(), na.tf.lC(), na.tf.lC() }));
            Device.DeviceData.PumpRodLoadPercent.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.PumpPEGearboxPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.PumpFluidTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));

            /* Hydraulics */
            Device.DeviceData.HydraulicFANSpeed.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // Fan and CPump charge and work pressures reuse the HP()-in-fourth-slot list of the
            // engine and lube oil pressures, not the gq() list of the pump discharge side.
            Device.DeviceData.HydraulicFANChargePressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.HydraulicFANWorkPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.HydraulicFANSpeedSetpoint.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // CPump speed uses HO(), while FANSpeed above uses Ho(), so the two hydraulic speeds
            // get lists with different first entries.
            Device.DeviceData.HydraulicCPumpSpeed.SetUnit(UnitForUnitSystem(new string[] { na.tf.HO(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.HydraulicCPumpChargePressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.HydraulicCPumpWorkPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.HydraulicCPumpSpeedSetpoint.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.HydraulicCPumpSpeedSetpointOutput.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            Device.DeviceData.HydraulicValveBlockWorkPressure.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ch(), na.tf.Ch(), na.tf.CH(), na.tf.HP(), na.tf.Ch() }));
            Device.DeviceData.HydraulicOilTemperature.SetUnit(UnitForUnitSystem(new string[] { na.tf.Hp(), na.tf.Hp(), na.tf.HQ(), na.tf.Hp(), na.tf.Hp() }));
            Device.DeviceData.HydraulicOilQuality.SetUnit(UnitForUnitSystem(new string[] { na.tf.Ho(), na.tf.f(), na.tf.f(), na.tf.f(), na.tf.f() }));
            // This is the last point set here, so a point added to DeviceData gets no SetUnit call
            // from this method unless a line is added for it.
            Device.DeviceData.HydraulicTotalHoursOfOperation.SetUnit(UnitForUnitSystem(new string[] { na.tf.Kf(), na.tf.f(), na.tf.f(), na.tf.f() }));

        }
        #endregion
    }
}
