using System;
using System.Collections.Generic;
using FluentModbus;
using NLog;
using PumpControl.Extensions;
using PumpControl.Models;
using PumpControl.Services.Rollcan;
using static PumpControl.Models.DiagMessageModel;

namespace PumpControl.Comm.SolnoNor
{
    public partial class SolnoNorTCP : DeviceComm
    {
        private void UpdateEngineData()
        {
            var engineTraits = _device.DeviceData.InfoRawDataArray2;
            ushort engineOffset = 540;
            _device.DeviceData.EngineModel = engineTraits.GetTextImpactLite(540, engineOffset, 30);
            _device.DeviceData.EngineSerialNumber = engineTraits.GetTextImpactLite(556, engineOffset, 30);
            _device.DeviceData.EngineData ??= new EngineData();
            _device.DeviceData.EngineData.LILL.Value = engineTraits.GetShort(572, engineOffset);
            _device.DeviceData.EngineData.LILL_Power.Value = engineTraits.GetShort(573, engineOffset);
            _device.DeviceData.EngineData.LIUL.Value = engineTraits.GetShort(574, engineOffset);
            _device.DeviceData.EngineData.LIUL_Power.Value = engineTraits.GetShort(575, engineOffset);
            _device.DeviceData.EngineData.HILL.Value = engineTraits.GetShort(576, engineOffset);
            _device.DeviceData.EngineData.HILL_Power.Value = engineTraits.GetShort(577, engineOffset);
            _device.DeviceData.EngineData.RSUL.Value = engineTraits.GetShort(578, engineOffset);
            _device.DeviceData.EngineData.RSUL_Power.Value = engineTraits.GetShort(579, engineOffset);
            if (!_device.DeviceData.EngineData.CheckIfValid(out var missingFields)) // Check if all fields got information
            {
                Log.Error($"{_device.LogPrefix}Engine data inside Inverter is invalid: {string.Join(", ", missingFields)}");
            }
            else
            {
                _device.DeviceData.EngineData.IsValid = true;
            }
        }

        private void UpdateTransmissionData()
        {
            var transmissionTraits = _device.DeviceData.InfoRawDataArray3;
            ushort transmissionOffset = 582;

            _device.DeviceData.TransmissionModel = transmissionTraits.GetTextImpactLite(582, transmissionOffset, 30);
            _device.DeviceData.TransmissionSerialNumber = transmissionTraits.GetTextImpactLite(598, transmissionOffset, 30);
            _device.DeviceData.TransmissionData ??= new TransmissionData();
            _device.DeviceData.TransmissionData.GearsData ??= new TransmissionData.GearData[12];
            for (var i = 0; i < _device.DeviceData.TransmissionData.GearsData.Length; i++)
            {
                _device.DeviceData.TransmissionData.GearsData[i] = new TransmissionData.GearData();
                _device.DeviceData.TransmissionData.GearsData[i].Ratio.Value = GetFloatRegister(transmissionTraits, (ushort)(614 + i * 4), transmissionOffset);
                _device.DeviceData.TransmissionData.GearsData[i].LockupEngage.Value = transmissionTraits.GetUshort((ushort)(616 + i * 4), transmissionOffset);
                _device.DeviceData.TransmissionData.GearsData[i].LockupDisengage.Value = transmissionTraits.GetUshort((ushort)(617 + i * 4), transmissionOffset);
            }

            _device.DeviceData.TransmissionData.Efficiency.Value = transmissionTraits.GetShort(662, transmissionOffset);

            if (!_device.DeviceData.TransmissionData.CheckIfValid(out var missingFields)) // Check if all fields got information
            {
                Log.Error($"{_device.LogPrefix}Transmission data inside Inverter is invalid: {string.Join(", ", missingFields)}");
            }
            else
            {
                _device.DeviceData.TransmissionData.IsValid = true;
            }
        }

