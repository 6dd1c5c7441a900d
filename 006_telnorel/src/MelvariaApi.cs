/*
 * What the pump links call to confirm a pump's DM1 faults: ConfirmDM finds the pump by its id among those registered
 * with a started TelnoRel listener and sends it ClearActiveTroubleCodes with its confirmation.
 */
using telnorel;
using telnorel.dto.commands;

namespace TelnoRel;

public static class MelvariaApi
{
    /// <summary>The started listeners (TelnoRel.StartAsync adds, StopAsync removes).</summary>
    internal static readonly List<telnorel.TelnoRel> Listeners = [];

    public class ConfirmDM
    {
        private readonly int timeoutMs;
        private readonly string pumpId;
        private MelvariaPump? pump;
        private MelvariaCommand<ClearActiveTroubleCodes>? command;

        public ConfirmDM(int timeoutMs, string pumpId)
        {
            this.timeoutMs = timeoutMs;
            this.pumpId = pumpId;
        }

        public void Load()
        {
            lock (Listeners) pump = Listeners.Select(l => l.GetPumpByName(pumpId)).FirstOrDefault(p => p != null);
            command = new MelvariaCommand<ClearActiveTroubleCodes>(new ClearActiveTroubleCodes(), true);
        }

        /// <summary>True when the pump confirmed (RECEIVED_OK) within the timeout.</summary>
        public bool SendMessage()
        {
            if (pump == null || command == null) return false;
            var send = Task.Run(() => pump.HttpClient.PutControlCommand(command));
            return send.Wait(timeoutMs) && send.Result.Item1 && send.Result.Item2?.CommandExecutionStatus?.Value == "RECEIVED_OK";
        }
    }
}
