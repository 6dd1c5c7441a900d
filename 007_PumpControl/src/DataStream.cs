/*
 * Streams live pump data once per second to outside consumers over TCP, as a server or as a
 * client, and over a serial port. Start launches the TCP work on a background task, opens the
 * serial port and starts a one-second timer. Each tick builds the payload, either ASCII text lines
 * or a block of binary floats, and writes it to every connected sink, dropping TCP clients whose
 * send fails. In units mode the server also opens one listener per pump on the base port plus the
 * pump number, each with its own client list and its own per-pump text line. Stop tears all of
 * this down and updates the diagnostic messages, Restart runs Stop then Start, and a settings
 * event can trigger a restart.
 */
using CloudServiceClient.Serializable;
using PrimeWrapper;
using PumpControl.Models;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using static PumpControl.Helper;
using static PumpControl.Models.DataStreamSettings;
using static PumpControl.Models.DiagMessageModel;

namespace PumpControl {
    /// <summary>
    /// Class for streaming data to a connected device (TCP/IP client or serial port).
    /// </summary>
    public class DataStream {

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Replaced by each Start when TCP is enabled and cancelled by Stop. The reconnect loop and
        /// every accept loop read its token directly, so none of them may run before Start has
        /// created it.
        /// </summary>
        CancellationTokenSource cancelTokenSource = null;
        /// <summary>
        /// Listeners bind to this address, which accepts connections on every local interface.
        /// </summary>
        IPAddress ipAddress = IPAddress.Any;
        /// <summary>
        /// Supplies the pump and combined data that is streamed, and receives every diagnostic
        /// message this class posts.
        /// </summary>
        readonly MultiPumpControl _multiPumpControl = null;

        /// <summary>
        /// Fixed at construction. Job mode streams the combined summary line. Units mode streams
        /// per-unit channel data and adds the per-pump listeners.
        /// </summary>
        private DataStreamModes DataStreamMode { get; set; }
        public enum DataStreamModes { Job, Units }
        /// <summary>
        /// Created again in each Start and disposed in Stop. Its Elapsed handler, OnTimedEvent,
        /// does all sending.
        /// </summary>
        System.Timers.Timer timer;

        /// <summary>
        /// Identifier used as prefix for log messages.
        /// </summary>
        string ID => nameof(DataStream);

        /// <summary>
        ///  Serial port object for serial communication.
        /// </summary>
        System.IO.Ports.SerialPort serialPort = null;

        /// <summary>
        ///  TCP client object for TCP/IP communication (TCP/IP Client).
        /// </summary>
        TcpClient tcpClient = null;

        /// <summary>
        ///  TCP listener object for TCP/IP communication (TCP/IP Server).
        /// </summary>
        TcpListener tcpListener = null;

        /// <summary>
        ///  List of connected TCP clients (TCP/IP Server).
        /// </summary>
        List<TcpClient> connectedTcpClients = new List<TcpClient>();


        /// <summary>
        /// List of TCP listeners. Each pump is assigned a TCP listener (only for units mode).
        /// </summary>
        List<TcpListener> listOfTcpListeners = null;

        /// <summary>
        /// List of lists of connected TCP clients (only for units mode).
        /// </summary>
        List<List<TcpClient>> listOfConnectedTcpClientLists = new List<List<TcpClient>>();


