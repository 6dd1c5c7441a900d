/*
 * The device-manager MQTT client of the unit server: it connects to the broker the server runs,
 * forwards every unit's live data (PrimeComm/+/livedata) as raw JSON, and asks the server to launch
 * a device module (the DeviceConfig as JSON on PrimeComm/DeviceManager/launch) or to exit one (the
 * unit name on PrimeComm/DeviceManager/exit).
 */
using System;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using PrimeWrapper;

namespace PrimeCommMqttApi
{
    public class ProtocolLevelMQTTClient
    {
        public const string LaunchTopic = "PrimeComm/DeviceManager/launch";
        public const string ExitTopic = "PrimeComm/DeviceManager/exit";
        private const string LiveDataFilter = "PrimeComm/+/livedata";

        private readonly IMqttClient _client;
        private readonly MqttClientOptions _options;

        public event EventHandler<string> DeviceLiveDataReceived;
        public bool HasDeviceLiveDataSubscribers => DeviceLiveDataReceived != null;

        public ProtocolLevelMQTTClient(string ip, int port)
        {
            _client = new MqttClientFactory().CreateMqttClient();
            _options = new MqttClientOptionsBuilder().WithTcpServer(ip, port).Build();
            _client.ApplicationMessageReceivedAsync += e =>
            {
                DeviceLiveDataReceived?.Invoke(this, Encoding.UTF8.GetString(e.ApplicationMessage.Payload));
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// Throws when the broker cannot be reached; the caller retries.
        /// </summary>
        public async Task ConnectAsync()
        {
            await _client.ConnectAsync(_options, CancellationToken.None);
            await _client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter(f => f.WithTopic(LiveDataFilter)).Build());
        }

        public async Task DisconnectAsync()
        {
            if (_client.IsConnected)
                await _client.DisconnectAsync();
            _client.Dispose();
        }

        public Task SendLaunchDeviceModuleAsync(DeviceConfig config) =>
            PublishAsync(LaunchTopic, JsonSerializer.Serialize(config));

        public Task SendExitDeviceCommandAsync(string name) => PublishAsync(ExitTopic, name);

        private Task PublishAsync(string topic, string payload) =>
            _client.PublishAsync(new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(payload)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.ExactlyOnce)
                .Build());
    }
}
