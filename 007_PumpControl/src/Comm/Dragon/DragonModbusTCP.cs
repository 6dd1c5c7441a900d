/*
 * Keeps a Modbus TCP session open to one pumping unit and shows its state through the shared
 * device's DeviceData. Start launches two tasks on one cancellation source. ModbusTask connects
 * and then runs MonitorThread, which writes one queued command per pass, polls the register groups
 * and toggles a heartbeat coil. KeepAliveTask only waits for that source to be cancelled and then
 * marks the device disconnected. Every read and loop pass pushes the source's cancel deadline back
 * by readTimeout, so a stalled exchange cancels both tasks. ModbusTask's finally block then
 * retries through Start until CONNECTING_FAILED_AFTER_RETRIES attempts in a row have failed.
 */
using FluentModbus;
using NLog;
using System;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Comm;
using PumpControl.Comm.SolnoNor;
using PumpControl.Models;

namespace PumpControl.Comm.Dragon;

using Commands = PumpControl.Commands.DeviceCommands.Commands;

/// <summary>
/// Device driver for one unit. The unit address is fixed at 1, and each Start builds a fresh
/// cancellation source that the socket calls, delays and restarts all share.
/// </summary>
public class DragonModbusTCP : DeviceComm
{
	private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

	/// <summary>
	/// Applied as ConnectTimeout on the client.
	/// </summary>
	private const ushort connectTimeout = 3000;

	/// <summary>
	/// Watchdog span in milliseconds passed to _CTS.CancelAfter. If no read or loop pass renews it
	/// within this time, the whole session is cancelled and reconnected.
	/// </summary>
	private const ushort readTimeout = 3000;

	private const ushort writeTimeout = 1000;

	/// <summary>
	/// Failed sessions in a row after which ModbusTask stops calling Start and sets
	/// ConnectingFailed. A successful connect resets the count.
	/// </summary>
	private const int CONNECTING_FAILED_AFTER_RETRIES = 5;

	/// <summary>
	/// Together with ENGINE_SPEED_MAX_RPM, sets the 1400 rpm span used by MapPercentageToPercent.
	/// </summary>
	private const int ENGINE_SPEED_MIN_RPM = 700;

	private const int ENGINE_SPEED_MAX_RPM = 2100;

	/// <summary>
	/// Read windows polled by GetData. Group 0 is input registers 0-99, group 1 is input registers
	/// 100-119, group 2 is holding registers 0-6, group 3 is coils 32-47 and group 4 is discrete
	/// inputs 0-31.
	/// </summary>
	public const ushort RAW_DATA0_START_REG_ADDRESS = 0;
	public const ushort RAW_DATA0_REG_LENGTH = 100;
	public const ushort RAW_DATA1_START_REG_ADDRESS = 100;
	public const ushort RAW_DATA1_REG_LENGTH = 20;
	public const ushort RAW_DATA2_START_REG_ADDRESS = 0;
	public const ushort RAW_DATA2_REG_LENGTH = 7;
	public const ushort RAW_DATA3_START_REG_ADDRESS = 32;
	public const ushort RAW_DATA3_REG_LENGTH = 16;
	public const ushort RAW_DATA4_START_REG_ADDRESS = 0;
	public const ushort RAW_DATA4_REG_LENGTH = 32;

	/// <summary>
	/// Register offsets inside the group 0 and group 1 windows. The processing methods use the same
	/// numbers as literals, so a change here does not reach them.
	/// </summary>
	public const ushort ENGINE_COOLANT_TEMPERATURE = 0;
	public const ushort ENGINE_OIL_TEMPERATURE = 1;
	public const ushort ENGINE_FUEL_TEMPERATURE = 2;
	public const ushort TRANSMISSION_OIL_TEMPERATURE = 3;
	public const ushort ENGINE_BATTERY_VOLTAGE = 4;
	public const ushort ENGINE_COOLANT_PRESSURE = 5;
	public const ushort ENGINE_FUEL_PRESSURE = 6;
	public const ushort ENGINE_OIL_PRESSURE = 7;
	public const ushort ENGINE_SPEED = 8;
	public const ushort WORKHOURS_ENGINE_RUNNING = 9;
	public const ushort ENGINE_TOTAL_HOURS_OF_OPERATION = 9;
	public const ushort WORKHOURS_TRANSMISSION_RUNNING = 10;
	public const ushort TRANSMISSION_TOTAL_HOURS_OF_OPERATION = 10;
	public const ushort ENGINE_FUEL_RATE = 14;
	public const ushort ENGINE_TOTAL_FUEL_USED = 15;
	public const ushort ENGINE_LOAD = 16;
	public const ushort ENGINE_TORQUE = 17;
	public const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK = 18;
	public const ushort TRANSMISSION_OUTPUT_SPEED = 22;
	public const ushort TRANSMISSION_RATIO = 23;
	public const ushort TRANSMISSION_INPUT_SPEED = 24;
	public const ushort TRANSMISSION_LOCKUP = 25;
	public const ushort TRANSMISSION_OIL_PRESSURE = 27;
	public const ushort PUMP_DISCHARGE_PRESSURE = 28;
	public const ushort PUMP_DISCHARGE_PRESSURE_PRIMARY = 28;
	public const ushort PUMP_PE_LUBE_OIL_PRESSURE = 29;
	public const ushort PUMP_PE_LUBE_OIL_TEMPERATURE = 30;
	public const ushort PUMP_RATE = 31;
	public const ushort PUMP_TOTAL = 32;
	public const ushort HYDRAULIC_FAN_SPEED = 33;
	public const ushort PUMP_OVERPRESSURE_SETPOINT = 34;
	public const ushort TRANSMISSION_OIL_TEMPERATURE_TORQUE_CONVERTER = 42;
	public const ushort TRANSMISSION_CURRENT_GEAR_FEEDBACK_ACTUAL = 43;
	public const ushort TRANSMISSION_REQUESTED_GEAR = 44;
	public const ushort ENGINE_SPEED_SETPOINT_RPM = 46;
	public const ushort TRANSMISSION_CUURENT_GEAR_FEEDBACK_SET = 90;
	public const ushort GEAR_CONTROL_MAX = 94;
	public const ushort ENGINE_SPN_1 = 50;
	public const ushort ENGINE_FMI_1 = 60;
	public const ushort ENGINE_OC_1 = 60;
	public const ushort TRANSMISSION_ACTIVE_SPN_1 = 100;
	public const ushort TRANSMISSION_NON_ACTIVE_SPN_1 = 100;
	public const ushort TRANSMISSION_ACTIVE_FMI_1 = 105;
	public const ushort TRANSMISSION_NON_ACTIVE_FMI_1 = 105;

