/*
 * Turns raw Modbus register blocks cached on Device.DeviceData into typed device fields. The
 * Update* methods read the configuration, diagnostic and DM1 blocks: model and serial texts,
 * engine, transmission and pump parameters, and per-source message lists. The Parse* methods read
 * the live control, engine, transmission, pump and hydraulic blocks. Each block is read through a
 * local copy of its raw array plus an offset equal to the first register address in that block, so
 * the code can pass absolute register numbers. ParseEngineData and ParseTransmissionData use ITR
 * and lockup-inhibit fields that ParseControlData writes, so they see the current cycle's values
 * only when ParseControlData runs first.
 */
using System;
using System.Collections.Generic;
using FluentModbus;
using NLog;
using PumpControl.Extensions;
using PumpControl.Models;
using static PumpControl.Models.DiagMessageModel;

namespace PumpControl.Comm.SolnoNor
{
    public partial class SolnoNorTCP : DeviceComm
    {
        /// <summary>
        /// Reads the engine identity and limit parameters from InfoRawDataArray2. IsValid is only
        /// ever set to true here; a failed check logs the missing fields but leaves any earlier
        /// true value in place.
        /// </summary>
        private void UpdateEngineData()
        {
            var engineTraits = Device.DeviceData.InfoRawDataArray2;
            // The offset is the block's first register, the same address the model text starts at,
            // so address 540 is the first entry of the block.
            ushort engineOffset = 540;
            // Model and serial texts are read with the same length, and their start addresses are
            // 16 registers apart (540 and 556).
            Device.DeviceData.EngineModel = engineTraits.GetTextImpactLite(540, engineOffset, 30);
            Device.DeviceData.EngineSerialNumber = engineTraits.GetTextImpactLite(556, engineOffset, 30);
            // The EngineData object is created once and then reused, so values from the previous
            // read stay until overwritten.
            Device.DeviceData.EngineData ??= new EngineData();
            // Lower and upper limits are paired with their power values in consecutive single
            // registers, from 572 through 579.
            Device.DeviceData.EngineData.LILL.Value = engineTraits.GetShort(572, engineOffset);
            Device.DeviceData.EngineData.LILL_Power.Value = engineTraits.GetShort(573, engineOffset);
            Device.DeviceData.EngineData.LIUL.Value = engineTraits.GetShort(574, engineOffset);
            Device.DeviceData.EngineData.LIUL_Power.Value = engineTraits.GetShort(575, engineOffset);
            Device.DeviceData.EngineData.HILL.Value = engineTraits.GetShort(576, engineOffset);
            Device.DeviceData.EngineData.HILL_Power.Value = engineTraits.GetShort(577, engineOffset);
            Device.DeviceData.EngineData.RSUL.Value = engineTraits.GetShort(578, engineOffset);
            Device.DeviceData.EngineData.RSUL_Power.Value = engineTraits.GetShort(579, engineOffset);
            // CheckIfValid reports, through missingFields, the fields that were not filled, and
            // those names are joined into the error line.
            if (!Device.DeviceData.EngineData.CheckIfValid(out var missingFields)) // Check if all fields got information
            {
                Logger.Error($"{Device.LogPrefix}Engine data inside Inverter is invalid: {string.Join(", ", missingFields)}");
            }
            else
            {
                Device.DeviceData.EngineData.IsValid = true;
            }
        }

        /// <summary>
        /// Reads the transmission identity, 12 gear records and the efficiency from
        /// InfoRawDataArray3, then validates them the same way UpdateEngineData does.
        /// </summary>
        private void UpdateTransmissionData()
        {
            var transmissionTraits = Device.DeviceData.InfoRawDataArray3;
            ushort transmissionOffset = 582;

            Device.DeviceData.TransmissionModel = transmissionTraits.GetTextImpactLite(582, transmissionOffset, 30);
            Device.DeviceData.TransmissionSerialNumber = transmissionTraits.GetTextImpactLite(598, transmissionOffset, 30);
            Device.DeviceData.TransmissionData ??= new TransmissionData();
            // The array is allocated only once, but the loop below puts a fresh GearData into
            // every slot on every call, so no gear values carry over between reads.
            Device.DeviceData.TransmissionData.GearsData ??= new TransmissionData.GearData[12];
            // Each gear takes 4 registers: a two-register ratio float followed by the engage and
            // disengage values. For i = 0 they are at 614-615, 616 and 617; for i = 11 they are at
            // 658-659, 660 and 661, which ends just before the efficiency at 662.
            for (var i = 0; i < Device.DeviceData.TransmissionData.GearsData.Length; i++)
            {
                Device.DeviceData.TransmissionData.GearsData[i] = new TransmissionData.GearData();
                // The ratio goes through GetFloatRegister, which uses Helper with the false flag,
                // not the extension GetFloat with true that the live parsers use.
                Device.DeviceData.TransmissionData.GearsData[i].Ratio.Value = GetFloatRegister(transmissionTraits, (ushort)(614 + i * 4), transmissionOffset);
                Device.DeviceData.TransmissionData.GearsData[i].LockupEngage.Value = transmissionTraits.GetUshort((ushort)(616 + i * 4), transmissionOffset);
                Device.DeviceData.TransmissionData.GearsData[i].LockupDisengage.Value = transmissionTraits.GetUshort((ushort)(617 + i * 4), transmissionOffset);
            }

            Device.DeviceData.TransmissionData.Efficiency.Value = transmissionTraits.GetShort(662, transmissionOffset);

            if (!Device.DeviceData.TransmissionData.CheckIfValid(out var missingFields)) // Check if all fields got information
            {
                Logger.Error($"{Device.LogPrefix}Transmission data inside Inverter is invalid: {string.Join(", ", missingFields)}");
            }
            else
            {
                Device.DeviceData.TransmissionData.IsValid = true;
            }
        }