        private void UpdatePumpData()
        {
            var pumpTraits = _device.DeviceData.InfoRawDataArray4;
            ushort pumpOffset = 664;
            _device.DeviceData.PumpModel = pumpTraits.GetTextImpactLite(664, pumpOffset, 30);
            _device.DeviceData.PumpSerialNumber = $"{pumpTraits.GetTextImpactLite(680, pumpOffset, 30)}-{pumpTraits.GetTextImpactLite(696, pumpOffset, 30)}";
            _device.DeviceData.PumpData ??= new PumpData();
            _device.DeviceData.PumpData.Ratio.Value = GetFloatRegister(pumpTraits, 712, pumpOffset);
            _device.DeviceData.PumpData.PlungerStroke.Value = GetFloatRegister(pumpTraits, 714, pumpOffset);
            _device.DeviceData.PumpData.PlungerDiameter.Value = GetFloatRegister(pumpTraits, 716, pumpOffset);
            _device.DeviceData.PumpData.NumberOfPlungers.Value = pumpTraits.GetShort(718, pumpOffset);
            _device.DeviceData.PumpData.VolEfficiency.Value = GetFloatRegister(pumpTraits, 720, pumpOffset);
            _device.DeviceData.PumpData.MechEfficiency.Value = GetFloatRegister(pumpTraits, 722, pumpOffset);
            _device.DeviceData.PumpData.MaxPressure.Value = GetFloatRegister(pumpTraits, 724, pumpOffset);
            _device.DeviceData.PumpData.BrakeHorsePower.Value = GetFloatRegister(pumpTraits, 726, pumpOffset);
            _device.DeviceData.PumpData.MaxRodload.Value = GetFloatRegister(pumpTraits, 728, pumpOffset);
            if (!_device.DeviceData.PumpData.CheckIfValid(out var missingFields)) // Check if all fields got information
            {
                Log.Error($"{_device.LogPrefix}Pump data inside Inverter is invalid: {string.Join(", ", missingFields)}");
            }
            else
            {
                _device.DeviceData.PumpData.IsValid = true;
            }
        }

        private void UpdateHydraulicData()
        {
            var hydraulicTraits = _device.DeviceData.InfoRawDataArray5;
            ushort hydraulicOffset = 730;

            _device.DeviceData.HydraulicModel = hydraulicTraits.GetTextImpactLite(730, hydraulicOffset, 30);
            _device.DeviceData.HydraulicSerialNumber = hydraulicTraits.GetTextImpactLite(746, hydraulicOffset, 30);
        }