        /// <summary>
        /// Hides the backing field from the debugger's variable view so only the Data property
        /// appears there.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DataStreamData _Data = new DataStreamData();
        /// <summary>
        /// Data that should be sent to the device.
        /// </summary>
        public DataStreamData Data {
            get => _Data;
            set => _Data = value;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DataStreamSettings _Settings;

        /// <summary>
        /// Read again on every tick and every connect, so format values take effect on the next
        /// tick. Ports, modes and enable flags only take effect after a Restart.
        /// </summary>
        public DataStreamSettings Settings { get => _Settings; set => _Settings = value; }




        /// <summary>
        /// Constructor for DataStream.
        /// </summary>
        public DataStream(MultiPumpControl multiPumpControl, DataStreamSettings settings, DataStreamModes mode) {
            _multiPumpControl = multiPumpControl;
            Settings = settings;
            DataStreamMode = mode;
            // Any settings change that raises restartRequired rebuilds listeners, ports and the
            // timer through Stop and Start. Nothing in this class removes the handler.
            Settings.restartRequired += RestartRequired;
        }

        private void RestartRequired() {
            // Runs the full Stop/Start cycle on the thread that raised the settings event.
            Restart();
        }




        /// <summary>
        ///  Start streaming data.
        /// </summary>
        public void Start() {
            // With neither transport enabled, no timer is created, so nothing is built or sent
            // until a later Start.
            if(!Settings.TcpIpIsEnabled && !Settings.SerialIsEnabled) return;

            if(Settings.TcpIpIsEnabled) {
                // A fresh source is needed because Stop leaves the previous one cancelled, and any
                // loop started with it would exit at once.
                cancelTokenSource = new CancellationTokenSource();
                cancelTokenSource.Token.ThrowIfCancellationRequested();
                // Runs the TCP setup on the thread pool so Start does not block on binding or
                // connecting. The loops it starts stop when Stop cancels this token.
                Task.Run(RunTcpStreamer, cancelTokenSource.Token);              
            }

            if(Settings.SerialIsEnabled) {
                // Can block Start for up to about one second while the port opens.
                OpenSerialPort(Settings.SerialPort);
            }

            // create a 1 second timer to send the data to a device
            timer = new System.Timers.Timer(1000);
            // Elapsed is raised on thread-pool threads, so ticks run concurrently with the accept
            // and reconnect loops that change the client fields.
            timer.Elapsed += OnTimedEvent;
            timer.Enabled = true;
        }

        /// <summary>
        ///  Stop streaming data.
        /// </summary>
        public void Stop() {

            // set error datastream data
            Data.DataStream = StaticStrings.UnknownError;

            // TCP/IP
            cancelTokenSource?.Cancel();         
            // Cancelling first makes the accept loops and the reconnect loop exit. Stopping the
            // main listener releases the base port so the next Start can bind it again.
            tcpListener?.Stop();
            
            // Stops further ticks. A tick already in progress may still finish its send.
            timer?.Dispose();

            // Stop (single) TCP client
            lock(connectedTcpClients) {
                // Closes every server-side client while holding the same lock the tick uses, so a
                // send is never in progress on a list entry while it is being cleared.
                foreach(var client in connectedTcpClients) {
                    client.Close();
                }
                connectedTcpClients.Clear();
            }

            // Stop all TCP listeners and clients (only for units mode)
            if(listOfTcpListeners != null) {
                // Entries can be null where a per-pump port failed to bind in AcceptTcpCommands,
                // hence the null-conditional stop.
                foreach(var tcpListener in listOfTcpListeners) {
                    tcpListener?.Stop();
                }

                // The client lists are cleared along with the listeners because RunTcpStreamer
                // appends one list per listener on the next Start. Stale lists would break the
                // rule that list i belongs to listener i.
                foreach(var clientList in listOfConnectedTcpClientLists) {
                    if(clientList != null) {
                        foreach(var client in clientList) {
                            client?.Close();
                        }
                        clientList.Clear();
                    }
                }
                // The list is emptied, not set to null, so AcceptTcpCommands appends the next set
                // of listeners to the same instance.
                listOfTcpListeners.Clear();
                listOfConnectedTcpClientLists.Clear();
            }

            // Setting the field to null makes the client-mode loop of the next Start connect anew
            // instead of reusing a closed client.
            tcpClient?.Close();
            tcpClient = null;

            // show message box about stopping the data stream
            _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.DataStreamChangedID, MessageSources.DataStream_Jobs, MessageType.Info, false, StaticStrings.TcpServerPortNoLongerListeningOn + Settings.Port);
            _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.DataStreamChangedID, MessageSources.DataStream_Units, MessageType.Info, false, StaticStrings.TcpServerPortNoLongerListeningOn + Settings.Port);
            // One message per pump slot using port = base + index + 1. For example, base port 5000
            // gives 5001 for index 0 and 5024 for index 23.
            for(int i = 0; i < MultiPumpSettings.NUMBER_OF_PUMPS; i++) {
                int port = Settings.Port + i + 1;               
                _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.ConnErrorPortHasBeenEnteredKey, GetMessageSource(i), MessageType.Info, false, $"{port}");
            }