        /// <summary>
        /// Reads the pump identity and nine pump parameters from InfoRawDataArray4 and marks
        /// PumpData valid only when every field got a value.
        /// </summary>
        private void UpdatePumpData()
        {
            var pumpTraits = Device.DeviceData.InfoRawDataArray4;
            ushort pumpOffset = 664;
            Device.DeviceData.PumpModel = pumpTraits.GetTextImpactLite(664, pumpOffset, 30);
            // The serial number is built from two text fields, at 680 and 696, joined with a
            // hyphen. Even when both are empty, the result is still "-".
            Device.DeviceData.PumpSerialNumber = $"{pumpTraits.GetTextImpactLite(680, pumpOffset, 30)}-{pumpTraits.GetTextImpactLite(696, pumpOffset, 30)}";
            Device.DeviceData.PumpData ??= new PumpData();
            // The floats take two registers each at even addresses from 712 to 728. The plunger
            // count is the only single-register value, at 718.
            Device.DeviceData.PumpData.Ratio.Value = GetFloatRegister(pumpTraits, 712, pumpOffset);
            Device.DeviceData.PumpData.PlungerStroke.Value = GetFloatRegister(pumpTraits, 714, pumpOffset);
            Device.DeviceData.PumpData.PlungerDiameter.Value = GetFloatRegister(pumpTraits, 716, pumpOffset);
            Device.DeviceData.PumpData.NumberOfPlungers.Value = pumpTraits.GetShort(718, pumpOffset);
            Device.DeviceData.PumpData.VolEfficiency.Value = GetFloatRegister(pumpTraits, 720, pumpOffset);
            Device.DeviceData.PumpData.MechEfficiency.Value = GetFloatRegister(pumpTraits, 722, pumpOffset);
            Device.DeviceData.PumpData.MaxPressure.Value = GetFloatRegister(pumpTraits, 724, pumpOffset);
            Device.DeviceData.PumpData.BrakeHorsePower.Value = GetFloatRegister(pumpTraits, 726, pumpOffset);
            Device.DeviceData.PumpData.MaxRodload.Value = GetFloatRegister(pumpTraits, 728, pumpOffset);
            if (!Device.DeviceData.PumpData.CheckIfValid(out var missingFields)) // Check if all fields got information
            {
                Logger.Error($"{Device.LogPrefix}Pump data inside Inverter is invalid: {string.Join(", ", missingFields)}");
            }
            else
            {
                Device.DeviceData.PumpData.IsValid = true;
            }
        }

        /// <summary>
        /// Only the model and serial text are read for the hydraulic unit; there is no parameter
        /// object or validity check, unlike the other Update methods.
        /// </summary>
        private void UpdateHydraulicData()
        {
            var hydraulicTraits = Device.DeviceData.InfoRawDataArray5;
            ushort hydraulicOffset = 730;

            Device.DeviceData.HydraulicModel = hydraulicTraits.GetTextImpactLite(730, hydraulicOffset, 30);
            Device.DeviceData.HydraulicSerialNumber = hydraulicTraits.GetTextImpactLite(746, hydraulicOffset, 30);
        }