	/// <summary>
	/// Holding register addresses written by the speed, overpressure and gear setters. Group 2
	/// reads back offsets 0 and 6.
	/// </summary>
	public const ushort ENGINE_SPEED_CONTROL = 0;
	public const ushort OVERPRESSURE_SETPOINT = 5;
	public const ushort GEAR_CONTROL = 6;

	/// <summary>
	/// Coil addresses written with WriteSingleCoilAsync. They fall inside the coil window 32-47
	/// that group 3 reads back.
	/// </summary>
	public const ushort CONNECT_BIT = 35;
	public const ushort START_ENGINE_BIT = 36;
	public const ushort STOP_ENGINE_BIT = 37;
	public const ushort PRESSURE_CALIBRATE_BIT = 38;
	public const ushort RESET_TOTAL_BIT = 39;
	public const ushort INSTANT_NEUTRAL_BIT = 40;
	public const ushort E_STOP_BIT = 41;
	public const ushort HEARTBEAT_BIT = 45;
	public const ushort LOCKUP_INHIBIT_BIT = 46;

	/// <summary>
	/// Bit positions inside the discrete-input words that ProcessGroup4Data checks.
	/// </summary>
	public const ushort PE_LUBE_ERROR_STOP_BIT = 9;
	public const ushort OVERPRESSURE_ACTIVE_BIT = 14;
	public const ushort CONNECTED_BIT = 0;
	public const ushort WARMUP_IND_BIT = 4;
	public const ushort LOCKUP_INHIBIT_IND_BIT = 13;

	/// <summary>
	/// One client shared by the poll loop, the command writers and the public
	/// SetOverpressureSetpoint. Reads are also bounded by the _CTS watchdog.
	/// </summary>
	private readonly ModbusTcpClient _modBusClient = new ModbusTcpClient { ConnectTimeout = connectTimeout, ReadTimeout = 1000, WriteTimeout = writeTimeout };

	private readonly ModbusEndianness _endianness = ModbusEndianness.BigEndian;

	/// <summary>
	/// Set by Stop before cancelling. Both tasks' finally blocks read it to tell a requested
	/// shutdown from a lost connection, and only the latter retries or shows a disconnect error.
	/// </summary>
	private bool stopRequested = false;

	/// <summary>
	/// Counts failed sessions since the last successful connect. Start does not reset it, so the
	/// count persists across the retry restarts.
	/// </summary>
	private int _noOfConnectionAttempts = 0;

	private SolnoNorDM1Mess _dm1Messages = new SolnoNorDM1Mess();

	/// <summary>
	/// Last value written to the heartbeat coil. It flips on every heartbeat write, so the
	/// controller sees the coil change about every 3 s.
	/// </summary>
	private bool _heartBeat = false;

	private GoesMessUnits _messUnits = new GoesMessUnits();

	private readonly Device _device;
	/// <summary>
	/// Replaced on every Start. Stop, the watchdog and any in-flight call all act through the
	/// current instance.
	/// </summary>
	private CancellationTokenSource _CTS;


	/// <summary>
	/// Starts with a cleared failure state. The Modbus unit id is forced to 1 whatever the settings
	/// held.
	/// </summary>
	public DragonModbusTCP(Device device): base(device)
	{
		_device = device;
		device.DeviceSettings.UnitModbusId = 1;
        
		ReCreateConnectionSucceded();
	}


	

