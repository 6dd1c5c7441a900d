/*
 * Runs a background loop that connects to a Modbus TCP device, polls it through subclass hooks and
 * raises ExecuteData after each poll cycle. Start queues a new loop on the thread pool, and that
 * loop begins only after the previous loop task has completed. Stop cancels both the outer loop
 * token and the per-connection read token. Connection and read failures raise connectionFailCnt,
 * which GetRetryDelay turns into a short or long back-off. Connection state and error text are
 * written into the shared extension device data object. The read and write helpers race each
 * request against a fixed delay and turn a lost race or a cancellation into a TimeoutException,
 * which the loop's catch handles as a connection failure.
 */
using FluentModbus;
using NLog;
using PumpControl.Models;
using static PumpControl.Models.DiagMessageModel;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace PumpControl.Comm
{
    public abstract class ModbusTCPBase
    {
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Value in milliseconds, used as the client's read and write timeouts, as the CancelAfter
        /// period and as the delay each request is raced against.
        /// </summary>
        protected const ushort COMMUNICATION_TIMEOUT = 1300;
        protected const ushort MODBUS_CONNECT_TIMEOUT = 1500;
        /// <summary>
        /// Created once per instance and reused for every reconnect.
        /// </summary>
        protected readonly ModbusTcpClient modbusClient = new() { ConnectTimeout = MODBUS_CONNECT_TIMEOUT, ReadTimeout = COMMUNICATION_TIMEOUT, WriteTimeout = COMMUNICATION_TIMEOUT };
        protected readonly ModbusEndianness modbusEndiannes = ModbusEndianness.BigEndian;
        protected const int MODBUS_ID = 1;


        public delegate void ExecuteDataEvent(object sender);
        public event ExecuteDataEvent? ExecuteData;
        protected readonly MultiPumpControl mpc;
        protected CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Replaced by StartAsync on each pass of the outer loop, and the read and write helpers
        /// take their token from it, so they must only run from ReadDataAsync inside that loop.
        /// </summary>
        protected CancellationTokenSource ctsReadData = null!;
        /// <summary>
        /// Stays between -1 and 10: it is reset to 0 on success, raised by one per failure up to a
        /// cap of 10, and set to -1 by Stop.
        /// </summary>
        protected int connectionFailCnt = 0;       
        protected bool unitsRefreshFlag = true;
        /// <summary>
        /// Cleared after the first successful read and never set again, so InitChannelSettings runs
        /// once per instance, not once per reconnect.
        /// </summary>
        private bool initChannelsSettings = true;
        protected ushort[] channelsUnitIndexes = null!;
        protected Task? task;
        /// <summary>
        /// Serializes Start so that each call records the task queued by the call before it.
        /// </summary>
        private readonly object startLock = new();

        protected readonly MessageSources _messageSource;
        protected readonly ExtensionDeviceDataBase _extensionDeviceData;
        protected readonly ExtensionDeviceSettingsBase _extensionDeviceSettings;

        protected readonly string logPrefix;

        protected ModbusTCPBase(MultiPumpControl mpc, ExtensionDeviceSettingsBase extensionDeviceSettings, ExtensionDeviceDataBase extensionDeviceData, MessageSources messageSource, string logPrefix)
        {
            this.mpc = mpc;
            this._messageSource = messageSource;
            this._extensionDeviceData = extensionDeviceData;
            this._extensionDeviceSettings = extensionDeviceSettings;
            this.logPrefix = logPrefix;
        }


        public void Start()
        {
#pragma warning disable CS4014
            lock (startLock)
            {
                // If Start is called twice in quick succession, the second task checks every 100
                // ms until the first loop has finished, and only then replaces
                // cancellationTokenSource.
                Task? previousTask = task;
                task = Task.Run(async () =>
                {
                    while (previousTask != null && !previousTask.IsCompleted)
                        await Task.Delay(100);
                    cancellationTokenSource = new CancellationTokenSource();
                    await StartAsync(cancellationTokenSource);
                });
            }
        }
#pragma warning restore CS4014

        protected async Task StartAsync(CancellationTokenSource cts)
        {
            // IsEnabled is checked on each pass, so disabling the device ends the loop after the
            // current cycle.
            while (!cts.IsCancellationRequested && _extensionDeviceSettings.IsEnabled)
            {
                // A fresh source is needed for each connection because a cancelled source cannot
                // be reset.
                ctsReadData = new CancellationTokenSource();
                ctsReadData.Token.ThrowIfCancellationRequested();
                try
                {
                    _extensionDeviceData.Connected = false;
                    Debug.WriteLine(logPrefix + "Connecting...");
                    logger.Info(logPrefix + "Connecting...");
                    _extensionDeviceData.ErrorMessage = logPrefix + "Connecting...";
                    _extensionDeviceData.Connected = Connect(_extensionDeviceSettings.IP, _extensionDeviceSettings.Port);

                    if (_extensionDeviceData.Connected)
                    {
                        connectionFailCnt = 0;
                        // The disconnect message is reported with false here and after a disabled
                        // stop, and with true on the failure paths.
                        mpc.GetLogFunc()(DeviceErrors.Device_Disconnected, _messageSource, MessageType.Error, false, DateTime.UtcNow);
                        
                        Debug.WriteLine(logPrefix + "Connected");
                        logger.Info(logPrefix + "Connected");


                        while (!ctsReadData.Token.IsCancellationRequested && _extensionDeviceSettings.IsEnabled)
                        {
                            // CancelAfter restarts the pending timer on each cycle. If 1300 ms
                            // pass without it being restarted, the token cancels: a read still in
                            // progress throws, or the inner loop exits and the outer loop
                            // reconnects after the retry delay.
                            ctsReadData.CancelAfter(COMMUNICATION_TIMEOUT);
                            await ReadDataAsync();

                            if (initChannelsSettings)
                            {
                                InitChannelSettings();
                                initChannelsSettings = false;
                            }
                            ExecuteData?.Invoke(this);
                            // Passes the outer token, so the 100 ms pause between polls is tied to
                            // Stop rather than to the per-connection read token.
                            await Helper.Delay(TimeSpan.FromMilliseconds(100), cancellationTokenSource.Token);
                        }
                    }

                    // Reached when Connect returned false or the inner poll loop ended; the wait
                    // length comes from the current failure count.
                    await Helper.Delay(GetRetryDelay(), cancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    mpc.GetLogFunc()(DeviceErrors.Device_Disconnected, _messageSource, MessageType.Error, true, DateTime.UtcNow);
                    // The count is capped at 10. After six consecutive failures the count is 6,
                    // which gives a 10 s retry delay.
                    if (connectionFailCnt < 10) connectionFailCnt++;
                    logger.Error(ex, logPrefix + "exception");
                    _extensionDeviceData.ErrorMessage = logPrefix + $"exception{Environment.NewLine}" + ex.Message;
                    await Helper.Delay(GetRetryDelay(), cancellationTokenSource.Token);
                }
            }
            if (!_extensionDeviceSettings.IsEnabled)
            {
                mpc.GetLogFunc()(DeviceErrors.Device_Disconnected, _messageSource, MessageType.Error, false, DateTime.UtcNow);
            }

            // Raises the event once more so handlers see the final state, then closes the socket
            // and marks the device as disconnected.
            if (_extensionDeviceData.Connected)
            {
                ExecuteData?.Invoke(this);
                Debug.WriteLine(logPrefix + "Disconnected");
                modbusClient?.Disconnect();
                _extensionDeviceData.Connected = false;
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Returns the milliseconds since previousDateTime; for example, 250 ms later it returns
        /// 250. If the clock reads the same time or an earlier one, it resets the reference to now
        /// and returns double.MaxValue.
        /// </summary>
        public double GetTimeDifference(ref DateTime previousDateTime)
        {
            if (DateTime.UtcNow > previousDateTime)
            {
                return (DateTime.UtcNow - previousDateTime).TotalMilliseconds;
            }
            else
            {
                Debug.WriteLine($"date missmatch: {(DateTime.UtcNow - previousDateTime).TotalMilliseconds}");
                previousDateTime = DateTime.UtcNow;
                return double.MaxValue;
            }
        }

        protected bool Connect(string ip, int port)
        {
            try
            {
                // IPAddress.Parse accepts only literal addresses, so a host name throws here and
                // the catch below reports it. Big-endian ordering applies to every later read and
                // write.
                modbusClient.Connect(new IPEndPoint(IPAddress.Parse(ip), port), modbusEndiannes);
                connectionFailCnt = 0;
                return modbusClient.IsConnected;
            }
            catch (Exception ex)
            {
                mpc.GetLogFunc()(DeviceErrors.Device_Disconnected, _messageSource, MessageType.Error, true, DateTime.UtcNow);
                logger.Error(logPrefix + " connection exception" );
                _extensionDeviceData.ErrorMessage = logPrefix + $" connection exception" + Environment.NewLine + ex.Message;
                if (connectionFailCnt < 10) connectionFailCnt++;
                return false;
            }
        }

        public void Stop()
        {
            // Setting -1 makes any retry wait that is still pending use 10 ms; a later successful
            // Connect resets it to 0.
            connectionFailCnt = -1;
            cancellationTokenSource?.Cancel();
            ctsReadData?.Cancel();
        }

        /// <summary>
        /// Counts 0 to 5 give 1 s, counts 6 to 10 give 10 s, and -1 after Stop gives 10 ms.
        /// </summary>
        protected TimeSpan GetRetryDelay() => connectionFailCnt switch
        {
            _ when connectionFailCnt == -1 => TimeSpan.FromMilliseconds(10),
            _ when connectionFailCnt <= 5 => TimeSpan.FromMilliseconds(1000),
            _ => TimeSpan.FromSeconds(10)
        };

        protected async Task<Memory<ushort>> ReadWithTimeoutAsync(int registerAddress, int registerLength, string dataType)
        {
            try
            {
                ctsReadData.CancelAfter(COMMUNICATION_TIMEOUT);

                // Reads registerLength 16-bit holding registers from unit 1, starting at
                // registerAddress.
                Task<Memory<ushort>>? readTask = modbusClient.ReadHoldingRegistersAsync<ushort>(MODBUS_ID, registerAddress, registerLength, ctsReadData.Token);
                Task? delayTask = Task.Delay(COMMUNICATION_TIMEOUT);
                Task? completedTask = await Task.WhenAny(readTask, delayTask);

                // The delay won the race, so the read is treated as timed out even though its
                // token has not fired.
                if (completedTask != readTask)
                {
                    Debug.WriteLine($"{logPrefix}Read data ({dataType}) task timeout!");
                    logger.Info(logPrefix + $"Read data ({dataType}) task timeout!");
                    throw new TimeoutException($"Read data ({dataType}) task timeout!");
                }

                Memory<ushort> memory = await readTask;
                return memory;
            }
            catch (TaskCanceledException)
            {
                Debug.WriteLine(logPrefix + $"Read data ({dataType}) task timeout!");
                logger.Info(logPrefix + $"Read data ({dataType}) task timeout!");
                throw new TimeoutException($"Read data ({dataType}) task timeout!");
            }
        }

        protected async Task WriteWithTimeoutAsync<T>(int register, T[] data, string dataType) where T : struct
        {
            try
            {
                ctsReadData.CancelAfter(COMMUNICATION_TIMEOUT);
                Task? writeTask;

                // Only ushort and float arrays are written; each float is sent as two registers,
                // in the byte order set at connect.
                switch (typeof(T))
                {
                    case Type t when t == typeof(ushort):
                        // T is already ushort here, so Cast only unboxes each element back to the
                        // concrete type.
                        writeTask = modbusClient.WriteMultipleRegistersAsync(MODBUS_ID, register, data.Cast<ushort>().ToArray(), ctsReadData.Token);
                        break;
                    case Type t when t == typeof(float):
                        writeTask = modbusClient.WriteMultipleRegistersAsync(MODBUS_ID, register, data.Cast<float>().ToArray(), ctsReadData.Token);
                        break;
                    default:
                        throw new NotSupportedException($"Type {typeof(T)} Array is not supported! Please use float[] or ushort[]");
                }

                Task? completedTask = await Task.WhenAny(writeTask, Task.Delay(COMMUNICATION_TIMEOUT));

                if (completedTask != writeTask)
                {
                    logger.Info(logPrefix + $"Write register: {dataType} task timeout!");
                    throw new TimeoutException($"Write register: {dataType} task timeout!");
                }

                await writeTask;
            }
            catch (TaskCanceledException)
            {
                logger.Info(logPrefix + $"Write register: {dataType} task timeout!");
                throw new TimeoutException($"Write register: {dataType} task timeout!");
            }
        }

        // Abstract methods for derived classes
        protected abstract void InitChannelSettings();
        /// <summary>
        /// Called once per poll cycle; any exception it throws ends the connection and counts as a
        /// failure.
        /// </summary>
        protected abstract Task ReadDataAsync();
    }

}