        /// <summary>
        /// Rebuilds the diagnostic message list for each of six sources from DiagRawDataArray1, but
        /// only for a source whose register snapshot changed since the last call.
        /// </summary>
        private void UpdateErrorData()
        {
            var errorTraits = Device.DeviceData.DiagRawDataArray1;
            ushort errorOffset = 300;
            // This initial false is overwritten by each CompareArrays call before it is read.
            var newErrorReceived = false;

            //Engine Errors
            var engineErrorRegisters = errorTraits.GetDiagArray(310, 10, 370, 10, errorOffset);
            // CompareArrays returns false when the new snapshot differs from the stored one. Only
            // then are the messages rebuilt and the snapshot stored, so unchanged registers cost
            // no message lookup.
            if (!engineErrorRegisters.CompareArrays(Device.DeviceData.EngineMessagesArray, out newErrorReceived))
            {
                // The previous message list is passed in so that GetDiagMessagesLite can work from
                // existing entries instead of starting from an empty list.
                Device.DeviceData.EngineDiagMessages = errorTraits.GetDiagMessagesLite(Device, _solnoNorDiagMess, 310, 370, engineErrorRegisters, Device.DeviceData.EngineDiagMessages, MessageSources.Engine);
                Device.DeviceData.EngineMessagesArray = engineErrorRegisters;
                // The new-message flag is only ever raised here, never cleared, so a true value
                // stays until some other code resets it.
                if (newErrorReceived) Device.DeviceData.EngineDiagMessagesNewMessage = newErrorReceived;
            }

            //Transmission Errors
            var transmissionErrorRegisters = errorTraits.GetDiagArray(320, 10, 380, 10, errorOffset);
            if (!transmissionErrorRegisters.CompareArrays(Device.DeviceData.TransmissionMessagesArray, out newErrorReceived))
            {
                Device.DeviceData.TransmissionDiagMessages = errorTraits.GetDiagMessagesLite(Device, _solnoNorDiagMess, 320, 380, transmissionErrorRegisters, Device.DeviceData.TransmissionDiagMessages, MessageSources.Transmission);
                Device.DeviceData.TransmissionMessagesArray = transmissionErrorRegisters;
                if (newErrorReceived) Device.DeviceData.TransmissionDiagMessagesNewMessage = newErrorReceived;
            }

            //Pump Errors
            var pumpErrorRegisters = errorTraits.GetDiagArray(330, 10, 390, 10, errorOffset);
            if (!pumpErrorRegisters.CompareArrays(Device.DeviceData.PumpMessagesArray, out newErrorReceived))
            {
                Device.DeviceData.PumpDiagMessages = errorTraits.GetDiagMessagesLite(Device, _solnoNorDiagMess, 330, 390, pumpErrorRegisters, Device.DeviceData.PumpDiagMessages, MessageSources.Pump);
                Device.DeviceData.PumpMessagesArray = pumpErrorRegisters;
                if (newErrorReceived) Device.DeviceData.PumpDiagMessagesNewMessage = newErrorReceived;
            }

            //Hydraulic Errors
            var hydraulicErrorRegisters = errorTraits.GetDiagArray(340, 10, 400, 10, errorOffset);
            if (!hydraulicErrorRegisters.CompareArrays(Device.DeviceData.HydraulicMessagesArray, out newErrorReceived))
            {
                Device.DeviceData.HydraulicDiagMessages = errorTraits.GetDiagMessagesLite(Device, _solnoNorDiagMess, 340, 400, hydraulicErrorRegisters, Device.DeviceData.HydraulicDiagMessages, MessageSources.Hydraulic);
                Device.DeviceData.HydraulicMessagesArray = hydraulicErrorRegisters;
                if (newErrorReceived) Device.DeviceData.HydraulicDiagMessagesNewMessage = newErrorReceived;
            }

            //Interface Errors
            var interfaceErrorRegisters = errorTraits.GetDiagArray(300, 10, 360, 10, errorOffset);
            if (!interfaceErrorRegisters.CompareArrays(Device.DeviceData.InterfaceMessagesArray, out newErrorReceived))
            {
                Device.DeviceData.InterfaceDiagMessages = errorTraits.GetDiagMessagesLite(Device, _solnoNorDiagMess, 300, 360, interfaceErrorRegisters, Device.DeviceData.InterfaceDiagMessages, MessageSources.Interface);
                Device.DeviceData.InterfaceMessagesArray = interfaceErrorRegisters;
                if (newErrorReceived) Device.DeviceData.InterfaceDiagMessagesNewMessage = newErrorReceived;
            }

            //System Errors
            var systemErrorRegisters = errorTraits.GetDiagArray(350, 10, 410, 10, errorOffset);
            if (!systemErrorRegisters.CompareArrays(Device.DeviceData.SystemMessagesArray, out newErrorReceived))
            {
                Device.DeviceData.SystemDiagMessages = errorTraits.GetDiagMessagesLite(Device, _solnoNorDiagMess, 350, 410, systemErrorRegisters, Device.DeviceData.SystemDiagMessages, MessageSources.System);
                Device.DeviceData.SystemMessagesArray = systemErrorRegisters;
                if (newErrorReceived) Device.DeviceData.SystemDiagMessagesNewMessage = newErrorReceived;
            }
        }

        /// <summary>
        /// Builds the engine and transmission DM1 lists from DiagRawDataArray2 and replaces a
        /// stored list only when Helper.CompareDm1Messages reports a difference.
        /// </summary>
        private void UpdateDM1Data()
        {
            var errorTraits = Device.DeviceData.DiagRawDataArray2;
            ushort errorOffset = 420;
            var newErrorReceived = false;

            // Both sources decode the same 12 entries from register 420. They end up different
            // only because of the status filter inside GetDM1MessagesLite.
            var engineDM1Messages = GetDM1MessagesLite(errorTraits, 420, errorOffset, Device.DeviceData.EngineDM1Messages, MessageSources.Engine);
            if (!Helper.CompareDm1Messages(Device.DeviceData.EngineDM1Messages, engineDM1Messages, out newErrorReceived))
            {
                Device.DeviceData.EngineDM1Messages = engineDM1Messages;
                // As with the diagnostic flags, NewOrChanged is set to true here but never set
                // back to false.
                if (newErrorReceived) Device.DeviceData.EngineDM1MessagesNewOrChanged = newErrorReceived;
            }

            var transmissionDM1Messages = GetDM1MessagesLite(errorTraits, 420, errorOffset, Device.DeviceData.TransmissionDM1Messages, MessageSources.Transmission);
            if (!Helper.CompareDm1Messages(Device.DeviceData.TransmissionDM1Messages, transmissionDM1Messages, out newErrorReceived))
            {
                Device.DeviceData.TransmissionDM1Messages = transmissionDM1Messages;
                if (newErrorReceived) Device.DeviceData.TransmissionDM1MessagesNewOrChanged = newErrorReceived;
            }
        }

