/*
 * Coordinates a native communication server, one MQTT client and a list of per-unit controllers.
 * StartServerAsync runs the blocking native server on a background thread; StartClientAsync then
 * connects the client with retries and hooks its live-data event, so each JSON message is
 * deserialized and re-raised. Units are added and removed by sending launch or exit commands
 * through the client while keeping matching SinglePumpController entries in a list guarded by
 * _pumpersLock. Dispose removes units and stops client and server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Text.Json;
using System.Text.Json.Serialization;
using PrimeCommMqttApi;
using System.Threading;

namespace PrimeWrapper
{
    public class ProtocolController : IDisposable
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private Thread _serverThread;
        /// <summary>
        /// With a 500 ms delay, twelve attempts mean eleven waits, so a connect that keeps failing
        /// gives up after about 5.5 s plus the time of the connect calls themselves.
        /// </summary>
        private const int MAX_RETRY_ATTEMPTS = 12;
        private const int RETRY_DELAY_MS = 500;
        private const int SERVER_START_DELAY_MS = 2000;
        /// <summary>
        /// Null until StartClientAsync succeeds and again after StopClientAsync; adding and
        /// removing devices refuse to act while it is null.
        /// </summary>
        private ProtocolLevelMQTTClient client;

        // Events
        public event EventHandler<string> ClientIsConnected;
        public event EventHandler<string> ServerIsStarted;
        public event EventHandler<string> PumpIsAdded;
        public event EventHandler<string> PumpIsRemoved;
        public event EventHandler<EquipmentData> AnyPumpDataReceived;
        public event EventHandler<string> AnyPumpDataReceivedAsString;
        public event EventHandler<string> OnClientDisconnected;
        public event EventHandler<string> OnServerStopped;

        // Properties
        public bool IsServerStarted => _serverStarted;
        public bool IsClientConnected => _clientConnected;
        /// <summary>
        /// Takes the lock so the count is read consistently with adds and removes on other threads.
        /// </summary>
        public int ConnectedPumpCount
        {
            get
            {
                lock (_pumpersLock)
                {
                    return pumpers.Count;
                }
            }
        }

        // Private fields
        private readonly List<SinglePumpController> pumpers = new List<SinglePumpController>();
        /// <summary>
        /// Guards every access to pumpers; PumpIsRemoved is raised and the removed controller
        /// disposed while it is held, so those handlers run under the lock.
        /// </summary>
        private readonly object _pumpersLock = new object();
        private readonly HashSet<string> _addingNames = new HashSet<string>();
        private readonly string _serverconfig;
        private readonly string _ip;
        private readonly int _port;
        private bool _disposed = false;
        /// <summary>
        /// Set by the start and stop paths; the server thread also clears it if the native call
        /// throws.
        /// </summary>
        private bool _serverStarted = false;
        private bool _clientConnected = false;

        /// <summary>
        /// Stores settings only; nothing runs until StartServerAsync and StartClientAsync are
        /// called. The server config string is later passed to the native server as UTF-8 bytes.
        /// </summary>
        public ProtocolController(string ip, int port, string serverconfig)
        {
            this._serverconfig = serverconfig ?? throw new ArgumentNullException(nameof(serverconfig));
            this._ip = ip ?? throw new ArgumentNullException(nameof(ip));
            this._port = port;
        }

        /// <summary>
        /// Starts the PrimeCommLime server
        /// </summary>
        public Task<bool> StartServerAsync()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(ProtocolController));

            try
            {
                // A second call returns true at once instead of launching another server thread.
                if (_serverStarted)
                {
                    Debug.WriteLine("Server is already started");
                    return Task.FromResult(true);
                }

                // Start the server in a separate thread since it's blocking
                _serverThread = new Thread(() =>
                {
                    try
                    {
                        // If this call throws, the thread clears _serverStarted, possibly after
                        // the fixed wait below has already set it to true and raised
                        // ServerIsStarted.
                        FrameworkAssembly.LabVIEWExports.PrimeCommLime(
                            Encoding.UTF8.GetBytes(this._serverconfig));
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"Server thread error: {ex.Message}");
                        _serverStarted = false;
                    }
                })
                {
                    IsBackground = true,
                    Name = "PrimeCommLime Server Thread"
                };

                _serverThread.Start();

                // Give the server time to start
                Thread.Sleep(SERVER_START_DELAY_MS);
                if (!_serverThread.IsAlive)
                {
                    return Task.FromResult(false);
                }

                // The flag and event follow only the fixed wait and whether the server thread is
                // still running, not any signal from the native server, and the wait blocks the
                // caller because the method returns an already completed task.
                _serverStarted = true;
                ServerIsStarted?.Invoke(this, "Server Started");
                return Task.FromResult(_serverStarted);
            }
            catch (Exception ex)
            {
                logger.Error($"Error starting server: {ex.Message}");
                Debug.WriteLine($"Error starting server: {ex.Message}");
                _serverStarted = false;
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Stops the server and client
        /// </summary>
        public async Task<bool> StopServerAsync()
        {
            if (_disposed) return true;

            try
            {
                // Stops the client first, so OnClientDisconnected is raised before
                // OnServerStopped.
                await StopClientAsync();
                // Wait up to 1 second for server to stop; a server still running stays started.
                if (_serverThread?.Join(1000) == false) return false;
                _serverStarted = false;
                OnServerStopped?.Invoke(this, "Server Stopped");
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error stopping server: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Start the MQTT client (Device Manager) with improved retry logic
        /// </summary>
        public async Task<bool> StartClientAsync()
        {
            return await StartClientWithRetryAsync(0);
        }

        /// <summary>
        /// Each failure increments attemptCount, waits RETRY_DELAY_MS on the calling thread and
        /// calls itself again; a connect that fails every time is tried with counts 0 through 11
        /// and returns false when the count reaches 12.
        /// </summary>
        private async Task<bool> StartClientWithRetryAsync(int attemptCount)
        {
            if (_disposed) return false;

            try
            {
                // Returns early only when both the flag and a client exist, so a client left from
                // a failed attempt is replaced.
                if (_clientConnected && client != null)
                {
                    Debug.WriteLine("Client is already connected");
                    return true;
                }

                // Disconnect existing client if any
                client?.DisconnectAsync();

                // A fresh client is built on every attempt from the ip and port given to the
                // constructor.
                client = new ProtocolLevelMQTTClient(_ip, _port);
                await client.ConnectAsync();

                // The flag and ClientIsConnected are set before the data handler is attached, so
                // subscribers may react before live data is forwarded.
                _clientConnected = true;
                ClientIsConnected?.Invoke(this, "Client Connected");


                // Subscribe to device data
                if (!client.HasDeviceLiveDataSubscribers)
                {
                    // Attached only when the client reports no subscribers yet, which keeps one
                    // handler per client instance.
                    client.DeviceLiveDataReceived += Client_DeviceLiveDataReceived;
                }

                return true;
            }
            catch (Exception ex)
            {
                attemptCount++;
                logger.Error($"Error starting client (attempt {attemptCount}): {ex.Message}");
                Debug.WriteLine($"Error starting client (attempt {attemptCount}): {ex.Message}");

                if (attemptCount < MAX_RETRY_ATTEMPTS)
                {
                    Thread.Sleep(RETRY_DELAY_MS);
                    return await StartClientWithRetryAsync(attemptCount);
                }

                Debug.WriteLine($"Failed to connect to server after {MAX_RETRY_ATTEMPTS} attempts.");
                // Cleared only after the final attempt fails.
                _clientConnected = false;
                return false;
            }
        }

        /// <summary>
        /// Runs on whatever thread the client raises its event on; both outgoing events are invoked
        /// synchronously on that same thread.
        /// </summary>
        private void Client_DeviceLiveDataReceived(object sender, string e)
        {
            try
            {
                // Empty or null messages are dropped without raising either event.
                if (string.IsNullOrEmpty(e))
                {
                    Debug.WriteLine("Received empty data from device");
                    return;
                }

                // A JSON text of null deserializes to null and is dropped; malformed JSON throws
                // JsonException, which is logged and swallowed so later messages still arrive.
                var data = JsonSerializer.Deserialize<EquipmentData>(e);
                if (data != null)
                {
                    // The typed event fires before the raw-string event, and both carry the same
                    // message.
                    AnyPumpDataReceived?.Invoke(this, data);
                    AnyPumpDataReceivedAsString?.Invoke(this, e);
                }
                else
                {
                    Debug.WriteLine("Deserialization returned null");
                }
            }
            catch (JsonException ex)
            {
                Debug.WriteLine($"Error deserializing device data: {ex.Message}");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Unexpected error processing device data: {ex.Message}");
            }
        }

        /// <summary>
        /// Detaches the handler before disconnecting, so this controller forwards no further live
        /// data; with no client it still clears the flag and raises OnClientDisconnected.
        /// </summary>
        public async Task<bool> StopClientAsync()
        {
            try
            {
                if (client != null)
                {
                    client.DeviceLiveDataReceived -= Client_DeviceLiveDataReceived;
                    await client.DisconnectAsync();
                    client = null;
                }
                _clientConnected = false;
                OnClientDisconnected?.Invoke(this, "Client Disconnected");
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error stopping client: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Add device to server with comprehensive error handling
        /// </summary>
        public async Task<string> AddDeviceToServerAsync(
            string name,
            string ipCom,
            int portBaud = 8,
            string protocol = "LIME_Pumper",
            int minBytes = 0,
            string rxType = "Poll",
            string queryString = "",
            string trailerNumber = "",
            string termString = "<SESSTOP>",
            string mode = "Standard",
            string begString = "<SESSTART>")
        {
            // These checks sit before the try block, so disposal and an empty name or ipCom throw
            // to the caller instead of returning "failed".
            if (_disposed) throw new ObjectDisposedException(nameof(ProtocolController));
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("Device name cannot be null or empty", nameof(name));
            if (string.IsNullOrEmpty(ipCom))
                throw new ArgumentException("IP/COM cannot be null or empty", nameof(ipCom));
            bool reserved = false;
            try
            {
                // Returns a string rather than throwing: the device name on success or when
                // already present, and "failed" when there is no client or any step throws.
                if (client == null)
                {
                    Debug.WriteLine("Client is null - cannot add device");
                    return "failed";
                }

                // Check if device already exists
                lock (_pumpersLock)
                {
                    // Names match exactly and case-sensitively; a duplicate returns the name
                    // without sending anything to the server or raising PumpIsAdded.
                    if (pumpers.Any(p => p._name == name) || _addingNames.Contains(name))
                    {
                        return name;
                    }
                    reserved = _addingNames.Add(name);
                }

                // Create device config and send to server
                var deviceConfig = new DeviceConfig(name, ipCom, portBaud, protocol, minBytes, rxType,
                    queryString, trailerNumber, termString, mode, begString);
                // The server is told first; the local controller is created only after this send
                // completes, so a failed send leaves no local entry.
                await client.SendLaunchDeviceModuleAsync(deviceConfig);

                // Wait for server to process
                Thread.Sleep(RETRY_DELAY_MS);

                // Create local controller instance
                var newPump = new SinglePumpController(
                    name, ipCom, protocol, portBaud, minBytes, rxType,
                    queryString, trailerNumber, termString, mode, begString, mqttIP: _ip, mqttPort: _port);

                lock (_pumpersLock) {
                    pumpers.Add(newPump);
                }
                // Raised outside the lock after the controller is in the list, so handlers can
                // already look it up by name.
                PumpIsAdded?.Invoke(this, name);
                return name;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error adding device {name}: {ex.Message}");
                return "failed";
            }
            finally
            {
                if (reserved)
                {
                    lock (_pumpersLock)
                    {
                        _addingNames.Remove(name);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the exit command even when the name is not in the local list; in that case it
        /// returns false after the command has gone out.
        /// </summary>
        public async Task<bool> RemoveDeviceFromServerAsync(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName)) return false;

            try
            {
                if (client == null)
                {
                    Debug.WriteLine("Client is null - cannot remove device");
                    return false;
                }

                // Tell server to remove device
                await client.SendExitDeviceCommandAsync(deviceName);

                // Remove from local list
                lock (_pumpersLock)
                {
                    var pumpToRemove = pumpers.FirstOrDefault(p => p._name == deviceName);
                    if (pumpToRemove != null)
                    {
                        pumpers.Remove(pumpToRemove);
                        pumpToRemove.Dispose();
                        PumpIsRemoved?.Invoke(this, deviceName);
                        return true;
                    }
                }

                Debug.WriteLine($"Device {deviceName} not found in pump list");
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing device {deviceName}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns a new list of name and _device_IPPORT pairs built under the lock, so callers can
        /// enumerate it while units are added or removed.
        /// </summary>
        public List<KeyValuePair<string, string>> GetConnectedPumpList()
        {
            lock (_pumpersLock)
            {
                return pumpers.Select(pump => new KeyValuePair<string, string>(pump._name, pump._device_IPPORT)).ToList();
            }
        }

        /// <summary>
        /// Matches _device_IPPORT exactly; null or empty input and no match both return null.
        /// </summary>
        public SinglePumpController GetSinglePumpController(string deviceIPandPort)
        {
            if (string.IsNullOrEmpty(deviceIPandPort)) return null;
            lock (_pumpersLock)
            {
                return pumpers.FirstOrDefault(pump => pump._device_IPPORT == deviceIPandPort);
            }
        }

        public SinglePumpController GetSinglePumpControllerByName(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName)) return null;
            lock (_pumpersLock)
            {
                return pumpers.FirstOrDefault(pump => pump._name == deviceName);
            }
        }

        /// <summary>
        /// Copies the names under the lock, then runs one removal per name outside it and returns
        /// true once all have ended; their results and exceptions are not seen here.
        /// </summary>
        public bool RemoveAllDevices()
        {
            try
            {
                List<string> deviceNames;
                lock (_pumpersLock)
                {
                    deviceNames = pumpers.Select(p => p._name).ToList();
                }

                Task.Run(() => Task.WhenAll(deviceNames.Select(RemoveDeviceFromServerAsync))).Wait();
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error removing all devices: {ex.Message}");
                return false;
            }
        }


        /// <summary>
        /// Send command to a specific device
        /// </summary>
        public ControlResult SendCommandToDevice(string deviceName, string command, int channel = 0,
            double value = 0, string[] parameters = null)
        {
            // An unknown name gives InvalidParameter; otherwise the command goes to that unit's
            // controller with an empty string as its third argument, and any exception becomes
            // Error.
            try
            {
                var pump = GetSinglePumpControllerByName(deviceName);
                if (pump == null)
                    return ControlResult.InvalidParameter;

                pump.SendDeviceCommand(command, channel, "", value, parameters, "");
                return ControlResult.Success;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"Error sending command {command} to device {deviceName}: {ex.Message}");
                return ControlResult.Error;
            }
        }

        /// <summary>
        /// Check if device is connected and operational
        /// </summary>
        public bool IsDeviceConnected(string deviceName)
        {
            var pump = GetSinglePumpControllerByName(deviceName);
            return pump?.IsConnected ?? false;
        }

        /// <summary>
        /// Dispose resources properly
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // All cleanup runs only for an explicit Dispose; the finalizer passes false, so it
            // releases nothing.
            if (!_disposed && disposing)
            {
                try
                {
                    // The removals are waited for before the server stop, which is started without
                    // being awaited; the loop below disposes and clears whatever controllers are
                    // still listed at that moment.
                    RemoveAllDevices();
                    StopServerAsync();

                    lock (_pumpersLock)
                    {
                        foreach (var pump in pumpers)
                        {
                            pump?.Dispose();
                        }
                        pumpers.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"Error during disposal: {ex.Message}");
                }
                finally
                {
                    // Set in finally so a later Dispose call, even after a failure above, never
                    // repeats the cleanup.
                    _disposed = true;
                }
            }
        }

        ~ProtocolController()
        {
            Dispose(false);
        }
    }

    /// <summary>
    /// Configuration class for device creation
    /// </summary>
    public class DeviceConfig
    {
        /// <summary>
        /// Name and IpCom have no default and stay null with the parameterless constructor; IsValid
        /// reports that case.
        /// </summary>
        public string Name { get; set; }
        public string IpCom { get; set; }
        public string Protocol { get; set; } = "LIME_Pumper";
        public int PortBaud { get; set; } = 8;
        public int MinBytes { get; set; } = 0;
        public string RxType { get; set; } = "Poll";
        public string QueryString { get; set; } = "";
        public string TrailerNumber { get; set; } = "";
        public string TermString { get; set; } = "<SESSTOP>";
        public string Mode { get; set; } = "Standard";
        public string BegString { get; set; } = "<SESSTART>";

        public DeviceConfig()
        {
        }

        public DeviceConfig(string name, string ipCom)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            IpCom = ipCom ?? throw new ArgumentNullException(nameof(ipCom));
        }

        /// <summary>
        /// Explicit nulls for the string settings fall back to the same defaults as omitted
        /// arguments, so null for protocol still yields "LIME_Pumper"; only name and ipCom throw on
        /// null.
        /// </summary>
        public DeviceConfig(string name, string ipCom, int portBaud = 8, string protocol = "LIME_Pumper",
            int minBytes = 0, string rxType = "Poll", string queryString = "", string trailerNumber = "",
            string termString = "<SESSTOP>", string mode = "Standard", string begString = "<SESSTART>")
        {

            Name = name ?? throw new ArgumentNullException(nameof(name));
            IpCom = ipCom ?? throw new ArgumentNullException(nameof(ipCom));
            Protocol = protocol ?? "LIME_Pumper";
            PortBaud = portBaud;
            MinBytes = minBytes;
            RxType = rxType ?? "Poll";
            QueryString = queryString ?? "";
            TrailerNumber = trailerNumber ?? "";
            TermString = termString ?? "<SESSTOP>";
            Mode = mode ?? "Standard";
            BegString = begString ?? "<SESSTART>";
        }

        /// <summary>
        /// Checks in order and reports only the first failure; PortBaud must be at least 1, so 0 or
        /// a negative value fails.
        /// </summary>
        public bool IsValid(out string errorMessage)
        {
            if (string.IsNullOrEmpty(Name))
            {
                errorMessage = "Name is required";
                return false;
            }

            if (string.IsNullOrEmpty(IpCom))
            {
                errorMessage = "IpCom is required";
                return false;
            }

            if (PortBaud < 1)
            {
                errorMessage = "PortBaud must be greater than 0";
                return false;
            }

            errorMessage = null;
            return true;
        }

        public override string ToString()
        {
            // For example name "P1" and ipCom "COM3" with defaults give "DeviceConfig: P1
            // (LIME_Pumper:COM3:8)".
            return $"DeviceConfig: {Name} ({Protocol}:{IpCom}:{PortBaud})";
        }
    }
}