	/// <summary>
	/// Can be called by the owner and also by ModbusTask's finally block for a retry. Each call
	/// makes a new token source, so tasks from an earlier session keep the old token they captured.
	/// </summary>
	public override void Start()
	{
		Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.DeviceCommunicationStart);
		Logger.Info(_device.LogPrefix + PumpControl.Lang.Lang.DeviceCommunicationStart);
		_CTS = new CancellationTokenSource();
		_CTS.Token.ThrowIfCancellationRequested();
		stopRequested = false;
		// Both tasks get the same token. Cancelling it stops the poll loop and fires
		// KeepAliveTask's cleanup together.
		Task.Run(ModbusTask, _CTS.Token);
		Task.Run(KeepAliveTask, _CTS.Token);
	}

	/// <summary>
	/// Queues a TakeControl clear for the controller and then cancels. Setting stopRequested first
	/// makes both finally blocks skip the reconnect and disconnect-error path.
	/// </summary>
	public override void Stop()
	{
		_device.DeviceCommands.SendCommand(new CommandModel (Commands.TakeControl, CommandModes.Clear));
		stopRequested = true;
		_CTS.Cancel(throwOnFirstException: false);
	}

	public override void DeviceConnectedOrSettingsLoaded()
	{
		OnDeviceCommSettingsLoaded();
	}

	/// <summary>
	/// Queued for the command loop, which writes it between polls on the one Modbus client and then
	/// refreshes the read-back registers.
	/// </summary>
	public override void SetOverpressureSetpoint(CommandModel commandModel)
	{
		_device.DeviceCommands.AddCommandToQueue(commandModel);
	}

	/// <summary>
	/// Watches the session token. The delay loop only ends through cancellation, either from Stop
	/// or from the watchdog deadline set by CancelAfter, and the empty catch swallows that
	/// cancellation.
	/// </summary>
	private async void KeepAliveTask()
	{
		try
		{
			while (!_CTS.Token.IsCancellationRequested)
			{
				await Task.Delay(100, _CTS.Token);
			}
		}
		catch
		{
		}
		finally
		{
			// Only an unrequested end counts as a lost link. The flags and message are cleared and
			// the socket closed so the stuck read in ModbusTask is released.
			if (!stopRequested)
			{
				_device.DeviceData.Connected = false;
				_device.DeviceData.ReadOrWriteData = false;
				_device.DeviceData.ErrorMessage = _device.LogPrefix + PumpControl.Lang.Lang.RC_DevicesDisconnected;
				Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.ModbusTask_stopped);
				Logger.Info(_device.LogPrefix + PumpControl.Lang.Lang.ModbusTask_stopped_CR);
				_modBusClient.Disconnect();
			}
			else
			{
				Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.ModbusTask_stopped_StopRequested);
			}
		}
	}

	/// <summary>
	/// One connection session. Any exception, including the watchdog's OperationCanceledException,
	/// ends it, and the finally block decides whether to retry.
	/// </summary>
	private async Task ModbusTask()
	{
		try
		{
			// Connect reports failure only by throwing, so the Connected check below is false only
			// if something else cleared the flag.
			Connect();
			if (_device.DeviceData.Connected)
			{
				// Resets the failure counter now that the socket is up, so a later drop gets a
				// fresh set of five retries.
				ReCreateConnectionSucceded();
				Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.DevicesConnnected);
				Logger.Info(_device.LogPrefix + PumpControl.Lang.Lang.DevicesConnnected);
				await MonitorThread();
			}
		}
		catch (OperationCanceledException)
		{
			Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.ModbusTask_Cancelled);
		}
		catch (Exception ex)
		{
			Logger.Error(ex, _device.LogPrefix + PumpControl.Lang.Lang.ConnectionError);
			_device.DeviceData.ErrorMessage = _device.LogPrefix + PumpControl.Lang.Lang.ConnectionError + Environment.NewLine + ex.Message;
		}
		finally
		{
			// Runs on every exit path, including a normal loop end, so the UI never keeps showing
			// a live link after the session.
			_device.DeviceData.Connected = false;
			_device.DeviceData.ReadOrWriteData = false;
			if (!stopRequested)
			{
				_noOfConnectionAttempts++;
				Logger.Info(_device.LogPrefix + PumpControl.Lang.Lang.ConnectionAttempt + _noOfConnectionAttempts + PumpControl.Lang.Lang.ConnectionAttemptFailed);
				// Example: with five failed sessions in a row the counter reaches 5,
				// ConnectingFailed is set, and no further Start happens until the owner starts
				// again.
				if (_noOfConnectionAttempts >= CONNECTING_FAILED_AFTER_RETRIES)
				{
					_device.DeviceData.ConnectingFailed = true;
					Logger.Error(_device.LogPrefix + PumpControl.Lang.Lang.ConnectingFailedAfterRetries);
					Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.ConnectingFailedAfterRetries);
				}
				else
				{
					Logger.Error(_device.LogPrefix + PumpControl.Lang.Lang.Reconnecting);
					Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.Reconnecting);
					// Waits one second before retrying so a refused connect does not spin. Start
					// then builds a new token source and both tasks again.
					await Task.Delay(1000);
					Start();
				}
			}
			else
			{
				Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.ConnectionTask_stopped_StopRequested);
			}
		}
	}

	/// <summary>
	/// Parses the configured IP and opens the socket. A bad address or a refused connect throws to
	/// ModbusTask. Connected is set only after the MAC lookup has also returned, and the true
	/// result carries no information.
	/// </summary>
	private bool Connect()
	{
		_device.DeviceData.Connected = false;
		Debug.WriteLine(_device.LogPrefix + PumpControl.Lang.Lang.DeviceCommunicationConnecting);
		Logger.Info(_device.LogPrefix + PumpControl.Lang.Lang.DeviceCommunicationConnecting);
		_device.DeviceData.ErrorMessage = _device.LogPrefix + PumpControl.Lang.Lang.DeviceCommunicationConnecting;
		_modBusClient.Connect(new IPEndPoint(IPAddress.Parse(_device.DeviceSettings.IP), _device.DeviceSettings.Port), _endianness);
		GetUnitUniqueID();
		_device.DeviceData.Connected = true;
		return true;
	}

	/// <summary>
	/// Clears the retry state. It is called both from the constructor and after each successful
	/// connect.
	/// </summary>
	internal void ReCreateConnectionSucceded()
	{
		_noOfConnectionAttempts = 0;
		_device.DeviceData.ConnectingFailed = false;
	}

	/// <summary>
	/// Main session loop. It arms the watchdog, does a full first read and announces the loaded
	/// settings, then takes control. Each pass then either writes one queued command or polls every
	/// group if more than 500 ms have passed since the last poll.
	/// </summary>
	private async Task MonitorThread()
	{
		// Arms the watchdog before the first read, so a unit that accepts the socket but never
		// answers is cancelled after readTimeout.
		_CTS.CancelAfter(readTimeout);
		await GetData();
		DeviceConnectedOrSettingsLoaded();
		DateTime lastDataRead = DateTime.Now;
		DateTime lastHeartBeat = DateTime.Now;
		// Queues a TakeControl clear, which this loop then writes as the first command.
		_device.DeviceCommands.SendCommand(new CommandModel(Commands.TakeControl, CommandModes.Clear));

		while (!_CTS.Token.IsCancellationRequested)
		{
			// Renews the deadline on every pass. The cancel only fires when one pass, including
			// its awaited writes and reads, takes longer than readTimeout.
			_CTS.CancelAfter(readTimeout);
			// Only one queued command is handled per pass. While commands keep coming the periodic
			// full poll is skipped, and only the partial refresh after each write runs.
			if (_device.DeviceCommands.GetCommandToWrite(out CommandModel command))
			{
				switch (command.Command)
				{
					case Commands.TakeControl:
						await SetConnectBitAsync(command);
						break;
					case Commands.StartEngine:
						// Before the start bit is written, a stopped engine gets a 0 % speed
						// setpoint (raw 10 after conversion), so it starts at the bottom of the
						// range.
						if (!_device.DeviceData.EngineIsRunning)
						{
							float engineSpeed = 0f;
							await SetEngineSpeedASync(new CommandModel(Commands.EngineSpeed, engineSpeed));
						}
						await SetStartBitAsync(command);
						// Rereads only the coils and discrete inputs (groups 3 and 4), where the
						// engine and stop bits show up.
						await GetData(false, false, false, true, true);
						break;
					case Commands.StopEngine:
						await SetStopBitAsync(command);
						await GetData(false, false, false, true, true);
						break;
					case Commands.EStop:
						await SetEStopBitAsync(command);
						await GetData(false, false, false, true, true);
						break;
					case Commands.EngineSpeed:
					case Commands.ButtonUp:
					case Commands.ButtonDown:
						await SetEngineSpeedASync(command);
						await GetData(false, false, true, false, true);
						break;
					case Commands.GearUp:
					case Commands.GearDown:
					case Commands.SetGear:
						await SetGearASync(command);
						await GetData(false, false, true, false, true);
						break;
					case Commands.OverpressureSetPoint:
						await SetOverpressureSetpointAsync(command);
						await GetData(false, false, true, false, true);
						break;
					case Commands.InstandNeutral:
						await SetInstantNeutralBitAsync(command);
						break;
					case Commands.ConfirmDiagnosticMessages:
						ConfirmDiagnosticMessages();
						break;
					case Commands.ConfirmDM1Messages:
						ConfirmDM1Messages();
						break;
					case Commands.ResetTotalizer:
						await SetResetTotalBitAsync(command);
						break;
					case Commands.LockupInhibit:
						await SetLockupInhibitBitAsync(command);
						break;
					case Commands.CalHighPressure:
						await SetPressureCalibrateBitAsync(command);
						break;
					case Commands.ITRToggle:
					case Commands.CPumpSpeed:
					case Commands.CPumpSpeedUp:
					case Commands.CPumpSpeedDown:
						break;
				}

				// Every command, handled here or not, is also passed on to the extension devices
				// with this unit's index.
				ForwardCommandToExtensionDevices(command, _device.DeviceSettings.DeviceIndex);
			}
			else if ((DateTime.Now - lastDataRead).TotalMilliseconds > 500)
			{
				// Timer-driven full poll. It runs only on passes without a pending command.
				lastDataRead = DateTime.Now;
				await GetData();
			}

			// The heartbeat runs on its own 3 s timer whether or not a command was written this
			// pass.
			if ((DateTime.Now - lastHeartBeat).TotalMilliseconds >= 3000)
			{
				lastHeartBeat = DateTime.Now;
				await SetHeartBeatBitAsync();
			}

			await Task.Delay(10, _CTS.Token);
			// Set after every completed pass, so it means at least one full loop has finished
			// since the last connect.
			_device.DeviceData.ReadOrWriteData = true;
		}
	}

	/// <summary>
	/// The coil setters share one pattern: Set writes true, Clear writes false, and any other mode
	/// writes nothing unless a branch handles it.
	/// </summary>
	private async Task SetConnectBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, CONNECT_BIT, true, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, CONNECT_BIT, false, _CTS.Token);
		}
	}

	private async Task SetResetTotalBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, RESET_TOTAL_BIT, true, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, RESET_TOTAL_BIT, false, _CTS.Token);
		}
	}

	private async Task SetPressureCalibrateBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, PRESSURE_CALIBRATE_BIT, true, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, PRESSURE_CALIBRATE_BIT, false, _CTS.Token);
		}
	}

	private async Task SetInstantNeutralBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, INSTANT_NEUTRAL_BIT, true, _CTS.Token);
			float engineSpeed = 0f;
			await SetEngineSpeedASync(new CommandModel(Commands.EngineSpeed, engineSpeed));
			short gear = 0;
			await SetGearASync(new CommandModel(Commands.SetGear, gear));
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, INSTANT_NEUTRAL_BIT, false, _CTS.Token);
		}
	}

	private async Task SetLockupInhibitBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, LOCKUP_INHIBIT_BIT, true, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, LOCKUP_INHIBIT_BIT, false, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Toggle)
		{
			// Toggle writes nothing itself. It queues a new LockupInhibit command in SetAndRelease
			// mode with value 500, which comes back through the command queue on a later pass.
			_device.DeviceCommands.SendCommand(new CommandModel(Commands.LockupInhibit, CommandModes.SetAndRelease, 500));
		}
	}

	/// <summary>
	/// Flips the stored level before writing, so successive calls alternate true, false, true.
	/// </summary>
	private async Task SetHeartBeatBitAsync()
	{
		_heartBeat = !_heartBeat;
		await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, HEARTBEAT_BIT, _heartBeat, _CTS.Token);
	}

	/// <summary>
	/// The start coil is written only while the last read shows the engine stopped, so a repeated
	/// Set on a running engine sends nothing.
	/// </summary>
	private async Task SetStartBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			if (!_device.DeviceData.EngineIsRunning)
			{
				await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, START_ENGINE_BIT, true, _CTS.Token);
			}
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, START_ENGINE_BIT, false, _CTS.Token);
		}
	}

	private async Task SetStopBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, STOP_ENGINE_BIT, true, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, STOP_ENGINE_BIT, false, _CTS.Token);
		}
	}

	private async Task SetEStopBitAsync(CommandModel data)
	{
		if (data.Mode == CommandModes.Set)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, E_STOP_BIT, true, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Clear)
		{
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, E_STOP_BIT, false, _CTS.Token);
		}
		else if (data.Mode == CommandModes.Toggle)
		{
			// Toggle writes the opposite of the E-stop state from the last coil read, so its
			// result depends on how fresh that read was.
			await _modBusClient.WriteSingleCoilAsync(_device.DeviceSettings.UnitModbusId, E_STOP_BIT, !_device.DeviceData.EStop, _CTS.Token);
		}
	}

	/// <summary>
	/// Works out a target speed in percent, clamps it to 0-100 and writes it as one raw value to
	/// holding register ENGINE_SPEED_CONTROL.
	/// </summary>
	private async Task SetEngineSpeedASync(CommandModel data)
	{
		// EngineSpeed carries an absolute percent. ButtonUp and ButtonDown carry a step added to
		// or taken from the last read-back setpoint. Example: read-back 40 with a ButtonUp of 5
		// gives 45, which is written as round(45 * 8.4 + 10) = 388.
		float speed = data.Command switch
		{
			Commands.EngineSpeed => (float)data.Value,
			Commands.ButtonUp => _device.DeviceData.EngineSpeedControl.Value + (float)data.Value,
			Commands.ButtonDown => _device.DeviceData.EngineSpeedControl.Value - (float)data.Value,
			_ => (float)data.Value,
		};

		// Clamping comes before conversion, so the raw value always lies between 10 (0 %) and 850
		// (100 %).
		if (speed > 100f)
			speed = 100f;
		if (speed < 0f)
			speed = 0f;

		short[] values = new short[] { ConvertPercentToRpm(speed) };
		await _modBusClient.WriteMultipleRegistersAsync(_device.DeviceSettings.UnitModbusId, ENGINE_SPEED_CONTROL, values, _CTS.Token);
	}

	/// <summary>
	/// The command value is cast to short, which drops the fraction (5000.7 becomes 5000). It is
	/// written unscaled to OVERPRESSURE_SETPOINT.
	/// </summary>
	private async Task SetOverpressureSetpointAsync(CommandModel data)
	{
		short[] values = new short[] { (short)(float)data.Value };
		await _modBusClient.WriteMultipleRegistersAsync(_device.DeviceSettings.UnitModbusId, OVERPRESSURE_SETPOINT, values, _CTS.Token);
	}

	/// <summary>
	/// Works out a gear level, encodes it with GetLevelValueSigned and writes it to GEAR_CONTROL.
	/// </summary>
	private async Task SetGearASync(CommandModel data)
	{
		// While the read-back gear is negative (the encoded -2 or -3 levels), GearUp is ignored.
		if (data.Command == Commands.GearUp && _device.DeviceData.GearControl < 0)
			return;

		// GearUp stops at GearControlMax and GearDown stops at 0. SetGear takes the command value
		// as given. Example: GearControl 3 with max 9 and GearUp gives 4, which is written as 129.
		short gear = data.Command switch
		{
			Commands.GearUp => _device.DeviceData.GearControl < _device.DeviceData.GearControlMax ? (short)(_device.DeviceData.GearControl + 1) : _device.DeviceData.GearControl,
			Commands.GearDown => _device.DeviceData.GearControl > 0 ? (short)(_device.DeviceData.GearControl - 1) : _device.DeviceData.GearControl,
			_ => (short)data.Value,
		};

		short[] values = new short[] { GetLevelValueSigned(gear) };
		await _modBusClient.WriteMultipleRegistersAsync(_device.DeviceSettings.UnitModbusId, GEAR_CONTROL, values, _CTS.Token);
	}

	/// <summary>
	/// Reads the chosen groups in order. Each result is stored in DeviceData before it is
	/// processed, so the processing methods always work on the newest buffer of their own group.
	/// </summary>
	private async Task GetData(bool getGroup0 = true, bool getGroup1 = true, bool getGroup2 = true, bool getGroup3 = true, bool getGroup4 = true)
	{
		if (getGroup0)
		{
			// Each group renews the watchdog before its read, so a full five-group poll can last
			// longer than readTimeout as long as no single read does.
			_CTS.CancelAfter(readTimeout);
			_device.DeviceData.RawDataArray0 = await _modBusClient.ReadInputRegistersAsync<ushort>(_device.DeviceSettings.UnitModbusId, RAW_DATA0_START_REG_ADDRESS, RAW_DATA0_REG_LENGTH, _CTS.Token);
			ProcessGroup0Data();
		}

		if (getGroup1)
		{
			_CTS.CancelAfter(readTimeout);
			_device.DeviceData.RawDataArray1 = await _modBusClient.ReadInputRegistersAsync<ushort>(_device.DeviceSettings.UnitModbusId, RAW_DATA1_START_REG_ADDRESS, RAW_DATA1_REG_LENGTH, _CTS.Token);
			ProcessGroup1Data();
		}

		if (getGroup2)
		{
			_CTS.CancelAfter(readTimeout);
			_device.DeviceData.RawDataArray2 = await _modBusClient.ReadHoldingRegistersAsync<ushort>(_device.DeviceSettings.UnitModbusId, RAW_DATA2_START_REG_ADDRESS, RAW_DATA2_REG_LENGTH, _CTS.Token);
			ProcessGroup2Data();
		}

		if (getGroup3)
		{
			_CTS.CancelAfter(readTimeout);
			_device.DeviceData.RawDataArray3 = await _modBusClient.ReadCoilsAsync(_device.DeviceSettings.UnitModbusId, RAW_DATA3_START_REG_ADDRESS, RAW_DATA3_REG_LENGTH, _CTS.Token);
			ProcessGroup3Data();
		}

		if (getGroup4)
		{
			_CTS.CancelAfter(readTimeout);
			_device.DeviceData.RawDataArray4 = await _modBusClient.ReadDiscreteInputsAsync(_device.DeviceSettings.UnitModbusId, RAW_DATA4_START_REG_ADDRESS, RAW_DATA4_REG_LENGTH, _CTS.Token);
			ProcessGroup4Data();
		}
	}

	/// <summary>
	/// Assigns every channel its unit and the unit's name in the configured language. It must run
	/// before the values are shown with their units.
	/// </summary>
	public override void InitChannelSettings()
	{
		_device.DeviceData.EngineSpeedControl.SetUnit(Units.Percentage, GetUnitTranslation(Units.Percentage));
		_device.DeviceData.OverpressureSetPoint.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.WorkhoursEngineRunning.SetUnit(Units.hours, GetUnitTranslation(Units.hours));
		_device.DeviceData.WorkhoursTransmissionRunning.SetUnit(Units.hours, GetUnitTranslation(Units.hours));
		_device.DeviceData.EngineSpeed.SetUnit(Units.RPM, GetUnitTranslation(Units.RPM));
		_device.DeviceData.EngineSpeedSetpoint.SetUnit(Units.Percentage, GetUnitTranslation(Units.Percentage));
		_device.DeviceData.EngineTorque.SetUnit(Units.Percentage, GetUnitTranslation(Units.Percentage));
		_device.DeviceData.EngineLoad.SetUnit(Units.Percentage, GetUnitTranslation(Units.Percentage));
		_device.DeviceData.EngineOilPressure.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.EngineOilTemperature.SetUnit(Units.degF, GetUnitTranslation(Units.degF));
		_device.DeviceData.EngineCoolantPressure.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.EngineCoolantTemperature.SetUnit(Units.degF, GetUnitTranslation(Units.degF));
		_device.DeviceData.EngineFuelPressure.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.EngineFuelTemperature.SetUnit(Units.degF, GetUnitTranslation(Units.degF));
		_device.DeviceData.EngineFuelRate.SetUnit(Units.gph, GetUnitTranslation(Units.gph));
		_device.DeviceData.EngineTotalFuelUsed.SetUnit(Units.gal, GetUnitTranslation(Units.gal));
		_device.DeviceData.EngineBatteryVoltage.SetUnit(Units.Voltage, GetUnitTranslation(Units.Voltage));
		_device.DeviceData.EngineTotalHoursOfOperation.SetUnit(Units.hours, GetUnitTranslation(Units.hours));
		_device.DeviceData.TransmissionOilPressure.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.TransmissionOilTemperature.SetUnit(Units.degF, GetUnitTranslation(Units.degF));
		_device.DeviceData.TransmissionOilTemperatureTorqueConverter.SetUnit(Units.degF, GetUnitTranslation(Units.degF));
		_device.DeviceData.TransmissionInputSpeed.SetUnit(Units.RPM, GetUnitTranslation(Units.RPM));
		_device.DeviceData.TransmissionOutputSpeed.SetUnit(Units.RPM, GetUnitTranslation(Units.RPM));
		_device.DeviceData.TransmissionRatio.SetUnit(Units.Ratio, GetUnitTranslation(Units.Ratio));
		_device.DeviceData.TransmissionTotalHoursOfOperation.SetUnit(Units.hours, GetUnitTranslation(Units.hours));
		_device.DeviceData.PumpPELubeOilPressure.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.PumpPELubeOilTemperature.SetUnit(Units.degF, GetUnitTranslation(Units.degF));
		_device.DeviceData.PumpRate.SetUnit(Units.bblmin, GetUnitTranslation(Units.bblmin));
		_device.DeviceData.PumpTotal.SetUnit(Units.bbl, GetUnitTranslation(Units.bbl));
		_device.DeviceData.PumpDischargePressure.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.PumpDischargePressurePrimary.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.PumpOverpressureSetpoint.SetUnit(Units.PSI, GetUnitTranslation(Units.PSI));
		_device.DeviceData.HydraulicFANSpeed.SetUnit(Units.Percentage, GetUnitTranslation(Units.Percentage));
	}

	/// <summary>
	/// Uses the MAC address the helper finds for the configured IP as the unit's unique id. Connect
	/// calls it right after the socket opens.
	/// </summary>
	public override void GetUnitUniqueID()
	{
		_device.DeviceData.UnitUID = Helper.GetMacAddress(_device.DeviceSettings.IP);
	}

	private string GetUnitTranslation(string unit)
	{
		return _messUnits.GetUnitTranslation(unit, _device.DeviceSettings.Language);
	}

	/// <summary>
	/// Decodes the group 0 input registers into DeviceData and then refreshes the engine fault
	/// list, which reads the same buffer.
	/// </summary>
	private void ProcessGroup0Data()
	{
		Memory<ushort> memory = _device.DeviceData.RawDataArray0;
		ushort start = 0;
		// Register 94 holds the encoded top gear. Zero or negative raw values, or raw values that
		// decode to zero or less, fall back to 9. Example: raw 131 decodes to 6, while raw 100
		// decodes to 0 and so gives 9.
		short gearControlMax = Helper.GetShort(memory, 94, start);
		short num2 = ((gearControlMax > 0) ? GetLevelValue(gearControlMax) : ((short)9));
		_device.DeviceData.GearControlMax = ((num2 > 0) ? num2 : ((short)9));
		_device.DeviceData.EngineSpeed.Value = Helper.ConvertShortToFloat(memory, 8, start);
		// Above 400 rpm the engine counts as running. StartEngine and SetStartBitAsync depend on
		// this flag.
		_device.DeviceData.EngineIsRunning = _device.DeviceData.EngineSpeed.Value > 400f;
		// While a start or stop press is pending, EngineIsEnabled keeps its value, so the speed
		// reading does not override the press.
		if ((!_device.DeviceData.StartEngineIsPressed) && (!_device.DeviceData.StopEngineIsPressed))
		{
			_device.DeviceData.EngineIsEnabled = _device.DeviceData.EngineIsRunning;
		}

		_device.DeviceData.EngineSpeedSetpointRpm.Value = Helper.ConvertShortToFloat(memory, 46, start);
		_device.DeviceData.EngineTorque.Value = Helper.ConvertShortToFloat(memory, 17, start, 0.01f);
		_device.DeviceData.EngineLoad.Value = Helper.ConvertShortToFloat(memory, 16, start, 0.01f);
		_device.DeviceData.EngineOilPressure.Value = Helper.ConvertShortToFloat(memory, 7, start, 0.01f);
		_device.DeviceData.EngineOilTemperature.Value = Helper.ConvertShortToFloat(memory, 1, start, 0.01f);
		_device.DeviceData.EngineCoolantPressure.Value = Helper.ConvertShortToFloat(memory, 5, start, 0.01f);
		_device.DeviceData.EngineCoolantTemperature.Value = Helper.ConvertShortToFloat(memory, 0, start, 0.01f);
		_device.DeviceData.EngineFuelPressure.Value = Helper.ConvertShortToFloat(memory, 6, start, 0.01f);
		_device.DeviceData.EngineFuelTemperature.Value = Helper.ConvertShortToFloat(memory, 2, start, 0.01f);
		_device.DeviceData.EngineFuelRate.Value = Helper.ConvertShortToFloat(memory, 14, start, 0.01f);
		_device.DeviceData.EngineTotalFuelUsed.Value = Helper.ConvertShortToFloat(memory, 15, start);
		_device.DeviceData.EngineBatteryVoltage.Value = Helper.ConvertShortToFloat(memory, 4, start, 0.01f);
		_device.DeviceData.EngineTotalHoursOfOperation.Value = Helper.ConvertShortToFloat(memory, 9, start);
		_device.DeviceData.TransmissionOilPressure.Value = Helper.ConvertShortToFloat(memory, 27, start, 0.1f);
		_device.DeviceData.TransmissionOilTemperature.Value = Helper.ConvertShortToFloat(memory, 3, start, 0.01f);
		_device.DeviceData.TransmissionOilTemperatureTorqueConverter.Value = Helper.ConvertShortToFloat(memory, 42, start, 0.1f);
		_device.DeviceData.TransmissionInputSpeed.Value = Helper.ConvertShortToFloat(memory, 24, start);
		_device.DeviceData.TransmissionOutputSpeed.Value = Helper.ConvertShortToFloat(memory, 22, start);
		_device.DeviceData.TransmissionRatio.Value = Helper.ConvertShortToFloat(memory, 23, start, 0.001f);
		_device.DeviceData.TransmissionRequestedGear = GetLevelValue(Helper.GetShort(memory, 44, start));
		_device.DeviceData.TransmissionCurrentGearFeedback = GetLevelValue(Helper.GetShort(memory, 18, start));
		_device.DeviceData.TransmissionCurrentGearFeedbackSet = GetLevelValue(Helper.GetShort(memory, 90, start));
		_device.DeviceData.TransmissionCurrentGearFeedbackActual = GetLevelValue(Helper.GetShort(memory, 43, start));
		// A raw lockup value of 2 becomes 4 and any other raw value becomes 2.
		_device.DeviceData.TransmissionLockup = ((Helper.GetShort(memory, 25, start) == 2) ? ((short)4) : ((short)2));
		_device.DeviceData.TransmissionLockupHighlight = _device.DeviceData.TransmissionLockup == 4;
		_device.DeviceData.TransmissionLockupInhibitHighlight = _device.DeviceData.LockupInhibit;
		_device.DeviceData.TransmissionTotalHoursOfOperation.Value = Helper.ConvertShortToFloat(memory, 10, start);
		_device.DeviceData.PumpPELubeOilPressure.Value = Helper.ConvertShortToFloat(memory, 29, start, 0.1f);
		_device.DeviceData.PumpPELubeOilTemperature.Value = Helper.ConvertShortToFloat(memory, 30, start, 0.01f);
		_device.DeviceData.PumpRate.Value = Helper.ConvertShortToFloat(memory, 31, start, 0.001f);
		_device.DeviceData.PumpTotal.Value = Helper.ConvertShortToFloat(memory, 32, start, 0.1f);
		_device.DeviceData.PumpDischargePressure.Value = Helper.ConvertShortToFloat(memory, 28, start);
		_device.DeviceData.PumpOverpressureSetpoint.Value = Helper.ConvertShortToFloat(memory, 34, start);
		_device.DeviceData.PumpDischargePressurePrimary.Value = Helper.ConvertShortToFloat(memory, 28, start);
		_device.DeviceData.HydraulicFANSpeed.Value = Helper.ConvertShortToFloat(memory, 33, start, 0.01f);
		// Runs after the whole buffer is decoded. The engine fault codes are in the same registers
		// 50-69 of this group.
		EvaluateEngineDM1Messages();
	}

	private void ProcessGroup1Data()
	{
		EvaluateTransmissionDM1Messages();
	}

	private void ProcessGroup2Data()
	{
		Memory<ushort> memory = _device.DeviceData.RawDataArray2;
		ushort start = 0;
        // Reads back the speed setpoint in percent from the raw holding register. Example: raw 430
        // gives (430 - 10) / 8.4 = 50. ButtonUp and ButtonDown build their steps on this value.
        _device.DeviceData.EngineSpeedControl.Value = ConvertPercentToRpm(Helper.GetShort(memory, 0, start));
		_device.DeviceData.GearControl = GetLevelValue(Helper.GetShort(memory, 6, start));
	}

	/// <summary>
	/// The 16 coils arrive as packed bytes. Casting pairs them into one 16-bit word in host byte
	/// order, and E-stop is taken from that word.
	/// </summary>
	private void ProcessGroup3Data()
	{
		// ToArray copies the cast span, so the array stays valid after the span is gone.
		ushort[] array = MemoryMarshal.Cast<byte, ushort>(_device.DeviceData.RawDataArray3.Span).ToArray();
		_device.DeviceData.EStop = Helper.CheckBit(array[0], 41);
	}

	/// <summary>
	/// The 32 discrete inputs become two 16-bit words. Overpressure comes from word 0, and the
	/// connected, warm-up and lockup-inhibit indicators come from word 1.
	/// </summary>
	private void ProcessGroup4Data()
	{
		// CheckBit gets word 0 or word 1 with a bit number inside that word.
		ushort[] array = MemoryMarshal.Cast<byte, ushort>(_device.DeviceData.RawDataArray4.Span).ToArray();
		_device.DeviceData.OverpressureActive = Helper.CheckBit(array[0], 14);
		_device.DeviceData.IsActive = Helper.CheckBit(array[1], 0);
		_device.DeviceData.CanControl = _device.DeviceData.IsActive;
		_device.DeviceData.WarmUpInd = Helper.CheckBit(array[1], 4);
		_device.DeviceData.LockupInhibit = Helper.CheckBit(array[1], 13);
    }

	/// <summary>
	/// Decodes a gear level. 123 is -3, 124 is -2, values from 125 up are offset by 125 (127 gives
	/// 2), and anything else gives 0.
	/// </summary>
	private short GetLevelValue(short valueSigned)
	{
        return valueSigned switch
		{
			123 => -3, 
			124 => -2, 
			>= 125 => (short)(valueSigned - 125), 
			_ => 0, 
		};
    }

	/// <summary>
	/// Encodes a gear level for writing, the inverse of GetLevelValue for -3, -2 and levels of 0 or
	/// more. Any other negative value is written as 0.
	/// </summary>
	private short GetLevelValueSigned(short value)
	{
		return value switch
		{
			-3 => 123, 
			-2 => 124, 
			>= 0 => (short)(value + 125), 
			_ => 0, 
		};
	}

    /// <summary>
    /// Percent to raw register value. Example: 50 gives 50 * 8.4 + 10 = 430. Math.Round with no
    /// mode rounds halves to even.
    /// </summary>
    private short ConvertPercentToRpm(float speed) {
        return (short)Math.Round(speed * 8.4f + 10f, 0); // with some rounding
    }

    /// <summary>
    /// Raw register value back to percent, the inverse of the overload above. Example: raw 850
    /// gives (850 - 10) / 8.4 = 100.
    /// </summary>
    private float ConvertPercentToRpm(short speed) {
        return (float)Math.Round((speed - 10f) / 8.4f, 0); // with some rounding
    }

    /// <summary>
    /// Maps an rpm value onto 0-100 across 700-2100 rpm and clamps it. Example: 1400 gives (1400 -
    /// 700) / 1400 * 100 = 50, and 600 gives 0.
    /// </summary>
    private float MapPercentageToPercent(float speed)
	{
		float range = ENGINE_SPEED_MAX_RPM - ENGINE_SPEED_MIN_RPM;
		if (range <= 0f)
			return 0f;

		float percentage= (speed - ENGINE_SPEED_MIN_RPM) / range * 100f;

		if (percentage < 0f)
			return 0f;

		return percentage > 100f ? 100f : percentage;
	}

	/// <summary>
	/// Rebuilds the engine fault list and replaces it only when the helper reports a difference.
	/// This method only ever sets the new-or-changed flag to true.
	/// </summary>
	private void EvaluateEngineDM1Messages()
	{
		bool valueChanged = false;
		List<DiagMessageModel> list = GetDM1Messages(_device.DeviceData.EngineDM1Messages, DiagMessageModel.MessageSources.Engine);
		// valueChanged is filled in by the compare helper, and the flag below follows it only when
		// the lists differ.
		if (!Helper.CompareDm1Messages(_device.DeviceData.EngineDM1Messages, list, out valueChanged))
		{
			_device.DeviceData.EngineDM1Messages = list;
			if (valueChanged)
			{
				_device.DeviceData.EngineDM1MessagesNewOrChanged = valueChanged;
			}
		}
	}

	private void EvaluateTransmissionDM1Messages()
	{
		bool valueChanged = false;
		List<DiagMessageModel> list = GetDM1Messages(_device.DeviceData.TransmissionDM1Messages, DiagMessageModel.MessageSources.Transmission);
		if (!Helper.CompareDm1Messages(_device.DeviceData.TransmissionDM1Messages, list, out valueChanged))
		{
			_device.DeviceData.TransmissionDM1Messages = list;
			if (valueChanged)
			{
				_device.DeviceData.TransmissionDM1MessagesNewOrChanged = valueChanged;
			}
		}
	}

	/// <summary>
	/// Builds the current fault list from the raw buffers. Faults already in collection_actual are
	/// reused as they are, so they keep their first-seen time. Any exception is logged and the list
	/// built so far is returned.
	/// </summary>
	private List<DiagMessageModel> GetDM1Messages(List<DiagMessageModel> collection_actual, DiagMessageModel.MessageSources messageSource)
	{
		List<DiagMessageModel> list = new List<DiagMessageModel>();
		try
		{
			if (messageSource == DiagMessageModel.MessageSources.Engine)
			{
				Memory<ushort> memory = _device.DeviceData.RawDataArray0;
				ushort start = 0;
				// Ten engine slots. The SPN comes from register 50 + i, and the FMI and OC come
				// from register 60 + i, cut to a byte.
				for (int i = 0; i < 10; i++)
				{
					uint number = 0u;
					byte fmi = 0;
					byte oc = 0;
					number = Helper.GetUshort(memory, (ushort)(50 + i), start);
					fmi = (byte)Helper.GetUshort(memory, (ushort)(60 + i), start);
					oc = (byte)(Helper.GetUshort(memory, (ushort)(60 + i), start) >> 8);
					string description = PumpControl.Lang.Lang.Unknown;
					// A zero SPN marks an empty slot and is skipped.
					if (number == 0)
					{
						continue;
					}

					// A fault that matches an existing entry on SPN, FMI and OC is reused, so its
					// timestamp and any acknowledgment data stay the same from poll to poll.
					int num = collection_actual.FindIndex((DiagMessageModel j) => DiagMessageModel.DM1MessagesAreEqual(j, number, fmi, oc));
					if (num != -1)
					{
						list.Add(collection_actual[num]);
						continue;
					}

					description = _dm1Messages.GetMessage(number.ToString(), fmi.ToString(), _device.DeviceSettings.Language);
					// A new fault gets the current time and a description looked up by SPN and FMI
					// in the device's language. If the lookup is skipped the description stays
					// Unknown.
					list.Add(new DiagMessageModel(_device, DateTime.Now, number, fmi, oc, description, messageSource, DiagMessageModel.MessageType.DM1));
				}
			}

			if (messageSource == DiagMessageModel.MessageSources.Transmission)
			{
				Memory<ushort> memory2 = _device.DeviceData.RawDataArray1;
				ushort start2 = 100;
				for (int i = 0; i < 5; i++)
				{
					uint number2 = 0u;
					byte fmi2 = 0;
					byte oc2 = 0;
					number2 = Helper.GetUshort(memory2, (ushort)(100 + i), start2);
					fmi2 = (byte)Helper.GetUshort(memory2, (ushort)(105 + i), start2);
					oc2 = (byte)(Helper.GetUshort(memory2, (ushort)(105 + i), start2) >> 8);
					string description2 = PumpControl.Lang.Lang.Unknown;
					if (number2 == 0)
					{
						continue;
					}

					int num = collection_actual.FindIndex((DiagMessageModel j) => DiagMessageModel.DM1MessagesAreEqual(j, number2, fmi2, oc2));
					if (num != -1)
					{
						list.Add(collection_actual[num]);
						continue;
					}

					description2 = _dm1Messages.GetMessage(number2.ToString(), fmi2.ToString(), _device.DeviceSettings.Language);
					list.Add(new DiagMessageModel(_device, DateTime.Now, number2, fmi2, oc2, description2, messageSource, DiagMessageModel.MessageType.DM1));
				}
			}

			return list;
		}
		catch (Exception ex)
		{
			// The caller still compares and stores the partial list, so one bad slot does not
			// clear the faults found before it.
			Logger.Error(ex, PumpControl.Lang.Lang.RC_Evaluate + _device.DeviceData.UnitNameOrDefault + PumpControl.Lang.Lang.DM1Message + messageSource.ToString() + PumpControl.Lang.Lang.CouldNotBeRetrieved);
			return list;
		}
	}

	public override void InitializeData()
	{
	}
}