        /// <summary>
        /// Decodes 12 DM1 entries of 4 registers each, starting at registerAddress, and returns
        /// only those that pass the per-source status filter and have a non-zero SPN. Entries that
        /// match a previous message are reused.
        /// </summary>
        public List<DiagMessageModel> GetDM1MessagesLite(Memory<ushort> data, ushort registerAddress, ushort offset, List<DiagMessageModel> previousDm1Messages, MessageSources source)
        {
            var newDm1SourceErrors = new List<DiagMessageModel>();
            try
            {
                // For errorNumber 2 with address 420, the SPN is the two-register uint at 428-429.
                // Register 430 holds the FMI in byte 1 and the OC in byte 0, and register 431
                // holds the ECU in byte 1 and the status in byte 0.
                for (int errorNumber = 0; errorNumber < 12; errorNumber++)
                {
                    var spn = GetUint(data, (ushort)(registerAddress + errorNumber * 4), offset);
                    var fmi = data.GetByte((ushort)(registerAddress + errorNumber * 4 + 2), 1, offset);
                    var oc = data.GetByte((ushort)(registerAddress + errorNumber * 4 + 2), 0, offset);
                    var ecu = data.GetByte((ushort)(registerAddress + errorNumber * 4 + 3), 1, offset);
                    var status = data.GetByte((ushort)(registerAddress + errorNumber * 4 + 3), 0, offset);
                    // Filter DM1 messages
                    if ((source == MessageSources.Engine && status == 0) ||
                        (source == MessageSources.Transmission && status == 3))
                    {
                        string message = "";
                        // An SPN of 0 marks an empty slot and adds nothing to the list.
                        if (spn != 0)
                        {
                            // An entry with the same SPN, FMI and OC as a previous message keeps
                            // that existing object, including its original timestamp, instead of
                            // getting a new one.
                            var index = previousDm1Messages.FindIndex(msg => DiagMessageModel.DM1MessagesAreEqual(msg, spn, fmi, oc));
                            if (index != -1)
                            {
                                newDm1SourceErrors.Add(previousDm1Messages[index]);
                                continue;
                            }
                            // Only entries not seen before get a text lookup, keyed by the SPN and
                            // FMI strings in the device's configured language.
                            message = _solnoNorDm1Mess.GetMessage(spn.ToString(), fmi.ToString(),
                                Device.DeviceSettings.Language);
                            // A new message is stamped with the local time of this read.
                            newDm1SourceErrors.Add(new DiagMessageModel(Device, DateTime.Now, spn, fmi, oc, message, source, MessageType.DM1));
                        }
                    }
                }

                return newDm1SourceErrors;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"{Device.LogPrefix}Error while '{nameof(GetDM1MessagesLite)}' - {registerAddress}");
                return newDm1SourceErrors;
            }
        }

        /// <summary>
        /// The Helper readers below take absolute addresses plus the block offset and always pass
        /// false as the last argument, unlike the extension readers in the Parse methods, which
        /// pass true.
        /// </summary>
        private float GetFloatRegister(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            return Helper.GetFloat(data, registerAddress, offset, false);
        }

        public int GetInt2Reg(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            return Helper.GetInt2Reg(data, registerAddress, offset, false);
        }

        public uint GetUint(Memory<ushort> data, ushort registerAddress, ushort offset)
        {
            return Helper.GetUint(data, registerAddress, offset, false);
        }

