using FluentModbus;

using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;

using System.Diagnostics;

namespace PumpControl.Comm.SolnoNor
{
    using Commands = PumpControl.Commands.DeviceCommands.Commands;

    public partial class SolnoNorTCP : DeviceComm
    {
        async Task Work()
        {
            #region Fill data reading timer

            TokenSource.CancelAfter(3000);
            await AddConsoleCommandValues();

            #if DEBUG
            if (Device.DeviceData.IsImpactLite)
                _ = Task.Run(RequestNetworkValues);
            #endif

            DateTime lastSlowDataRead = DateTime.UtcNow;
            DateTime lastFastDataRead = DateTime.UtcNow;
            DateTime lastDiagnosticRead = DateTime.UtcNow;
            #endregion

            #region Slow data reading block - suspension of the general data sending command in progress

            await SendCommandCheckConsiderSlowData(true, false, false, false, false, true, false, false, false, false);

            DeviceConnectedOrSettingsLoaded();

            #endregion

            await SendCommandCheckConsiderSlowData(true, true, true, true, true, false, true, false, false, true);

            #region Make sure that the control command has been sent, then take control

            lastFastDataRead = DateTime.UtcNow;
            lastSlowDataRead = DateTime.UtcNow;
            lastDiagnosticRead = DateTime.UtcNow;
            Device.DeviceCommands.InsertTakeControlCommand();

            #endregion

            if (Device.DeviceData.AllowAutorate)
                Device.DeviceCommands.SendCommand(new CommandModel(Commands.WorkMode, Device.DeviceData.WorkMode));

            #region Infinity cycle while a pump operates

            PP ??= new SolnoNorTCP_PP();
            PP.Reset();

            while (!TokenSource.Token.IsCancellationRequested)
            {
                #region Prepare unit unique ID to get status via Modbus TCP Simulator

                if (Device.DeviceSettings.CommType == DeviceSettings.CommTypes.ModbusTCPSimulator && string.IsNullOrEmpty(Device.DeviceData.UnitUID))
                {
                    GetUnitUniqueID();
                }

                #endregion

                TokenSource.CancelAfter(3000);

                if (Device.DeviceCommands.GetCommandToWrite(out var commandModel))
                {
                    switch (commandModel.Command)
                    {
                        case Commands.StartEngine:

                            if (!Device.DeviceData.EngineIsRunning)
                            {
                                await SendNewCommand(new CommandModel(Commands.EngineSpeed, (float)0));
                            }

                            await NewToggleAction(commandModel);
                            await SendCommandCheckConsiderSlowData(true, false, false, false, false, false, false, false, false, false);
                            break;

                        case Commands.StopEngine:
                        case Commands.InstandNeutral:
                        case Commands.LockupInhibit:
                        case Commands.CalHighPressure:
                        case Commands.ResetTotalizer:
                        case Commands.ITRToggle:
                        case Commands.EStop:
                            await NewToggleAction(commandModel);
                            await SendCommandCheckConsiderSlowData(true, false, false, false, false, false, false, false, false, false);
                            break;

                        case Commands.ManualLockup:
                        case Commands.OverpressureShutdownMPC:
                        case Commands.OverpressureShutdownOPTA:
                        case Commands.TakeControl:
                        case Commands.DualFuelOnOff:
                        case Commands.TriggerDm11:
                            await DoToggleAction(commandModel);
                            await SendCommandCheckConsiderSlowData(true, false, false, false, false, false, false, false, false, false);
                            break;

                        case Commands.ButtonUp:
                        case Commands.ButtonDown:
                            await SendNewCommand(commandModel);
                            await SendCommandCheckConsiderSlowData(true, true, false, true, false, false, false, false, false, false);
                            break;

                        case Commands.EngineSpeed:
                            await SendNewCommand(commandModel);
                            await SendCommandCheckConsiderSlowData(true, false, false, false, false, false, false, false, false, false);
                            break;

                        case Commands.SetGear:
                            await SendSetGearCommand(commandModel);
                            await SendCommandCheckConsiderSlowData(true, false, false, false, false, false, false, false, false, false);
                            break;

                        case Commands.GearUp:
                        case Commands.GearDown:
                            if (Device.DeviceData.WorkMode == DeviceData.WorkModes.Manual)
                            {
                                await SendSetGearCommand(commandModel);
                                await SendCommandCheckConsiderSlowData(true, false, false, false, false, false, false, false, false, false);
                            }
                            break;

                        case Commands.OverpressureSetPoint:
                            await SendOverpressureSetPointCommand(model: commandModel);
                            await SendCommandCheckConsiderSlowData(true, false, false, true, false, false, false, false, false, false);
                            break;

                        case Commands.CPumpSpeed:
                        case Commands.CPumpSpeedUp:
                        case Commands.CPumpSpeedDown:
                            await SendCPumpSpeedCommand(model: commandModel);
                            await SendCommandCheckConsiderSlowData(true, true, false, true, false, false, false, false, false, false);
                            break;

                        case Commands.ConfirmDiagnosticMessages:
                            ConfirmDiagnosticMessages();
                            break;

                        case Commands.ConfirmDM1Messages:
                            ConfirmDM1Messages();
                            break;

                        case Commands.WorkMode:
                            await SendWorkModeCommand(model: commandModel);
                            break;

                        case Commands.ShiftingSchedule:
                            SendNet(commandModel);
                            break;

                        case Commands.SetRate:
                            SendSetRateCommand(commandModel, false);
                            break;

                        case Commands.HoldAutorate:
                            SendHoldAutorate(commandModel);
                            break;

                        case Commands.ResetManualGearControlMax:
                        case Commands.IncreaseManualGearControlMax:
                        case Commands.DecreaseManualGearControlMax:
                            ManualGearControl(commandModel);
                            break;

                        case Commands.ZeroSetpoint:
                            ZeroSetPoint();
                            break;

                        case Commands.PressureTestStart:
                            await SendPressureTestCommand(model: commandModel);
                            break;
                    }

                    ForwardCommandToExtensionDevices(commandModel, Device.DeviceSettings.DeviceIndex);
                }

                else
                {
                    if (DateTime.UtcNow.Subtract(lastFastDataRead).TotalMilliseconds > 500)
                    {
                        lastFastDataRead = DateTime.UtcNow;

                        if (Device.DeviceSettings.IsBoostPump)
                        {
                            await SendCommandCheckConsiderSlowData(true, true, false, true, false, false, false, false, false, false);
                        }
                        else
                        {
                            await SendCommandCheckConsiderSlowData(true, true, true, true, true, false, false, false, false, false);
                        }

                        #region PrimesX Safety Timer directly Functions (PPP, MPC, Speed Governor & HPPU)

                        #region Check Safety Timer Related Values (no matter else)

                        if (Device.DeviceData.ProtocolNumber >= 4 && Device.DeviceData.ProtocolNumber < 1000)
                        {
                            Debug.WriteLine($"Potential:{Device.DeviceData.PPValue} --- PP MPC:{Device.DeviceData.PPAnswerMPC} --- PP HPPU:{Device.DeviceData.PPAnswerHPPU}");

                            PP.MpcCheckOrCalculate(Device.DeviceData.PPValue, Device.DeviceData.PPAnswerMPC, Device.DeviceData.PPAnswerHPPU, 
                                Device.DeviceData.OverpressureSetPoint.Value, Device.DeviceData.GearControlMax, 
                            out var performMpcWrite, out var mpcValueToWrite, out var safetyTimeRunning, out _);

                            if (performMpcWrite)
                            {
                                if (mpcValueToWrite != Device.DeviceData.PPAnswerMPC)
                                {
                                    // MPC limit is not equal to the one in the Pump already -> write into it
                                    Debug.WriteLine("Schreibe MPC.");
                                    await ((FluentModbus.ModbusClient)Client).WriteSingleRegisterAsync(Device.DeviceSettings.UnitModbusId, 22, mpcValueToWrite, TokenSource.Token);
                                }
                            }

                            if (safetyTimeRunning || PP.SafetyTimerTimeout)
                            {
                                if (PP.SafetyTimerTimeout)
                                {
                                    Debug.WriteLine("Timeout");
                                    Logger.Warn("Safety Timer Timeout!");
                                }

                                if (!(Device.DeviceData.PPValue == 0 && Device.DeviceData.PPAnswerMPC == 0 && Device.DeviceData.PPAnswerHPPU == 0))
                                {
                                    Debug.WriteLine("Schreibe Primes X zurück.");
                                    var sReset = new Int16[3];

                                    await ((FluentModbus.ModbusClient)Client).WriteMultipleRegistersAsync<short>(Device.DeviceSettings.UnitModbusId, 21, sReset, TokenSource.Token);

                                    sReset = null;
                                }
                            }

                            Debug.WriteLine($"{Device.LogPrefix}{PP.LastSuccessfulCheck}");

                            if (PP.ProtocolCheckTimeout)
                            {
                                Logger.Error($"{Device.LogPrefix}Timeout: Secondary Device MODBUS-TCP Protocol escape.");
                            }
                        }
                        #endregion

                        #endregion

                    }

                    if (DateTime.UtcNow.Subtract(lastSlowDataRead).TotalMilliseconds > 1000)
                    {
                        lastSlowDataRead = DateTime.UtcNow;

                        await SendCommandCheckConsiderSlowData(false, false, false, false, false, false, false, true, true, false);
                    }

                    #region Request diagnostic/DM1 message/shutdown data from primary pump relatively slowly

                    if (DateTime.UtcNow.Subtract(lastDiagnosticRead).TotalMilliseconds > 60000)
                    {
                        lastDiagnosticRead = DateTime.UtcNow;

                        if (Device.DeviceData.IsImpactLite)
                        {
                            await SendCommandCheckConsiderSlowData(false, false, false, false, false, false, true, false, false, false);
                        }
                        else
                        {
                            await SendCommandCheckConsiderSlowData(false, false, false, false, false, false, true, false, false, true);
                        }
                    }

                    #endregion
                }

                await Task.Delay(10, TokenSource.Token);
                Device.DeviceData.ReadOrWriteData = true;

            }

            #endregion
        }
    }
}