            // The port is disposed and cleared only when it is open. A port object that exists but
            // is closed stays in the field.
            if(serialPort != null) {
                if(serialPort.IsOpen) {
                    serialPort.Dispose();
                    serialPort = null;
                    _logger.Info($"{ID}: Serial port closed.");

                } 
            }
            // Serial-port messages for both sources are updated with the flag false, whichever
            // mode this instance runs in.
            _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.SerialPortOpeningIssueID, MessageSources.DataStream_Jobs, MessageType.Error, false, StaticStrings.SerialPortOpenErrorSource + Settings.SerialPort);
            _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.SerialPortOpeningIssueID, MessageSources.DataStream_Units, MessageType.Error, false, StaticStrings.SerialPortOpenErrorSource + Settings.SerialPort);
        }


        /// <summary>
        /// Restart streaming data
        /// </summary>
        public void Restart() {
            // Stop must come first so ports and listeners are released before Start binds them
            // again.
            Stop();
            Start();
        }

        /// <summary>
        ///  Open serial port.
        /// </summary>
        public bool OpenSerialPort(string portName) {
            bool opened = false;
            // Replaces any earlier port object in the field, using the configured baud rate.
            serialPort = new System.IO.Ports.SerialPort(portName, Settings.SerialPortBaudrate);
            // The open runs on its own task and the wait is capped at 1000 ms. If the open has not
            // finished by then, opened is still false at the check below, so the call is reported
            // and handled as a failure.
            var serialPortOpenTask = new Task(() => { opened = OpenPort(serialPort); });
            serialPortOpenTask.Start();
            serialPortOpenTask.Wait(1000);

            if(opened) {
                _logger.Info($"{ID}: Serial port {Settings.SerialPort}{StaticStrings.OpenedSuccessfully}");
                // On success the serial-port message for the current mode's source is updated with
                // the flag false.
                if(DataStreamMode == DataStreamModes.Job) _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.SerialPortOpeningIssueID, MessageSources.DataStream_Jobs, MessageType.Error, false, StaticStrings.SerialPortOpenErrorSource + Settings.SerialPort);
                else _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.SerialPortOpeningIssueID, MessageSources.DataStream_Units, MessageType.Error, false, StaticStrings.SerialPortOpenErrorSource + Settings.SerialPort);
            } else {
                _logger.Error($"{ID}: Serial port couldn't be opened: {Settings.SerialPort}");
                // On failure the same message key is posted with the flag true, and the port
                // object is disposed.
                if(DataStreamMode == DataStreamModes.Job) _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.SerialPortOpeningIssueID, MessageSources.DataStream_Jobs, MessageType.Error, true, StaticStrings.SerialPortOpenErrorSource + Settings.SerialPort);
                else _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.SerialPortOpeningIssueID, MessageSources.DataStream_Units, MessageType.Error, true, StaticStrings.SerialPortOpenErrorSource + Settings.SerialPort);
                serialPort.Dispose();
            }
            // Start ignores this result. OnTimedEvent tries sending whenever the field is not
            // null.
            return opened;
        }

        /// <summary>
        ///  Open serial port. 
        /// </summary>
        bool OpenPort(System.IO.Ports.SerialPort serialPort) {
            // Every exception from Open, such as a missing, busy or denied port, becomes false, so
            // the wrapper task in OpenSerialPort never faults.
            try
            {
                serialPort.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        ///  Run TCP/IP streamer.
        /// </summary>
        async void RunTcpStreamer() {
            // Because this method is async void, no caller can observe its exceptions, so they are
            // caught and logged here.
            try {
                if(Settings.TcpMode == TcpModes.server) {

                    // try to start tcp listener (server)
                    if(AcceptTcpCommands()) {
                        // The main accept loop is started and not awaited. It keeps running until
                        // the token is cancelled.
                        var connectionTask = Task.Run(ListenAndConnectAsync, cancelTokenSource.Token);

                        // if units mode, start tcp listeners for each pump
                        if(DataStreamMode == DataStreamModes.Units) {
                            if(listOfTcpListeners?.Count > 0) {
                                for(int i = 0; i < listOfTcpListeners.Count; i++) {
                                    // One client list is appended for every listener index,
                                    // including null listeners. This keeps
                                    // listOfConnectedTcpClientLists[i] paired with
                                    // listOfTcpListeners[i], which OnTimedEvent relies on.
                                    List<TcpClient> tcpClients = new List<TcpClient>();
                                    if(listOfConnectedTcpClientLists == null) listOfConnectedTcpClientLists = new List<List<TcpClient>>();
                                    listOfConnectedTcpClientLists.Add(tcpClients);

                                    var tcpListener = listOfTcpListeners[i];
                                    if(tcpListener != null) {
                                        // The lambda captures the locals declared inside this
                                        // iteration, so each task gets its own listener and list.
                                        // A null listener gets a list but no accept loop.
                                        _ = Task.Run(() => ListenAndConnectUnitAsync(tcpListener, tcpClients), cancelTokenSource.Token);
                                    }
                                }
                            }
                        }
                    }
                } else if(Settings.TcpMode == TcpModes.client) {

                    // try to connect to tcp server (client)
                    while(!cancelTokenSource.Token.IsCancellationRequested) {

                        // Reconnects only when there is no client or the last one is no longer
                        // connected. An established connection is left alone.
                        if(tcpClient == null || !tcpClient.Connected) {
                            bool start = await ConnectToTcpServer();
                            if(start) {
                                _logger.Info(ID + StaticStrings.StartStreamingToAddress + Settings.IP + StaticStrings.Port + Settings.Port + StaticStrings.MaxNoOfConnections10);
                            }
                        }

                        // wait for 5 seconds before checking connection again
                        await Task.Delay(TimeSpan.FromSeconds(5));
                    }
                }

            } catch(OperationCanceledException) {
                // streaming has been stopped
            } catch(Exception ex) {
                // Any other failure ends the streamer for this Start. It is not resumed until the
                // next Restart.
                _logger.Error(ex, ID + StaticStrings.TcpMode + Settings.TcpMode + StaticStrings.StopListeningTo);
            }
        }

        /// <summary>
        ///  Connect to TCP/IP server (TCP/IP Client).
        /// </summary>
        async Task<bool> ConnectToTcpServer() {
            try {
                // A new client object is stored in the shared field before connecting. The timer
                // sends through it only once Connected is true.
                tcpClient = new TcpClient();
                _logger.Info($"{ID}{StaticStrings.TryToConnectTo}{Settings.IP}{StaticStrings.Port}{Settings.Port}{StaticStrings.MaxNoOfConnections10}");
                // The configured IP is passed as a host string, and the connect is awaited without
                // a timeout or token.
                await tcpClient.ConnectAsync(Settings.IP, Settings.Port);
                // On success the connection message for the current mode's source is posted with
                // the flag false.
                if(DataStreamMode == DataStreamModes.Job) _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.ConnErrorPortHasBeenEnteredKey, MessageSources.DataStream_Jobs, MessageType.Info, false, StaticStrings.TcpConnectedPortSource + Settings.Port);
                else _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.ConnErrorPortHasBeenEnteredKey, MessageSources.DataStream_Units, MessageType.Info, false, StaticStrings.TcpConnectedPortSource + Settings.Port);
                return true;
            } catch(Exception ex) {
                // On failure the client is disposed, the message is posted with the flag true and
                // false is returned. The caller tries again after its five-second wait.
                tcpClient?.Dispose();
                _logger.Error(ex, $"{ID}{StaticStrings.TryToConnectTo}{Settings.IP}{StaticStrings.Port}{Settings.Port}{StaticStrings.CouldntStart}");
                if(DataStreamMode == DataStreamModes.Job) _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.ConnErrorPortHasBeenEnteredKey, MessageSources.DataStream_Jobs, MessageType.Info, true, StaticStrings.TcpConnectedPortSource + Settings.Port);
                else _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.ConnErrorPortHasBeenEnteredKey, MessageSources.DataStream_Units, MessageType.Info, true, StaticStrings.TcpConnectedPortSource + Settings.Port);
                return false;
            }

        }

        /// <summary>
        ///  Accept TCP commands (TCP/IP Server).
        /// </summary>
        bool AcceptTcpCommands() {
            try {
                // The main listener always uses the base port, in both modes.
                tcpListener = new TcpListener(ipAddress, Settings.Port);
                tcpListener.Start();
                _logger.Info($"{ID}{StaticStrings.TcpListenerStarted}{Settings.Port}{StaticStrings.MaxNoOfConnections10}");
                // The port number is posted under the current mode's source with the flag false.
                // On the failure path below the same key is posted with the flag true.
                _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.DataStreamChangedID, DataStreamMode == DataStreamModes.Job ? MessageSources.DataStream_Jobs : MessageSources.DataStream_Units, MessageType.Info, false, $"{Settings.Port}");
            } catch(Exception ex) {
                _logger.Error(ex, $"{ID}{StaticStrings.TcpListenerStarted}{Settings.Port}{StaticStrings.CouldntStart}");
                _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.DataStreamChangedID, DataStreamMode == DataStreamModes.Job ? MessageSources.DataStream_Jobs : MessageSources.DataStream_Units, MessageType.Info, true, $"{Settings.Port}");
                // Without the main listener, RunTcpStreamer starts no accept loop and no per-pump
                // listeners.
                return false;
            }


            // Only units mode adds listeners: one per pump slot, NUMBER_OF_PUMPS in all, each on
            // its own port.
            if(DataStreamMode == DataStreamModes.Units) {

                // start tcp listeners for each pump (Base Port + Pump Index + 1)
                if(Settings.TcpMode == TcpModes.server) {
                    for(int i = 0; i < MultiPumpSettings.NUMBER_OF_PUMPS; i++) {
                        // The pump port is the base port plus index plus one. For example, base
                        // 5000 gives 5001 for pump index 0 and 5003 for index 2.
                        int port = Settings.Port + i + 1;
                        if(listOfTcpListeners == null) listOfTcpListeners = new List<TcpListener>();
                        try {
                            _logger.Info($"{ID}{StaticStrings.TcpListenerStarted}{port}{StaticStrings.MaxNoOfConnections10}");
                            // The message is posted before the bind attempt. If the bind throws,
                            // the catch below overwrites it with the flag true.
                            _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.DataStreamChangedID, GetMessageSource(i), MessageType.Info, false, $"{port}");
                            var tcpListener = new TcpListener(ipAddress, port);
                            tcpListener.Start();
                            listOfTcpListeners.Add(tcpListener);                       

                        } catch(Exception ex) {
                            // A null placeholder keeps the list index equal to the pump index when
                            // a port cannot be bound.
                            listOfTcpListeners.Add(null);
                            _logger.Error(ex, $"{ID}{StaticStrings.TcpListenerStarted}{port}{StaticStrings.CouldntStart}");
                            _multiPumpControl.DiagnosticMessages.SetOrUpdateDiagnosticMessage(StaticStrings.DataStreamChangedID, GetMessageSource(i), MessageType.Info, true, $"{port}");
                        }
                    }
                }
            }
            // Returns true as long as the main listener started, even when some per-pump listeners
            // failed.
            return true;
        }

        /// <summary>
        ///  Listen and connect to TCP client (TCP/IP Server).
        /// </summary>
        async Task ListenAndConnectAsync() {
            while(!cancelTokenSource.Token.IsCancellationRequested) {
                // When Stop cancels the token, this await throws OperationCanceledException and
                // the loop ends. The task is not awaited by RunTcpStreamer, so nothing observes
                // that exception.
                TcpClient newClient = await tcpListener.AcceptTcpClientAsync(cancelTokenSource.Token);

                if(newClient != null) {
                    if(!connectedTcpClients.Contains(newClient)) {
                        Socket socket = newClient.Client;
                        // The remote endpoint is read only so the log can show the address and
                        // port.
                        IPEndPoint remoteIpEndPoint = socket.RemoteEndPoint as IPEndPoint;

                        // At most 10 clients are kept. An eleventh connection is logged and closed
                        // at once. A slot frees when a failed send in OnTimedEvent removes a
                        // client.
                        if(connectedTcpClients.Count < 10) {

                            lock(connectedTcpClients) {
                                // Added under the lock that OnTimedEvent and Stop also take on
                                // this list.
                                connectedTcpClients.Add(newClient);
                            }
                            _logger.Info($"{ID}{StaticStrings.TcpClientConnection}{remoteIpEndPoint.Address}{StaticStrings.Port}{remoteIpEndPoint.Port}{StaticStrings.HasBeenAccepted}");                        

                        } else {
                            _logger.Info($"{ID}{StaticStrings.TcpClientConnection}{remoteIpEndPoint.Address}{StaticStrings.Port}{remoteIpEndPoint.Port}{StaticStrings.HasBeenDeclinedTooManyConnections}");
                            newClient.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        ///  Listen and connect to TCP client (TCP/IP Server) for a specific pump. Only few units can connect where as all pump can have a port in units mode of the datastream.
        /// </summary>
        async Task ListenAndConnectUnitAsync(TcpListener tcpListenerDevice, List<TcpClient> connectedTcpClientsDevice) {
            // Same accept-and-cap logic as ListenAndConnectAsync, but for one pump's listener and
            // client list. This allows up to 10 clients per pump port, independent of the main
            // port.
            while(!cancelTokenSource.Token.IsCancellationRequested) {
                TcpClient newClient = await tcpListenerDevice.AcceptTcpClientAsync(cancelTokenSource.Token);

                if(newClient != null) {
                    if(!connectedTcpClientsDevice.Contains(newClient)) {
                        Socket socket = newClient.Client;
                        IPEndPoint remoteIpEndPoint = socket.RemoteEndPoint as IPEndPoint;

                        if(connectedTcpClientsDevice.Count < 10) {
                            // This list is the one OnTimedEvent reads as
                            // listOfConnectedTcpClientLists[i], paired with the listener at the
                            // same index.
                            connectedTcpClientsDevice.Add(newClient);
                            _logger.Info($"{ID}{StaticStrings.TcpClientConnection}{remoteIpEndPoint.Address}{StaticStrings.Port}{remoteIpEndPoint.Port}{StaticStrings.HasBeenAccepted}");
                        } else {
                            _logger.Info($"{ID}{StaticStrings.TcpClientConnection}{remoteIpEndPoint.Address}{StaticStrings.Port}{remoteIpEndPoint.Port}{StaticStrings.HasBeenDeclinedTooManyConnections}");
                            newClient.Close();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Send data to device.
        /// </summary>
        void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e) {

            // determine data stream data
            if(Settings.OutputFormat == OutputFormats.ASCII) {
                // In ASCII format, job mode builds the combined summary line and units mode builds
                // one line covering all active pumps.
                switch (DataStreamMode)
                {
                    case DataStreamModes.Job:
                        Data.DataStream = GetDataString();
                        break;       
                    case DataStreamModes.Units:
                        Data.DataStream = GetDataString2();
                        break;
                    default:
                        throw new NotImplementedException();
                }           
                // ASCII encoding turns any non-ASCII character in the text into a question mark.
                Data.DataStreamArray = Encoding.ASCII.GetBytes(Data.DataStream);

            } else if(Settings.OutputFormat == OutputFormats.AccuFrac) {
                // determine binary float data


                // get combined and pump data
                float[] dataCombined = GetCombinedAndPumpDataAsFloatArray();


                // Four bytes per float: 73 values from GetCombinedAndPumpDataAsFloatArray give 292
                // bytes.
                Data.DataStreamArray = new byte[dataCombined.Length * 4];

                for(int i = 0; i < dataCombined.Length; i++)
                {
                    byte[] f = Helper.FloatToBytes(dataCombined[i]);
                    // Float i goes to bytes i*4 to i*4+3. For example, float 0 fills bytes 0 to 3
                    // and float 72 fills bytes 288 to 291. The byte order is whatever
                    // Helper.FloatToBytes produces.
                    Array.Copy(f, 0, Data.DataStreamArray, i * 4, 4);
                }
            }

            // determine pump data stream data
            if(DataStreamMode == DataStreamModes.Units) {
                if(listOfTcpListeners?.Count > 0) {
                    // A new list is built each tick with one ASCII line per listener index,
                    // including the slots of null listeners, whatever OutputFormat is set.
                    Data.DataStreamArrays = new List<byte[]>();
                    for(int i = 0; i < listOfTcpListeners.Count; i++) {
                        // The index is passed as a pump index, so entry i holds the data of
                        // Devices[i].
                        string pumpData = GetDataString2(i);
                        byte[] pumpDataBytes = Encoding.ASCII.GetBytes(pumpData);
                        Data.DataStreamArrays.Add(pumpDataBytes);
                    }
                }
            }



            // send data to device
            try {
                if(Settings.TcpIpIsEnabled) {

                    if(Settings.TcpMode == TcpModes.server) {
                        // send data to all connected tcp clients (TCP/IP Server)
                        lock(connectedTcpClients) {
                            // Held for the whole send, so accepts and Stop wait while a slow
                            // client write blocks.
                            if(connectedTcpClients.Count > 0) {
                                // Walks backwards so removing entry i does not shift entries that
                                // have not been visited yet.
                                for(int i = connectedTcpClients.Count - 1; i >= 0; i--) {
                                    SendToTcpClient(connectedTcpClients[i], Data.DataStreamArray, out bool remove);
                                    if(remove) {
                                        connectedTcpClients[i].Close();
                                        connectedTcpClients.Remove(connectedTcpClients[i]);
                                    }
                                }
                            }
                        }

                        if(DataStreamMode == DataStreamModes.Units) {

                            // send data to all connected pump tcp clients
                            if(listOfTcpListeners?.Count > 0) {
                                for(int i = 0; i < listOfTcpListeners.Count; i++) {

                                    // Index i pairs this client list with listener i and with
                                    // Data.DataStreamArrays[i].
                                    List<TcpClient> connectedTcpClientsPump = listOfConnectedTcpClientLists[i];
                                    if(connectedTcpClientsPump != null) {
                                        for(int j = connectedTcpClientsPump.Count - 1; j >= 0; j--) {
                                            SendToTcpClient(connectedTcpClientsPump[j], Data.DataStreamArrays[i], out bool remove);
                                            if(remove) {
                                                connectedTcpClientsPump[j].Close();
                                                connectedTcpClientsPump.Remove(connectedTcpClientsPump[j]);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    } else {

                        // send data to tcp server (TCP/IP Client)
                        if(tcpClient?.Connected ?? false) {
                            // Client mode sends only while connected. After a failed write the
                            // client is disposed and cleared, so the reconnect loop creates a new
                            // one within about five seconds.
                            SendToTcpClient(tcpClient, Data.DataStreamArray, out bool remove);
                            if(remove) {
                                tcpClient.Dispose();
                                tcpClient = null;
                            }
                        }
                    }
                }

                if(Settings.SerialIsEnabled) {
                    // try opening port if closed
                    if(serialPort != null) {
                        // The port object's existence is the only check. SendToSerialPortAsync
                        // reopens a closed port itself.
                        SendToSerialPortAsync(Data.DataStreamArray);
                    }
                }

            } catch(Exception ex) {
                // A failure is logged and ends only this tick's sending. The timer keeps firing.
                _logger.Error(ex, $"{ID}{StaticStrings.DataStreamErrorSending}");
            }
        }

        /// <summary>
        /// Send data array to tcp client.
        /// </summary>
        void SendToTcpClient(TcpClient client, byte[] dataStreamArray, out bool flagToRemove) {

            // Defaults to keeping the client. It is set to true when the client reports
            // disconnected or the write throws.
            flagToRemove = false;

            // Connected reflects the socket state as of its last I/O, so a peer that vanished is
            // often detected by the write below failing rather than by this check.
            if(!client.Connected) {
                flagToRemove = true;
                return;
            }

            try {
                var clientStream = client.GetStream();
                // A blocking write on the timer thread. In server mode the caller holds the
                // client-list lock while it runs.
                clientStream.Write(dataStreamArray, 0, dataStreamArray.Length);

            } catch(Exception ex) {
                Socket socket = client.Client;
                flagToRemove = true;

                // Server mode logs the remote peer's endpoint. Client mode logs the configured
                // server address and port.
                if(Settings.TcpMode == TcpModes.server) {
                    IPEndPoint remoteIpEndPoint = socket.RemoteEndPoint as IPEndPoint;
                    _logger.Error(ex, $"{ID}{StaticStrings.TcpClientConnection}{remoteIpEndPoint.Address}{StaticStrings.Port}{remoteIpEndPoint.Port}{StaticStrings.DataStreamErrorSendingRemovingClient}");
                } else {
                    _logger.Error(ex, $"{ID}{StaticStrings.TcpClientConnection}{Settings.IP}{StaticStrings.Port}{Settings.Port}{StaticStrings.DataStreamErrorSendingRemovingClient}");
                }
            }
        }

        /// <summary>
        /// Send data array to serial port.
        /// </summary>
        void SendToSerialPortAsync(byte[] dataStreamArray) {
            try {
                // Reopens a closed port before writing. Together with the Close in the catch, this
                // is how the serial link recovers on a later tick after an error.
                if(!serialPort.IsOpen) {
                    serialPort.Open();
                }
                // A blocking write that runs synchronously on the timer thread.
                serialPort.Write(dataStreamArray, 0, dataStreamArray.Length);

            } catch(Exception ex) {
                _logger.Error(ex, $"{ID}{StaticStrings.DataStreamSerialPortErrorSendingCheckingConnectedLoss}{Settings.SerialPort}{StaticStrings.Loss}");
                // Closing after any error means the next tick tries Open again.
                serialPort.Close();
            }
        }

        /// <summary>
        /// Get live data from all pumps as string (only for job mode).
        /// </summary>
        public string GetDataString() {

            // Pairs the current local time with the 20 combined values, then formats both into one
            // text line.
            Tuple<DateTime, float[]> dataArray = new Tuple<DateTime, float[]>(DateTime.Now, GetCombinedAndPumpDataAsArray());

            StringBuilder dataString = new StringBuilder();


            // Every occurrence of StaticStrings.dot in the configured date format is replaced by
            // the data separator, and the result is formatted with the invariant culture.
            dataString.Append(dataArray.Item1.ToString(Settings.DateTimeFormat.Replace(StaticStrings.dot, Settings.DataSeparator), System.Globalization.CultureInfo.InvariantCulture));   // Date/Time        
            dataString.Append(Settings.DataSeparator);
            // The line is the timestamp, a separator, the 20 values formatted by Helper with the
            // configured separators and rounding, and a newline.
            dataString.Append(Helper.DataArrayToString(dataArray.Item2, Settings.DataSeparator, Settings.DecimalSeparator, Settings.Rounding));
            dataString.Append(Environment.NewLine); // Data per pump

            return dataString.ToString();
        }


        /// <summary>
        /// Get combined and pump data as float array.
        /// </summary>
        float[] GetCombinedAndPumpDataAsFloatArray() {
            // One combined total plus three values for each of 24 pumps gives 73 floats. It reads
            // Devices[0] to Devices[23] regardless of NUMBER_OF_PUMPS, so Devices must hold at
            // least 24 entries.
            int size = 1 + 24 * 3;

            float[] dataArray = new float[size];

            int index = 0;

            // combined data
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpTotal.Value;

            // pump data
            for(int i = 0; i < 24; i++) {
                // Pump i fills indices 1+3i to 3+3i in the order suction pressure, discharge
                // pressure, rate. For example, pump index 2 fills indices 7, 8 and 9. The values
                // are copied as read, with no NaN or infinity replacement.
                dataArray[index++] = _multiPumpControl.Devices[i].DeviceData.PumpSuctionPressure.Value;
                dataArray[index++] = _multiPumpControl.Devices[i].DeviceData.PumpDischargePressure.Value;
                dataArray[index++] = _multiPumpControl.Devices[i].DeviceData.PumpRate.Value;
            }

            return dataArray;
        }

        /// <summary>
        /// Get combined and pump data as array.
        /// </summary>
        float[] GetCombinedAndPumpDataAsArray() {   

            // Five groups of four values: overall, then A, B, C and D. Each group holds max
            // pressure, average pressure, combined rate and combined total. For example, group B
            // starts at index 8.
            float[] dataArray = new float[20];

            int index = 0;

            // combined data
            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureMax.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureAverage.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpRate.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpTotal.Value;

            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureMaxA.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureAverageA.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpRateA.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalA.Value;

            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureMaxB.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureAverageB.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpRateB.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalB.Value;

            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureMaxC.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureAverageC.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpRateC.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalC.Value;

            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureMaxD.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.PressureAverageD.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpRateD.Value;
            dataArray[index++] = _multiPumpControl.MultiPumpData.CombinedPumpTotalD.Value;

            // remove nan or infinity
            ReplaceNanAndInfinityValues(ref dataArray);

            // The values reaching the caller have already passed through
            // ReplaceNanAndInfinityValues.
            return dataArray;
        }

        /// <summary>
        /// Get live data from all pumps as string (only for units mode).
        /// </summary>
        /// <param name="pumpIndex">-1 (default): get all pumps, 0-7: get pump with index 0-7</param>
        public string GetDataString2(int pumpIndex = -1) {
            // The channel-list setting is compared as a string against the first two entries of
            // UnitChannelLists. Any other value throws NotImplementedException. A pumpIndex of -1
            // covers all active pumps. Any other value indexes Devices, not the active list.
            if(Settings.ChannelList == UnitChannelLists[0])
                return GetDataStringDefault(pumpIndex);
            else if(Settings.ChannelList == UnitChannelLists[1])
                return GetDataStringInteliV0(pumpIndex);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// Any exception while building the line is caught and the UnknownError text is returned
        /// instead, so that text is what gets streamed.
        /// </summary>
        public string GetDataStringDefault(int pumpIndex = -1) {
            try
            {
                DateTime date = DateTime.Now;

                StringBuilder dataString = new StringBuilder();
                dataString.Append(date.ToString(Settings.DateTimeFormat.Replace(StaticStrings.dot, Settings.DataSeparator), System.Globalization.CultureInfo.InvariantCulture));



                // With pumpIndex -1 only the pumps in ActiveDevicesOnlyPumps are written, in that
                // array's order. An empty array yields just the timestamp and a newline.
                Device[] devices = _multiPumpControl.ActiveDevicesOnlyPumps;

                if (pumpIndex == -1)
                {
                    // all pumps

                    for (int i = 0; i < devices.Length; i++)
                    {
                        Device d = devices[i];

                        dataString.Append(Settings.DataSeparator);
                        // Each pump contributes a separator, its UnitUID, another separator and
                        // then its channel values from the device's own GetDasChannelsData. This
                        // matches the UnitUID, DateTime and channel order of
                        // GetDefaultModeChannelList only in which items appear.
                        dataString.Append(d.DeviceData.UnitUID);

                        dataString.Append(Settings.DataSeparator);
                        dataString.Append(Helper.DataArrayToString(d.GetDasChannelsData(), Settings.DataSeparator, Settings.DecimalSeparator, Settings.Rounding, d.DeviceData.UnitNameOrDefault, 0));
                    }
                }
                else
                {
                    // pumpIndex must be a valid Devices index. In this method an out-of-range
                    // value is caught and becomes the UnknownError text.
                    var d = _multiPumpControl.Devices[pumpIndex];

                    // pump at index
                    dataString.Append(Settings.DataSeparator);
                    dataString.Append(d.DeviceData.UnitUID);

                    dataString.Append(Settings.DataSeparator);
                    dataString.Append(Helper.DataArrayToString(d.GetDasChannelsData(), Settings.DataSeparator, Settings.DecimalSeparator, Settings.Rounding, d.DeviceData.UnitNameOrDefault, 0));
                }


                dataString.Append(Environment.NewLine); // Data per pump

                return dataString.ToString();
            }
            catch (Exception)
            {
                return StaticStrings.UnknownError;
            }
        }

        /// <summary>
        /// Unlike GetDataStringDefault there is no catch, so exceptions reach the caller. UnitUID
        /// is not appended separately, and values come from this class's 28-value
        /// GetDasChannelsData.
        /// </summary>
        public string GetDataStringInteliV0(int pumpIndex = -1) {
            DateTime date = DateTime.Now;

            StringBuilder dataString = new StringBuilder();
            dataString.Append(date.ToString(Settings.DateTimeFormat.Replace(StaticStrings.dot, Settings.DataSeparator), System.Globalization.CultureInfo.InvariantCulture));

            // The all-pumps case walks ActiveDevicesOnlyPumps. The single-pump case below indexes
            // Devices.
            Device[] devices = _multiPumpControl.ActiveDevicesOnlyPumps;
            
            if(pumpIndex == -1) {
                // all pumps

                for(int i = 0; i < devices.Length; i++) {
                    Device d = devices[i];
                    dataString.Append(Settings.DataSeparator);
                    dataString.Append(Helper.DataArrayToString(GetDasChannelsData(d), Settings.DataSeparator, Settings.DecimalSeparator, Settings.Rounding, d.DeviceData.UnitNameOrDefault, 21));
                }
            } else {

                // pump at index
                var d = _multiPumpControl.Devices[pumpIndex];
                dataString.Append(Settings.DataSeparator);
                dataString.Append(Helper.DataArrayToString(GetDasChannelsData(d), Settings.DataSeparator, Settings.DecimalSeparator, Settings.Rounding, d.DeviceData.UnitNameOrDefault, 21));
            }

            dataString.Append(Environment.NewLine); // Data per pump

            return dataString.ToString();
        }

        public string GetUnitsChannelList(string channelList) {
            // Devices[0] is the fallback template. The first connected pump is used instead when
            // any pump is connected, since channel names can differ per device.
            Device device = _multiPumpControl.Devices[0];
            if(_multiPumpControl.ConnectedPumps.Length != 0)
                device = _multiPumpControl.ConnectedPumps[0];

            // Returns the channel names joined by newlines. An unknown list name throws
            // NotImplementedException.
            if(channelList == UnitChannelLists[0])
                return string.Join(Environment.NewLine, GetDefaultModeChannelList(device));
            else if(channelList == UnitChannelLists[1]) {
                return string.Join(Environment.NewLine, GetInteliV0ModeChannelList(device));

            } else
                throw new NotImplementedException();
        }

        public List<string> GetDefaultModeChannelList(Device device) {
            DeviceData d = device.DeviceData;

            // Default mode lists UnitUID and DateTime first, then the names of the device's
            // DasChannels in their stored order.
            var dasChannelNameArray = device.DasChannels.Select(c => c.Name).ToArray();

            List<string> dasChannelList = new List<string> { StaticStrings.UnitUID, StaticStrings.DateTime };
            dasChannelList.AddRange(dasChannelNameArray);
            return dasChannelList;
        }

        float[] GetDasChannelsData(Device d) {
            // Devices with CommType None get 28 zeros, the same length as the filled array below,
            // so every line keeps its column count.
            if(d?.DeviceSettings?.CommType == DeviceSettings.CommTypes.None) return new float[28];

            DeviceData data = d.DeviceData;
            // The 28 values in fixed order. The lockup flag becomes 1 or 0, the gear feedback is
            // used as is, and position 20 is a constant 0.
            float[] dasChannelsData = new float[]{ data.EngineSpeed.Value, data.EngineOilPressure.Value, data.EngineFuelPressure.Value, data.EngineOilTemperature.Value,
                data.EngineFuelTemperature.Value, data.EngineCoolantTemperature.Value, data.TransmissionLockupEngaged ? 1 : 0,data.TransmissionCurrentGearFeedbackActual,data.TransmissionOilPressure.Value,data.TransmissionOilTemperature.Value,
                data.PumpDischargePressure.Value,data.PumpHydraulicHorsePower.Value,data.PumpPELubeOilPressure.Value,data.PumpPELubeOilTemperature.Value,data.PumpSuctionPressure.Value,
                data.PumpSpeed.Value,data.PumpRate.Value,data.PumpTotal.Value,data.EngineTotalHoursOfOperation.Value,data.PumpTotalHoursOfOperation.Value,0,
                data.EngineBatteryVoltage.Value,data.EngineIntercoolerTemperature.Value,data.EngineChargeAirPressure.Value,data.EngineCrankasePressure.Value,data.ExhaustTemperatureLeft.Value,
                data.ExhaustTemperatureRight.Value,data.EngineLoad.Value,
            };
            // NaN and infinity are replaced before formatting so every column holds a finite
            // number.
            ReplaceNanAndInfinityValues(ref dasChannelsData);
            return dasChannelsData;
        }

        /// <summary>
        /// Returns the inteli V0 channel list.
        /// </summary>
        /// <returns>List of all InteliV0 channels</returns>
        public List<string> GetInteliV0ModeChannelList(Device device) {
            DeviceData d = device.DeviceData;

            // A fixed list of 29 names, the same for any device. GetDasChannelsData returns 28
            // values and has no UnitUID entry.
            List<string> dasChannelList = new List<string>
            {
                StaticStrings.Engine_Speed,
                StaticStrings.Engine_OilPressure,
                StaticStrings.Engine_FuelPressure,
                StaticStrings.Engine_Oil_Temp,
                StaticStrings.Engine_Fuel_Temp,
                StaticStrings.Engine_Coolant_Temp,
                StaticStrings.Transmission_Lockup_Engaged,
                StaticStrings.Transmission_Current_Gear_Feedback,
                StaticStrings.Transmission_Oil_Pressure,
                StaticStrings.Transmission_Oil_Temp,
                StaticStrings.Pump_DischargePressure,
                StaticStrings.Pump_HydraulicHorsePower,
                StaticStrings.Pump_PElubeOilPressure,
                StaticStrings.Pump_PElubeOilTemp,
                StaticStrings.Pump_SuctionPressure,
                StaticStrings.Pump_Speed,
                StaticStrings.Pump_Rate,
                StaticStrings.Pump_Total,
                StaticStrings.Engine_TotalHoursOfOperation,
                StaticStrings.Pump_TotalHoursOfOperation,
                StaticStrings.Metering_TotalHoursOfOperation,
                StaticStrings.UnitUID,
                StaticStrings.Engine_BatteryVoltage,
                StaticStrings.Engine_IntercoolerTemp,
                StaticStrings.Engine_ChargeAirPressure,
                StaticStrings.Engine_CrankcasePressure,
                StaticStrings.Engine_ExhaustTempLeft,
                StaticStrings.Engine_ExhaustTempRight,
                StaticStrings.Engine_Load
            };

            return dasChannelList;
        }

        /// <summary>
        /// Maps a 0-based pump index to DataStream_Unit_(index+1) for indices 0 to 33. For example,
        /// 0 gives DataStream_Unit_1 and 33 gives DataStream_Unit_34. Any other index falls back to
        /// DataStream_Units.
        /// </summary>
        MessageSources GetMessageSource(int index) {
            int pumpID = index + 1;

            switch(pumpID) {
                case 1:
                return MessageSources.DataStream_Unit_1;
                case 2:
                return MessageSources.DataStream_Unit_2;
                case 3:
                return MessageSources.DataStream_Unit_3;
                case 4:
                return MessageSources.DataStream_Unit_4;
                case 5:
                return MessageSources.DataStream_Unit_5;
                case 6:
                return MessageSources.DataStream_Unit_6;
                case 7:
                return MessageSources.DataStream_Unit_7;
                case 8:
                return MessageSources.DataStream_Unit_8;
                case 9:
                return MessageSources.DataStream_Unit_9;
                case 10:
                return MessageSources.DataStream_Unit_10;
                case 11:
                return MessageSources.DataStream_Unit_11;
                case 12:
                return MessageSources.DataStream_Unit_12;
                case 13:
                return MessageSources.DataStream_Unit_13;
                case 14:
                return MessageSources.DataStream_Unit_14;
                case 15:
                return MessageSources.DataStream_Unit_15;
                case 16:
                return MessageSources.DataStream_Unit_16;
                case 17:
                return MessageSources.DataStream_Unit_17;
                case 18:
                return MessageSources.DataStream_Unit_18;
                case 19:
                return MessageSources.DataStream_Unit_19;
                case 20:
                return MessageSources.DataStream_Unit_20;
                case 21:
                return MessageSources.DataStream_Unit_21;
                case 22:
                return MessageSources.DataStream_Unit_22;
                case 23:
                return MessageSources.DataStream_Unit_23;
                case 24:
                return MessageSources.DataStream_Unit_24;
                case 25:
                return MessageSources.DataStream_Unit_25;
                case 26:
                return MessageSources.DataStream_Unit_26;
                case 27:
                return MessageSources.DataStream_Unit_27;
                case 28:
                return MessageSources.DataStream_Unit_28;
                case 29:
                return MessageSources.DataStream_Unit_29;
                case 30:
                return MessageSources.DataStream_Unit_30;
                case 31:
                return MessageSources.DataStream_Unit_31;
                case 32:
                return MessageSources.DataStream_Unit_32;
                case 33:
                return MessageSources.DataStream_Unit_33;
                case 34:
                return MessageSources.DataStream_Unit_34;
            }

            return MessageSources.DataStream_Units;
        }
    }
}
