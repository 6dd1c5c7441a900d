/*
 * Sends JSON requests to one device's HTTP API and reports each outcome as a (success, body) tuple
 * instead of throwing. All requests share one HttpClient with a 3-second timeout and one set of
 * JSON options, and any exception, including a timeout, is logged and becomes (false, default).
 * Commands go through PutCommand or PutControlCommand, which stamp an increasing MessageId before
 * the PUT. PutControlCommand can then poll the device with status commands until the command is
 * reported as received.
 */
using telnorel.dto.commands;
using NLog;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;


public class MelvariaHttpClient
{
    private readonly HttpClient _client;
    /// <summary>
    /// Reading ignores property-name case, and writing leaves null properties out of the JSON.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// This counter is shared by every command sent through this instance, status polls included.
    /// It is pre-incremented, so the first command carries 1.
    /// </summary>
    public int MessageId { get; private set; } = 0;
    public MelvariaHttpClient(string host, int port = 3000)
    {
        _client = new HttpClient
        {
            BaseAddress = new Uri($"http://{host}:{port}/"),
            Timeout = TimeSpan.FromSeconds(3)
        };
    }

    public async Task<(bool, T?)> GetAsync<T>(string path)
    {
        try
        {
            var r = await _client.GetAsync(path);
            // Both a non-success status code and a body that deserializes to null report failure.
            if (!r.IsSuccessStatusCode) return (false, default);
            var json = await r.Content.ReadAsStringAsync();
            var obj = JsonSerializer.Deserialize<T>(json, _jsonOptions);
            if (obj == null) return (false, default);
            return (true, obj);
        }
        catch (Exception e)
        {
            logger.Error(e, $"Error in MelvariaHttpClient Get request to {path}");
            return (false, default);
        }
    }
    private async Task<(bool, T?)> PostAsync<T>(string path, object data)
    {
        try
        {
            var json = JsonSerializer.Serialize(data, _jsonOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var r = await _client.PostAsync(path, content);
            if (!r.IsSuccessStatusCode) return (false, default);

            var responseJson = await r.Content.ReadAsStringAsync();
            var obj = JsonSerializer.Deserialize<T>(responseJson, _jsonOptions);
            return (true, obj);
        }
        catch (Exception e)
        {
            logger.Error(e, $"Error in MelvariaHttpClient Post request to {path}");
            return (false, default);
        }
    }

    public async Task<(bool, TResponse?)> PutCommand<TRequest,TResponse>(MelvariaCommand<TRequest> command)
    {
        command.MessageId = ++MessageId;
        return await PutAsync<TResponse>("control/command", command);
    }

    /// <summary>
    /// Sends the command, and when the send succeeds and command.ExpectingResponse is set, polls
    /// for its execution status using the original MessageId.
    /// </summary>
    public async Task<(bool, CommandResponse?)> PutControlCommand<T>(MelvariaCommand<T> command)
    {
        command.MessageId = ++MessageId;
        var result = await PutAsync<CommandResponse>("control/command", command);
        if (result.Item1 && command.ExpectingResponse)
        {
            //wait until we have answer
            var mId = command.MessageId;
            // In the worst case polling adds about 10 ms plus ten 100 ms pauses, on top of up to
            // ten request round trips of at most 3 s each.
            await Task.Delay(10);

            for (int i=0;i< 10;i++)
            {
                // Each poll is itself a control command, built with false as its second argument,
                // and takes a fresh MessageId: after command N the polls carry N+1, N+2 and so on.
                result = await PutControlCommand<ExecutionCommandStatus>(new MelvariaCommand<ExecutionCommandStatus>(new ExecutionCommandStatus(mId), false));
                if (result.Item1)
                {
                    // A failed poll or NOT_YET_RECEIVED keeps the loop going. RECEIVED_OK returns
                    // that poll's response as success. Any other status is turned into a failure
                    // that carries the response, and polling ends.
                    if (result.Item2?.CommandExecutionStatus?.Value != "NOT_YET_RECEIVED")
                    {
                        if (result.Item2?.CommandExecutionStatus?.Value == "RECEIVED_OK")
                        {
                            return result;
                        }
                        result = (false, result.Item2);
                        break;
                    }
                }
                await Task.Delay(100);
            }

            // This point is reached only when polling ended without RECEIVED_OK. If ten polls pass
            // without a final status, the last poll's tuple is returned as is. Commands that set a
            // control variable are logged with their last status and message.
            if (command.Command is SetControlVariableCommandBase c)
            {
                Debug.WriteLine($"Command {c.CommandId}/{c.VariableId}, status: {result.Item2?.CommandExecutionStatus?.Value}, message: {result.Item2?.CommandExecutionStatus?.Message}");
                logger.Error($"Command {c.CommandId}/{c.VariableId}, status: {result.Item2?.CommandExecutionStatus?.Value}, message: {result.Item2?.CommandExecutionStatus?.Message}");
            }
        }
        
        return result;
    }

    private async Task<(bool, T?)> PutAsync<T>(string path, object data)
    {
        try
        {
            var json = JsonSerializer.Serialize(data, _jsonOptions);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var r = await _client.PutAsync(path, content);
            if (!r.IsSuccessStatusCode) return (false, default);

            var responseJson = await r.Content.ReadAsStringAsync();
            // Unlike GetAsync, a successful status whose body deserializes to null still returns
            // (true, null).
            var obj = JsonSerializer.Deserialize<T>(responseJson, _jsonOptions);
            return (true, obj);
        }
        catch (Exception e)
        {
            logger.Error(e, $"Error in MelvariaHttpClient Put request to {path}");
            return (false, default);
        }
    }
}