        private void UpdateErrorData()
        {
            var errorTraits = _device.DeviceData.DiagRawDataArray1;
            ushort errorOffset = 300;
            var newErrorReceived = false;

            //Engine Errors
            var engineErrorRegisters = errorTraits.GetDiagArray(310, 10, 370, 10, errorOffset);
            if (!engineErrorRegisters.CompareArrays(_device.DeviceData.EngineMessagesArray, out newErrorReceived))
            {
                _device.DeviceData.EngineDiagMessages = errorTraits.GetDiagMessagesLite(_device, _solnoNorDiagMess, 310, 370, engineErrorRegisters, _device.DeviceData.EngineDiagMessages, MessageSources.Engine);
                _device.DeviceData.EngineMessagesArray = engineErrorRegisters;
                if (newErrorReceived) _device.DeviceData.EngineDiagMessagesNewMessage = newErrorReceived;
            }

            //Transmission Errors
            var transmissionErrorRegisters = errorTraits.GetDiagArray(320, 10, 380, 10, errorOffset);
            if (!transmissionErrorRegisters.CompareArrays(_device.DeviceData.TransmissionMessagesArray, out newErrorReceived))
            {
                _device.DeviceData.TransmissionDiagMessages = errorTraits.GetDiagMessagesLite(_device, _solnoNorDiagMess, 320, 380, transmissionErrorRegisters, _device.DeviceData.TransmissionDiagMessages, MessageSources.Transmission);
                _device.DeviceData.TransmissionMessagesArray = transmissionErrorRegisters;
                if (newErrorReceived) _device.DeviceData.TransmissionDiagMessagesNewMessage = newErrorReceived;
            }

            //Pump Errors
            var pumpErrorRegisters = errorTraits.GetDiagArray(330, 10, 390, 10, errorOffset);
            if (!pumpErrorRegisters.CompareArrays(_device.DeviceData.PumpMessagesArray, out newErrorReceived))
            {
                _device.DeviceData.PumpDiagMessages = errorTraits.GetDiagMessagesLite(_device, _solnoNorDiagMess, 330, 390, pumpErrorRegisters, _device.DeviceData.PumpDiagMessages, MessageSources.Pump);
                _device.DeviceData.PumpMessagesArray = pumpErrorRegisters;
                if (newErrorReceived) _device.DeviceData.PumpDiagMessagesNewMessage = newErrorReceived;
            }

            //Hydraulic Errors
            var hydraulicErrorRegisters = errorTraits.GetDiagArray(340, 10, 400, 10, errorOffset);
            if (!hydraulicErrorRegisters.CompareArrays(_device.DeviceData.HydraulicMessagesArray, out newErrorReceived))
            {
                _device.DeviceData.HydraulicDiagMessages = errorTraits.GetDiagMessagesLite(_device, _solnoNorDiagMess, 340, 400, hydraulicErrorRegisters, _device.DeviceData.HydraulicDiagMessages, MessageSources.Hydraulic);
                _device.DeviceData.HydraulicMessagesArray = hydraulicErrorRegisters;
                if (newErrorReceived) _device.DeviceData.HydraulicDiagMessagesNewMessage = newErrorReceived;
            }

            //Interface Errors
            var interfaceErrorRegisters = errorTraits.GetDiagArray(300, 10, 360, 10, errorOffset);
            if (!interfaceErrorRegisters.CompareArrays(_device.DeviceData.InterfaceMessagesArray, out newErrorReceived))
            {
                _device.DeviceData.InterfaceDiagMessages = errorTraits.GetDiagMessagesLite(_device, _solnoNorDiagMess, 300, 360, interfaceErrorRegisters, _device.DeviceData.InterfaceDiagMessages, MessageSources.Interface);
                _device.DeviceData.InterfaceMessagesArray = interfaceErrorRegisters;
                if (newErrorReceived) _device.DeviceData.InterfaceDiagMessagesNewMessage = newErrorReceived;
            }

            //System Errors
            var systemErrorRegisters = errorTraits.GetDiagArray(350, 10, 410, 10, errorOffset);
            if (!systemErrorRegisters.CompareArrays(_device.DeviceData.SystemMessagesArray, out newErrorReceived))
            {
                _device.DeviceData.SystemDiagMessages = errorTraits.GetDiagMessagesLite(_device, _solnoNorDiagMess, 350, 410, systemErrorRegisters, _device.DeviceData.SystemDiagMessages, MessageSources.System);
                _device.DeviceData.SystemMessagesArray = systemErrorRegisters;
                if (newErrorReceived) _device.DeviceData.SystemDiagMessagesNewMessage = newErrorReceived;
            }
        }

        private void UpdateDM1Data()
        {
            var errorTraits = _device.DeviceData.DiagRawDataArray2;
            ushort errorOffset = 420;
            var newErrorReceived = false;

            var engineDM1Messages = GetDM1MessagesLite(errorTraits, 420, errorOffset, _device.DeviceData.EngineDM1Messages, MessageSources.Engine);
            if (!Helper.CompareDm1Messages(_device.DeviceData.EngineDM1Messages, engineDM1Messages, out newErrorReceived))
            {
                _device.DeviceData.EngineDM1Messages = engineDM1Messages;
                if (newErrorReceived) _device.DeviceData.EngineDM1MessagesNewOrChanged = newErrorReceived;
            }

            var transmissionDM1Messages = GetDM1MessagesLite(errorTraits, 420, errorOffset, _device.DeviceData.TransmissionDM1Messages, MessageSources.Transmission);
            if (!Helper.CompareDm1Messages(_device.DeviceData.TransmissionDM1Messages, transmissionDM1Messages, out newErrorReceived))
            {
                _device.DeviceData.TransmissionDM1Messages = transmissionDM1Messages;
                if (newErrorReceived) _device.DeviceData.TransmissionDM1MessagesNewOrChanged = newErrorReceived;
            }
        }