        /// <summary>
        /// Reads the control block from register 0: the active state, bits from control registers 2
        /// to 4, setpoints, ITR state, external sensors and work-hour counters.
        /// </summary>
        private void ParseControlData()
        {
            var controlTraits = Device.DeviceData.ControlRawDataArray;
            ushort controlOffset = 0;

            // Update Active Status.
            var isActive = controlTraits.GetUshort(1, controlOffset) == 4; // InterfaceMode = 4. Remote Control through ITI
            // The log line is written only when the active state changes, not on every poll.
            if (Device.DeviceData.IsActive != isActive)
            {
                Logger.Info($"{Device.LogPrefix}Active: {isActive}");
            }

            Device.DeviceData.IsActive = isActive;
            Device.DeviceData.CanControl = isActive;

            // ControlReg2
            _controlReg2 = controlTraits.GetUshort(2, controlOffset);
            Device.DeviceData.OverpressureShutdownOPTA = _controlReg2.CheckBit(9);  //Bit 9 -> 1 - The overpressure is reached, default value is 0.
            Device.DeviceData.OverpressureShutdownMPC = _controlReg2.CheckBit(8);   //Bit 8 -> 1 - MPC0 (setpoint) is reached, default value is 0.
            Device.DeviceData.DualFuelActive = _controlReg2.CheckBit(13);           //Bit 13 -> 0 - No dual fuel activated, 1 - Dual fuel is activated
            Device.DeviceData.TriggerDM11 = _controlReg2.CheckBit(15);              //Bit 15 -> 0 - No send, 1 - Send DM11
            Device.DeviceData.ManualLockup = _controlReg2.CheckBit(10);

            // ControlReg3
            _controlReg3 = controlTraits.GetUshort(3, controlOffset); //Bit 0 -> Attention: this isn't an edge triggered request! The engine controller switches OFF if requested. The engine controller switches ON immediately if requested.
            Device.DeviceData.StartEngine = _controlReg3.CheckBit(0);                //Bit 0 -> Start Engine - 0 - No start, 1 - Start
            Device.DeviceData.StopEngine = _controlReg3.CheckBit(1);                 //Bit 1 -> Stop Engine - 0 - No stop, 1 - Stop
            Device.DeviceData.InstandNeutral = _controlReg3.CheckBit(2);                 //Bit 2 -> Instand Neutral 
            Device.DeviceData.LockupInhibit = _controlReg3.CheckBit(3);                //Bit 3
            Device.DeviceData.CalHighPressure = _controlReg3.CheckBit(4);
            Device.DeviceData.ResetTotalizer = _controlReg3.CheckBit(5);
            Device.DeviceData.ITRToggle = _controlReg3.CheckBit(6);
            Device.DeviceData.EStop = _controlReg3.CheckBit(7);

            // ControlReg4 - Control Availability
            var controlAvailability = controlTraits.GetUshort(4, controlOffset);
            Device.DeviceData.OverpressureActive = controlAvailability.CheckBit(0);
            Device.DeviceData.CPumpAvailable = controlAvailability.CheckBit(1);
            Device.DeviceData.ITRInstalled = controlAvailability.CheckBit(2);
            Device.DeviceData.ITREnabled = controlAvailability.CheckBit(3);
            Device.DeviceData.ManualLockupEnabled = controlAvailability.CheckBit(4);
            Device.DeviceData.DualFuelInstalled = controlAvailability.CheckBit(7);

            // The gear, engine-speed, C-pump-speed and overpressure addresses come from ControlReg
            // for this Device, not from constants. Only the gear maximum has a fixed address, 6.
            Device.DeviceData.GearControl = controlTraits.GetShort(ControlReg.GearControl(Device), controlOffset);
            Device.DeviceData.GearControlMax = controlTraits.GetShort(6, controlOffset);
            Device.DeviceData.EngineSpeedControl.Value = controlTraits.GetFloat(ControlReg.EngineSpeedControl(Device), controlOffset, true);
            Device.DeviceData.CPumpSpeedControl.Value = controlTraits.GetFloat(ControlReg.CPumpSpeedControl(Device), controlOffset, true);
            Device.DeviceData.OverpressureSetPoint.Value = controlTraits.GetFloat(ControlReg.OverpressureSetpoint(Device), controlOffset, true);

            // The ITR state depends on the installed and enabled bits. When ITR is not installed,
            // ITREnabled is forced to false even if bit 3 was set, and the mode becomes -1. When
            // it is installed but not enabled, the mode is 0. Registers 13 and 14 are read only
            // when it is both installed and enabled.
            if (!Device.DeviceData.ITRInstalled)
            {
                Device.DeviceData.ITRMode = -1;
                Device.DeviceData.ITRCountdownToStartStop = 0;
                Device.DeviceData.ITREnabled = false;
            }
            else
            {
                if (!Device.DeviceData.ITREnabled)
                {
                    Device.DeviceData.ITRMode = 0;
                    Device.DeviceData.ITRCountdownToStartStop = 0;
                }
                else
                {
                    Device.DeviceData.ITRMode = controlTraits.GetUshort(13, controlOffset);
                    Device.DeviceData.ITRCountdownToStartStop = controlTraits.GetUshort(14, controlOffset);
                }
            }
            // The battery voltages are read whatever the ITR state is.
            Device.DeviceData.ITRBatteryVoltageSystem.Value = controlTraits.GetFloat(15, controlOffset, true);
            Device.DeviceData.ITRBatteryVoltageStarter.Value = controlTraits.GetFloat(17, controlOffset, true);
            Device.DeviceData.PPValue = controlTraits.GetShort(21, controlOffset);
            Device.DeviceData.PPAnswerMPC = controlTraits.GetShort(22, controlOffset);
            Device.DeviceData.PPAnswerHPPU = controlTraits.GetShort(23, controlOffset);

            // The four external sensors are two-register floats at 30, 32, 34 and 36.
            Device.DeviceData.ExternalSensor1.Value = controlTraits.GetFloat(30, controlOffset, true);
            Device.DeviceData.ExternalSensor2.Value = controlTraits.GetFloat(32, controlOffset, true);
            Device.DeviceData.ExternalSensor3.Value = controlTraits.GetFloat(34, controlOffset, true);
            Device.DeviceData.ExternalSensor4.Value = controlTraits.GetFloat(36, controlOffset, true);

            // Each work-hour counter spans two registers, at even addresses from 50 to 68.
            Device.DeviceData.WorkhoursIgnition.Value = controlTraits.GetInt2Reg(50, controlOffset, true);
            Device.DeviceData.WorkhoursEngineRunning.Value = controlTraits.GetInt2Reg(52, controlOffset, true);
            Device.DeviceData.WorkhoursEngineIdle.Value = controlTraits.GetInt2Reg(54, controlOffset, true);
            Device.DeviceData.WorkhoursEngineITR.Value = controlTraits.GetInt2Reg(56, controlOffset, true);
            Device.DeviceData.WorkhoursTransmissionRunning.Value = controlTraits.GetInt2Reg(58, controlOffset, true);
            Device.DeviceData.WorkhoursTransmissionInGear.Value = controlTraits.GetInt2Reg(60, controlOffset, true);
            Device.DeviceData.WorkhoursPumpRunning.Value = controlTraits.GetInt2Reg(62, controlOffset, true);
            Device.DeviceData.WorkhoursPumpPERunning.Value = controlTraits.GetInt2Reg(64, controlOffset, true);
            Device.DeviceData.WorkhoursPumpFERunning.Value = controlTraits.GetInt2Reg(66, controlOffset, true);
            Device.DeviceData.WorkhoursReserve.Value = controlTraits.GetInt2Reg(68, controlOffset, true);
        }