        public List<DiagMessageModel> GetDM1MessagesLite(Memory<ushort> data, ushort registerAddress, ushort offset, List<DiagMessageModel> previousDm1Messages, MessageSources source)
        {
            var newDm1SourceErrors = new List<DiagMessageModel>();
            try
            {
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
                        if (spn != 0)
                        {
                            var index = previousDm1Messages.FindIndex(msg => msg.Id == spn);
                            if (index != -1)
                            {
                                newDm1SourceErrors.Add(previousDm1Messages[index]);
                                continue;
                            }
                            message = _solnoNorDm1Mess.GetMessage(spn.ToString(), fmi.ToString(),
                                _device.DeviceSettings.Language);
                            newDm1SourceErrors.Add(new DiagMessageModel(_device, DateTime.Now, spn, fmi, oc, message, source, MessageType.DM1));
                        }
                    }
                }

                return newDm1SourceErrors;
            }
            catch (Exception e)
            {
                Log.Error(e, $"{_device.LogPrefix}Error while '{nameof(GetDM1MessagesLite)}' - {registerAddress}");
                return newDm1SourceErrors;
            }
        }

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

        private void UpdateControlData()
        {
            var controlTraits = _device.DeviceData.ControlRawDataArray;
            ushort controlOffset = 0;

            // Update Active Status.
            var isActive = controlTraits.GetUshort(1, controlOffset) == 4; // InterfaceMode = 4. Remote Control through ITI
            if (_device.DeviceData.IsActive != isActive)
            {
                Log.Info($"{_device.LogPrefix}Active: {isActive}");
            }

            _device.DeviceData.IsActive = isActive;

            // ControlReg2
            _controlReg2 = controlTraits.GetUshort(2, controlOffset);
            _device.DeviceData.OverpressureShutdownOPTA = _controlReg2.CheckBit(9);  //Bit 9 -> 1 - The overpressure is reached, default value is 0.
            _device.DeviceData.OverpressureShutdownMPC = _controlReg2.CheckBit(8);   //Bit 8 -> 1 - MPC0 (setpoint) is reached, default value is 0.
            _device.DeviceData.DualFuelActive = _controlReg2.CheckBit(13);           //Bit 13 -> 0 - No dual fuel activated, 1 - Dual fuel is activated
            _device.DeviceData.TriggerDM11 = _controlReg2.CheckBit(15);              //Bit 15 -> 0 - No send, 1 - Send DM11
            _device.DeviceData.ManualLockup = _controlReg2.CheckBit(10);

            // ControlReg3
            _controlReg3 = controlTraits.GetUshort(3, controlOffset); //Bit 0 -> Attention: this isn't an edge triggered request! The engine controller switches OFF if requested. The engine controller switches ON immediately if requested.
            _device.DeviceData.StartEngine = _controlReg3.CheckBit(0);                //Bit 0 -> Start Engine - 0 - No start, 1 - Start
            _device.DeviceData.StopEngine = _controlReg3.CheckBit(1);                 //Bit 1 -> Stop Engine - 0 - No stop, 1 - Stop
            _device.DeviceData.InstandNeutral = _controlReg3.CheckBit(2);                 //Bit 2 -> Instand Neutral 
            _device.DeviceData.LockupInhibit = _controlReg3.CheckBit(3);                //Bit 3
            _device.DeviceData.CalHighPressure = _controlReg3.CheckBit(4);
            _device.DeviceData.ResetTotalizer = _controlReg3.CheckBit(5);
            _device.DeviceData.ITRToggle = _controlReg3.CheckBit(6);
            _device.DeviceData.EStop = _controlReg3.CheckBit(7);

            // ControlReg4 - Control Availability
            var controlAvailability = controlTraits.GetUshort(4, controlOffset);
            _device.DeviceData.OverpressureActive = controlAvailability.CheckBit(0);
            _device.DeviceData.CPumpAvailable = controlAvailability.CheckBit(1);
            _device.DeviceData.ITRInstalled = controlAvailability.CheckBit(2);
            _device.DeviceData.ITREnabled = controlAvailability.CheckBit(3);
            _device.DeviceData.ManualLockupEnabled = controlAvailability.CheckBit(4);
            _device.DeviceData.DualFuelInstalled = controlAvailability.CheckBit(7);

            _device.DeviceData.GearControl = controlTraits.GetShort(ControlReg.GearControl(_device), controlOffset);
            _device.DeviceData.GearControlMax = controlTraits.GetShort(6, controlOffset);
            _device.DeviceData.EngineSpeedControl.Value = controlTraits.GetFloat(ControlReg.EngineSpeedControl(_device), controlOffset, true);
            _device.DeviceData.CPumpSpeedControl.Value = controlTraits.GetFloat(ControlReg.CPumpSpeedControl(_device), controlOffset, true);
            _device.DeviceData.OverpressureSetPoint.Value = controlTraits.GetFloat(ControlReg.OverpressureSetpoint(_device), controlOffset, true);

            if (!_device.DeviceData.ITRInstalled)
            {
                _device.DeviceData.ITRMode = -1;
                _device.DeviceData.ITRCountdownToStartStop = 0;
                _device.DeviceData.ITREnabled = false;
            }
            else
            {
                if (!_device.DeviceData.ITREnabled)
                {
                    _device.DeviceData.ITRMode = 0;
                    _device.DeviceData.ITRCountdownToStartStop = 0;
                }
                else
                {
                    _device.DeviceData.ITRMode = controlTraits.GetUshort(13, controlOffset);
                    _device.DeviceData.ITRCountdownToStartStop = controlTraits.GetUshort(14, controlOffset);
                }
            }
            _device.DeviceData.ITRBatteryVoltageSystem.Value = controlTraits.GetFloat(15, controlOffset, true);
            _device.DeviceData.ITRBatteryVoltageStarter.Value = controlTraits.GetFloat(17, controlOffset, true);
            _device.DeviceData.PPValue = controlTraits.GetShort(21, controlOffset);
            _device.DeviceData.PPAnswerMPC = controlTraits.GetShort(22, controlOffset);
            _device.DeviceData.PPAnswerHPPU = controlTraits.GetShort(23, controlOffset);

            _device.DeviceData.ExternalSensor1.Value = controlTraits.GetFloat(30, controlOffset, true);
            _device.DeviceData.ExternalSensor2.Value = controlTraits.GetFloat(32, controlOffset, true);
            _device.DeviceData.ExternalSensor3.Value = controlTraits.GetFloat(34, controlOffset, true);
            _device.DeviceData.ExternalSensor4.Value = controlTraits.GetFloat(36, controlOffset, true);

            _device.DeviceData.WorkhoursIgnition.Value = controlTraits.GetInt2Reg(50, controlOffset, true);
            _device.DeviceData.WorkhoursEngineRunning.Value = controlTraits.GetInt2Reg(52, controlOffset, true);
            _device.DeviceData.WorkhoursEngineIdle.Value = controlTraits.GetInt2Reg(54, controlOffset, true);
            _device.DeviceData.WorkhoursEngineITR.Value = controlTraits.GetInt2Reg(56, controlOffset, true);
            _device.DeviceData.WorkhoursTransmissionRunning.Value = controlTraits.GetInt2Reg(58, controlOffset, true);
            _device.DeviceData.WorkhoursTransmissionInGear.Value = controlTraits.GetInt2Reg(60, controlOffset, true);
            _device.DeviceData.WorkhoursPumpRunning.Value = controlTraits.GetInt2Reg(62, controlOffset, true);
            _device.DeviceData.WorkhoursPumpPERunning.Value = controlTraits.GetInt2Reg(64, controlOffset, true);
            _device.DeviceData.WorkhoursPumpFERunning.Value = controlTraits.GetInt2Reg(66, controlOffset, true);
            _device.DeviceData.WorkhoursReserve.Value = controlTraits.GetInt2Reg(68, controlOffset, true);
        }

        private void UpdateEngineData1()
        {
            var engineData1Traits = _device.DeviceData.EngineRawDataArray;
            ushort engineData1Offset = 100;

            _device.DeviceData.EngineCondition = engineData1Traits.GetByte(100, 0, engineData1Offset);
            _device.DeviceData.EngineError = _device.DeviceData.EngineCondition == 1 || _device.DeviceData.EngineCondition == 2;

            _device.DeviceData.EngineSpeed.Value = engineData1Traits.GetFloat(101, engineData1Offset, true);
            _device.DeviceData.EngineSpeed_rpm = _device.DeviceData.EngineSpeed.Value;
            _device.DeviceData.EngineIsRunning = _device.DeviceData.EngineSpeed.Value > 400;

            if (!_device.DeviceData.StartEngineIsPressed && !_device.DeviceData.StopEngineIsPressed)
            {
                    if (_device.DeviceData.ITREnabled)
                {
                    _device.DeviceData.EngineIsEnabled = _device.DeviceData.ITRMode > 2;
                }
                else
                {
                    _device.DeviceData.EngineIsEnabled = _device.DeviceData.EngineIsRunning;
                }
            }

            _device.DeviceData.EngineSpeedSetpoint.Value = engineData1Traits.GetFloat(103, engineData1Offset, true);
            _device.DeviceData.EngineSpeedSetpointRpm.Value = engineData1Traits.GetFloat(105, engineData1Offset, true);
            _device.DeviceData.EngineSpeedSetpointOutput.Value = engineData1Traits.GetFloat(107, engineData1Offset, true);
            _device.DeviceData.EngineTorque.Value = engineData1Traits.GetFloat(109, engineData1Offset, true);
            _device.DeviceData.EngineLoad.Value = engineData1Traits.GetFloat(111, engineData1Offset, true);
            _device.DeviceData.EngineOilPressure.Value = engineData1Traits.GetFloat(113, engineData1Offset, true);
            _device.DeviceData.EngineOilTemperature.Value = engineData1Traits.GetFloat(115, engineData1Offset, true);
            _device.DeviceData.EngineOilQuality.Value = engineData1Traits.GetFloat(117, engineData1Offset, true);
            _device.DeviceData.EngineCrankasePressure.Value = engineData1Traits.GetFloat(119, engineData1Offset, true);
            _device.DeviceData.EngineCoolantPressure.Value = engineData1Traits.GetFloat(121, engineData1Offset, true);
            _device.DeviceData.EngineCoolantTemperature.Value = engineData1Traits.GetFloat(123, engineData1Offset, true);
            _device.DeviceData.EngineIntercoolerPressure.Value = engineData1Traits.GetFloat(125, engineData1Offset, true);
            _device.DeviceData.EngineIntercoolerTemperature.Value = engineData1Traits.GetFloat(127, engineData1Offset, true);
            _device.DeviceData.EngineChargeAirPressure.Value = engineData1Traits.GetFloat(129, engineData1Offset, true);
            _device.DeviceData.EngineChargeAirTemperature.Value = engineData1Traits.GetFloat(131, engineData1Offset, true);
            _device.DeviceData.EngineFuelPressure.Value = engineData1Traits.GetFloat(133, engineData1Offset, true);
            _device.DeviceData.EngineFuelTemperature.Value = engineData1Traits.GetFloat(135, engineData1Offset, true);
            _device.DeviceData.EngineFuelLevel.Value = engineData1Traits.GetFloat(137, engineData1Offset, true);
            _device.DeviceData.EngineFuelRate.Value = engineData1Traits.GetFloat(139, engineData1Offset, true);
            _device.DeviceData.EngineTotalFuelUsed.Value = engineData1Traits.GetFloat(141, engineData1Offset, true);
            _device.DeviceData.EngineBatteryVoltage.Value = engineData1Traits.GetFloat(143, engineData1Offset, true);
            _device.DeviceData.EngineTotalHoursOfOperation.Value = engineData1Traits.GetFloat(145, engineData1Offset, true);
            _device.DeviceData.EngineDefLevel.Value = engineData1Traits.GetFloat(147, engineData1Offset, true);

            _device.DeviceData.EngineActualSubstitutionRate.Value = engineData1Traits.GetFloat(150, engineData1Offset, true);
            _device.DeviceData.EngineSubstitutionSetpoint.Value = engineData1Traits.GetFloat(152, engineData1Offset, true);

            for (int i = 0; i < 8; i++)
            {
                _device.DeviceData.EngineCylinderKnockLevel[i * 2].Value = engineData1Traits.GetByte((ushort)(154 + i), 1, engineData1Offset);
                _device.DeviceData.EngineCylinderKnockLevel[i * 2 + 1].Value = engineData1Traits.GetByte((ushort)(154 + i), 0, engineData1Offset);
            }
        }

        private void UpdateTransmissionData1()
        {
            var transmissionData1Traits = _device.DeviceData.TransmissionRawDataArray;
            ushort transmissionData1Offset = 200;

            //Same as Engine but different OFFSET register
            _device.DeviceData.TransmissionCondition = transmissionData1Traits.GetByte(200, 0, transmissionData1Offset);
            _device.DeviceData.TransmissionError = _device.DeviceData.TransmissionCondition == 1 || _device.DeviceData.TransmissionCondition == 2;

            _device.DeviceData.TransmissionOilPressure.Value = transmissionData1Traits.GetFloat(201, transmissionData1Offset, true);
            _device.DeviceData.TransmissionOilTemperature.Value = transmissionData1Traits.GetFloat(203, transmissionData1Offset, true);
            _device.DeviceData.TransmissionOilTemperatureTorqueConverter.Value = transmissionData1Traits.GetFloat(205, transmissionData1Offset, true);
            _device.DeviceData.TransmissionOilQuality.Value = transmissionData1Traits.GetFloat(207, transmissionData1Offset, true);
            _device.DeviceData.TransmissionInputSpeed.Value = transmissionData1Traits.GetFloat(209, transmissionData1Offset, true);
            _device.DeviceData.TransmissionOutputSpeed.Value = transmissionData1Traits.GetFloat(211, transmissionData1Offset, true);
            _device.DeviceData.TransmissionRatio.Value = transmissionData1Traits.GetFloat(213, transmissionData1Offset, true);

            _device.DeviceData.TransmissionRequestedGear = transmissionData1Traits.GetShort(215, transmissionData1Offset);
            _device.DeviceData.TransmissionCurrentGearFeedback = transmissionData1Traits.GetShort(216, transmissionData1Offset);
            _device.DeviceData.TransmissionCurrentGearFeedbackSet = transmissionData1Traits.GetShort(217, transmissionData1Offset);
            _device.DeviceData.TransmissionCurrentGearFeedbackActual = transmissionData1Traits.GetShort(218, transmissionData1Offset);
            _device.DeviceData.TransmissionRequestedGearOutput = transmissionData1Traits.GetShort(219, transmissionData1Offset);
            _device.DeviceData.CurrentGear = _device.DeviceData.TransmissionCurrentGearFeedbackActual;

            _device.DeviceData.TransmissionLockup = transmissionData1Traits.GetShort(220, transmissionData1Offset);
            _device.DeviceData.TransmissionLockupHighlight = _device.DeviceData.TransmissionLockup == 1;
            _device.DeviceData.TransmissionLockupInhibitHighlight = _device.DeviceData.LockupInhibit;

            _device.DeviceData.TransmissionTotalHoursOfOperation.Value = transmissionData1Traits.GetFloat(221, transmissionData1Offset, true);
        }

        private void UpdatePumpData1()
        {
            var pumpData1Traits = _device.DeviceData.PumpRawDataArray;
            ushort pumpData1Offset = 300;

            _device.DeviceData.PumpCondition = pumpData1Traits.GetByte(300, 0, pumpData1Offset);
            _device.DeviceData.PumpError = _device.DeviceData.PumpCondition == 1 || _device.DeviceData.PumpCondition == 2;

            _device.DeviceData.PumpPELubeOilPressure.Value = pumpData1Traits.GetFloat(301, pumpData1Offset, true);
            _device.DeviceData.PumpPELubeOilTemperature.Value = pumpData1Traits.GetFloat(303, pumpData1Offset, true);
            _device.DeviceData.PumpPELubeOilQuality.Value = pumpData1Traits.GetFloat(305, pumpData1Offset, true);
            _device.DeviceData.PumpFEOilPressure.Value = pumpData1Traits.GetFloat(307, pumpData1Offset, true);
            _device.DeviceData.PumpFEOilTemperature.Value = pumpData1Traits.GetFloat(309, pumpData1Offset, true);
            _device.DeviceData.PumpSuctionPressure.Value = pumpData1Traits.GetFloat(311, pumpData1Offset, true);
            _device.DeviceData.PumpSpeed.Value = pumpData1Traits.GetFloat(313, pumpData1Offset, true);
            _device.DeviceData.PumpRate.Value = pumpData1Traits.GetFloat(315, pumpData1Offset, true);
            _device.DeviceData.PumpTotal.Value = pumpData1Traits.GetFloat(317, pumpData1Offset, true);
            _device.DeviceData.PumpDischargePressure.Value = pumpData1Traits.GetFloat(319, pumpData1Offset, true);
            _device.DeviceData.PumpOverpressureSetpoint.Value = pumpData1Traits.GetFloat(327, pumpData1Offset, true);
            _device.DeviceData.PumpDischargePressurePrimary.Value = pumpData1Traits.GetFloat(321, pumpData1Offset, true);
            _device.DeviceData.PumpDischargePressureBackup.Value = pumpData1Traits.GetFloat(323, pumpData1Offset, true);
            _device.DeviceData.PumpHydraulicHorsePower.Value = pumpData1Traits.GetFloat(325, pumpData1Offset, true);
            _device.DeviceData.PumpTotalHoursOfOperation.Value = pumpData1Traits.GetFloat(329, pumpData1Offset, true);
            _device.DeviceData.PumpRodLoad.Value = pumpData1Traits.GetFloat(331, pumpData1Offset, true);
            _device.DeviceData.PumpRodLoadPercent.Value = pumpData1Traits.GetFloat(333, pumpData1Offset, true);
            _device.DeviceData.PumpPEGearboxPressure.Value = pumpData1Traits.GetFloat(335, pumpData1Offset, true);
            _device.DeviceData.PumpFluidTemperature.Value = pumpData1Traits.GetFloat(337, pumpData1Offset, true);
        }

        private void UpdateHydraulicData1()
        {
            var hydraulicData1Traits = _device.DeviceData.HydraulicRawDataArray;
            ushort hydraulicData1Offset = 400;
            _device.DeviceData.HydraulicCondition = hydraulicData1Traits.GetByte(400, 0, hydraulicData1Offset);
            _device.DeviceData.HydraulicError = _device.DeviceData.HydraulicCondition == 1 || _device.DeviceData.HydraulicCondition == 2;

            _device.DeviceData.HydraulicFANMode = hydraulicData1Traits.GetShort(401, hydraulicData1Offset);
            _device.DeviceData.HydraulicFANSpeed.Value = hydraulicData1Traits.GetFloat(402, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicFANChargePressure.Value = hydraulicData1Traits.GetFloat(404, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicFANWorkPressure.Value = hydraulicData1Traits.GetFloat(406, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicFANSpeedSetpoint.Value = hydraulicData1Traits.GetFloat(408, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicFANSpeedSetpoinOutput.Value = hydraulicData1Traits.GetFloat(410, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicAdditionalFAN1Mode = hydraulicData1Traits.GetShort(412, hydraulicData1Offset);
            _device.DeviceData.HydraulicAdditionalFAN2Mode = hydraulicData1Traits.GetShort(413, hydraulicData1Offset);

            _device.DeviceData.HydraulicCPumpMode = hydraulicData1Traits.GetShort(414, hydraulicData1Offset);
            _device.DeviceData.HydraulicCPumpSpeed.Value = hydraulicData1Traits.GetFloat(415, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicCPumpChargePressure.Value = hydraulicData1Traits.GetFloat(417, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicCPumpWorkPressure.Value = hydraulicData1Traits.GetFloat(419, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicCPumpSpeedSetpoint.Value = hydraulicData1Traits.GetFloat(421, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicCPumpSpeedSetpointOutput.Value = hydraulicData1Traits.GetFloat(423, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicValveBlockWorkPressure.Value = hydraulicData1Traits.GetFloat(425, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicOilTemperature.Value = hydraulicData1Traits.GetFloat(427, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicOilQuality.Value = hydraulicData1Traits.GetFloat(429, hydraulicData1Offset, true);
            _device.DeviceData.HydraulicTotalHoursOfOperation.Value = hydraulicData1Traits.GetFloat(431, hydraulicData1Offset, true);
        }
    }
}