        /// <summary>
        /// Reads the live engine block, whose first register is 100, and derives the error, running
        /// and enabled flags from it.
        /// </summary>
        private void ParseEngineData()
        {
            var engineData1Traits = Device.DeviceData.EngineRawDataArray;
            ushort engineData1Offset = 100;

            Device.DeviceData.EngineCondition = engineData1Traits.GetByte(100, 0, engineData1Offset);
            // A condition value of 1 or 2 counts as an error. Any other value, including 0, does
            // not.
            Device.DeviceData.EngineError = Device.DeviceData.EngineCondition == 1 || Device.DeviceData.EngineCondition == 2;

            Device.DeviceData.EngineSpeed.Value = engineData1Traits.GetFloat(101, engineData1Offset, true);
            Device.DeviceData.EngineSpeed_rpm = Device.DeviceData.EngineSpeed.Value;
            // The engine counts as running only above 400: a speed of 400 gives false and 401
            // gives true.
            Device.DeviceData.EngineIsRunning = Device.DeviceData.EngineSpeed.Value > 400;

            // EngineIsEnabled is left unchanged while a start or stop press is pending, so a poll
            // does not overwrite the state during that command.
            if (!Device.DeviceData.StartEngineIsPressed && !Device.DeviceData.StopEngineIsPressed)
            {
                    if (Device.DeviceData.ITREnabled)
                {
                    // With ITR enabled, this uses the ITRMode that ParseControlData wrote. A mode
                    // of 3 or more means enabled, so a mode of 2 gives false.
                    Device.DeviceData.EngineIsEnabled = Device.DeviceData.ITRMode > 2;
                }
                else
                {
                    Device.DeviceData.EngineIsEnabled = Device.DeviceData.EngineIsRunning;
                }
            }

            // The floats take two registers each at odd addresses from 103 to 147, then continue
            // at 150 and 152.
            Device.DeviceData.EngineSpeedSetpoint.Value = engineData1Traits.GetFloat(103, engineData1Offset, true);
            Device.DeviceData.EngineSpeedSetpointRpm.Value = engineData1Traits.GetFloat(105, engineData1Offset, true);
            Device.DeviceData.EngineSpeedSetpointOutput.Value = engineData1Traits.GetFloat(107, engineData1Offset, true);
            Device.DeviceData.EngineTorque.Value = engineData1Traits.GetFloat(109, engineData1Offset, true);
            Device.DeviceData.EngineLoad.Value = engineData1Traits.GetFloat(111, engineData1Offset, true);
            Device.DeviceData.EngineOilPressure.Value = engineData1Traits.GetFloat(113, engineData1Offset, true);
            Device.DeviceData.EngineOilTemperature.Value = engineData1Traits.GetFloat(115, engineData1Offset, true);
            Device.DeviceData.EngineOilQuality.Value = engineData1Traits.GetFloat(117, engineData1Offset, true);
            Device.DeviceData.EngineCrankasePressure.Value = engineData1Traits.GetFloat(119, engineData1Offset, true);
            Device.DeviceData.EngineCoolantPressure.Value = engineData1Traits.GetFloat(121, engineData1Offset, true);
            Device.DeviceData.EngineCoolantTemperature.Value = engineData1Traits.GetFloat(123, engineData1Offset, true);
            Device.DeviceData.EngineIntercoolerPressure.Value = engineData1Traits.GetFloat(125, engineData1Offset, true);
            Device.DeviceData.EngineIntercoolerTemperature.Value = engineData1Traits.GetFloat(127, engineData1Offset, true);
            Device.DeviceData.EngineChargeAirPressure.Value = engineData1Traits.GetFloat(129, engineData1Offset, true);
            Device.DeviceData.EngineChargeAirTemperature.Value = engineData1Traits.GetFloat(131, engineData1Offset, true);
            Device.DeviceData.EngineFuelPressure.Value = engineData1Traits.GetFloat(133, engineData1Offset, true);
            Device.DeviceData.EngineFuelTemperature.Value = engineData1Traits.GetFloat(135, engineData1Offset, true);
            Device.DeviceData.EngineFuelLevel.Value = engineData1Traits.GetFloat(137, engineData1Offset, true);
            Device.DeviceData.EngineFuelRate.Value = engineData1Traits.GetFloat(139, engineData1Offset, true);
            Device.DeviceData.EngineTotalFuelUsed.Value = engineData1Traits.GetFloat(141, engineData1Offset, true);
            Device.DeviceData.EngineBatteryVoltage.Value = engineData1Traits.GetFloat(143, engineData1Offset, true);
            Device.DeviceData.EngineTotalHoursOfOperation.Value = engineData1Traits.GetFloat(145, engineData1Offset, true);
            Device.DeviceData.EngineDefLevel.Value = engineData1Traits.GetFloat(147, engineData1Offset, true);

            Device.DeviceData.EngineActualSubstitutionRate.Value = engineData1Traits.GetFloat(150, engineData1Offset, true);
            Device.DeviceData.EngineSubstitutionSetpoint.Value = engineData1Traits.GetFloat(152, engineData1Offset, true);

            // Each register holds knock levels for two cylinders. For i = 0, register 154 fills
            // cylinder 0 from byte 1 and cylinder 1 from byte 0. For i = 7, register 161 fills
            // cylinders 14 and 15.
            for (int i = 0; i < 8; i++)
            {
                Device.DeviceData.EngineCylinderKnockLevel[i * 2].Value = engineData1Traits.GetByte((ushort)(154 + i), 1, engineData1Offset);
                Device.DeviceData.EngineCylinderKnockLevel[i * 2 + 1].Value = engineData1Traits.GetByte((ushort)(154 + i), 0, engineData1Offset);
            }
        }

        /// <summary>
        /// Reads the live transmission block, whose first register is 200, and derives the error,
        /// current-gear and lockup display flags from it.
        /// </summary>
        private void ParseTransmissionData()
        {
            var transmissionData1Traits = Device.DeviceData.TransmissionRawDataArray;
            ushort transmissionData1Offset = 200;

            //Same as Engine but different OFFSET register
            Device.DeviceData.TransmissionCondition = transmissionData1Traits.GetByte(200, 0, transmissionData1Offset);
            Device.DeviceData.TransmissionError = Device.DeviceData.TransmissionCondition == 1 || Device.DeviceData.TransmissionCondition == 2;

            Device.DeviceData.TransmissionOilPressure.Value = transmissionData1Traits.GetFloat(201, transmissionData1Offset, true);
            Device.DeviceData.TransmissionOilTemperature.Value = transmissionData1Traits.GetFloat(203, transmissionData1Offset, true);
            Device.DeviceData.TransmissionOilTemperatureTorqueConverter.Value = transmissionData1Traits.GetFloat(205, transmissionData1Offset, true);
            Device.DeviceData.TransmissionOilQuality.Value = transmissionData1Traits.GetFloat(207, transmissionData1Offset, true);
            Device.DeviceData.TransmissionInputSpeed.Value = transmissionData1Traits.GetFloat(209, transmissionData1Offset, true);
            Device.DeviceData.TransmissionOutputSpeed.Value = transmissionData1Traits.GetFloat(211, transmissionData1Offset, true);
            Device.DeviceData.TransmissionRatio.Value = transmissionData1Traits.GetFloat(213, transmissionData1Offset, true);

            // The gear values are single signed registers from 215 to 219.
            Device.DeviceData.TransmissionRequestedGear = transmissionData1Traits.GetShort(215, transmissionData1Offset);
            Device.DeviceData.TransmissionCurrentGearFeedback = transmissionData1Traits.GetShort(216, transmissionData1Offset);
            Device.DeviceData.TransmissionCurrentGearFeedbackSet = transmissionData1Traits.GetShort(217, transmissionData1Offset);
            Device.DeviceData.TransmissionCurrentGearFeedbackActual = transmissionData1Traits.GetShort(218, transmissionData1Offset);
            Device.DeviceData.TransmissionRequestedGearOutput = transmissionData1Traits.GetShort(219, transmissionData1Offset);
            // CurrentGear follows the actual gear feedback at 218, not the requested gear or the
            // other feedback values.
            Device.DeviceData.CurrentGear = Device.DeviceData.TransmissionCurrentGearFeedbackActual;

            Device.DeviceData.TransmissionLockup = transmissionData1Traits.GetShort(220, transmissionData1Offset);
            // The lockup highlight is on only when register 220 is exactly 1.
            Device.DeviceData.TransmissionLockupHighlight = Device.DeviceData.TransmissionLockup == 1;
            // This copies the LockupInhibit bit that ParseControlData read from control register
            // 3; it is not read from this block.
            Device.DeviceData.TransmissionLockupInhibitHighlight = Device.DeviceData.LockupInhibit;

            Device.DeviceData.TransmissionTotalHoursOfOperation.Value = transmissionData1Traits.GetFloat(221, transmissionData1Offset, true);
        }

        /// <summary>
        /// Reads the live pump block, whose first register is 300. The condition gives the error
        /// flag the same way as for the engine, and each measurement is a two-register float at an
        /// odd address from 301 to 337.
        /// </summary>
        private void ParsePumpData()
        {
            var pumpData1Traits = Device.DeviceData.PumpRawDataArray;
            ushort pumpData1Offset = 300;

            Device.DeviceData.PumpCondition = pumpData1Traits.GetByte(300, 0, pumpData1Offset);
            Device.DeviceData.PumpError = Device.DeviceData.PumpCondition == 1 || Device.DeviceData.PumpCondition == 2;

            Device.DeviceData.PumpPELubeOilPressure.Value = pumpData1Traits.GetFloat(301, pumpData1Offset, true);
            Device.DeviceData.PumpPELubeOilTemperature.Value = pumpData1Traits.GetFloat(303, pumpData1Offset, true);
            Device.DeviceData.PumpPELubeOilQuality.Value = pumpData1Traits.GetFloat(305, pumpData1Offset, true);
            Device.DeviceData.PumpFEOilPressure.Value = pumpData1Traits.GetFloat(307, pumpData1Offset, true);
            Device.DeviceData.PumpFEOilTemperature.Value = pumpData1Traits.GetFloat(309, pumpData1Offset, true);
            Device.DeviceData.PumpSuctionPressure.Value = pumpData1Traits.GetFloat(311, pumpData1Offset, true);
            Device.DeviceData.PumpSpeed.Value = pumpData1Traits.GetFloat(313, pumpData1Offset, true);
            Device.DeviceData.PumpRate.Value = pumpData1Traits.GetFloat(315, pumpData1Offset, true);
            Device.DeviceData.PumpTotal.Value = pumpData1Traits.GetFloat(317, pumpData1Offset, true);
            Device.DeviceData.PumpDischargePressure.Value = pumpData1Traits.GetFloat(319, pumpData1Offset, true);
            // Each value has its own fixed address, so the order of these lines does not matter.
            // Here 327 is read before 321, 323 and 325.
            Device.DeviceData.PumpOverpressureSetpoint.Value = pumpData1Traits.GetFloat(327, pumpData1Offset, true);
            Device.DeviceData.PumpDischargePressurePrimary.Value = pumpData1Traits.GetFloat(321, pumpData1Offset, true);
            Device.DeviceData.PumpDischargePressureBackup.Value = pumpData1Traits.GetFloat(323, pumpData1Offset, true);
            Device.DeviceData.PumpHydraulicHorsePower.Value = pumpData1Traits.GetFloat(325, pumpData1Offset, true);
            Device.DeviceData.PumpTotalHoursOfOperation.Value = pumpData1Traits.GetFloat(329, pumpData1Offset, true);
            Device.DeviceData.PumpRodLoad.Value = pumpData1Traits.GetFloat(331, pumpData1Offset, true);
            Device.DeviceData.PumpRodLoadPercent.Value = pumpData1Traits.GetFloat(333, pumpData1Offset, true);
            Device.DeviceData.PumpPEGearboxPressure.Value = pumpData1Traits.GetFloat(335, pumpData1Offset, true);
            Device.DeviceData.PumpFluidTemperature.Value = pumpData1Traits.GetFloat(337, pumpData1Offset, true);
        }

        /// <summary>
        /// Reads the live hydraulic block, whose first register is 400. Fan and C-pump modes are
        /// single signed registers (401, 412, 413, 414), and the other values are two-register
        /// floats.
        /// </summary>
        private void ParseHydraulicData()
        {
            var hydraulicData1Traits = Device.DeviceData.HydraulicRawDataArray;
            ushort hydraulicData1Offset = 400;
            Device.DeviceData.HydraulicCondition = hydraulicData1Traits.GetByte(400, 0, hydraulicData1Offset);
            // The condition value maps to HydraulicError with the same 1-or-2 rule as the other
            // units.
            Device.DeviceData.HydraulicError = Device.DeviceData.HydraulicCondition == 1 || Device.DeviceData.HydraulicCondition == 2;

            Device.DeviceData.HydraulicFANMode = hydraulicData1Traits.GetShort(401, hydraulicData1Offset);
            Device.DeviceData.HydraulicFANSpeed.Value = hydraulicData1Traits.GetFloat(402, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicFANChargePressure.Value = hydraulicData1Traits.GetFloat(404, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicFANWorkPressure.Value = hydraulicData1Traits.GetFloat(406, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicFANSpeedSetpoint.Value = hydraulicData1Traits.GetFloat(408, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicFANSpeedSetpoinOutput.Value = hydraulicData1Traits.GetFloat(410, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicAdditionalFAN1Mode = hydraulicData1Traits.GetShort(412, hydraulicData1Offset);
            Device.DeviceData.HydraulicAdditionalFAN2Mode = hydraulicData1Traits.GetShort(413, hydraulicData1Offset);

            // The C-pump values follow on directly from the second additional fan mode at 413:
            // mode at 414, then floats from 415 to 423.
            Device.DeviceData.HydraulicCPumpMode = hydraulicData1Traits.GetShort(414, hydraulicData1Offset);
            Device.DeviceData.HydraulicCPumpSpeed.Value = hydraulicData1Traits.GetFloat(415, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicCPumpChargePressure.Value = hydraulicData1Traits.GetFloat(417, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicCPumpWorkPressure.Value = hydraulicData1Traits.GetFloat(419, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicCPumpSpeedSetpoint.Value = hydraulicData1Traits.GetFloat(421, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicCPumpSpeedSetpointOutput.Value = hydraulicData1Traits.GetFloat(423, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicValveBlockWorkPressure.Value = hydraulicData1Traits.GetFloat(425, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicOilTemperature.Value = hydraulicData1Traits.GetFloat(427, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicOilQuality.Value = hydraulicData1Traits.GetFloat(429, hydraulicData1Offset, true);
            Device.DeviceData.HydraulicTotalHoursOfOperation.Value = hydraulicData1Traits.GetFloat(431, hydraulicData1Offset, true);
        }
    }
}
