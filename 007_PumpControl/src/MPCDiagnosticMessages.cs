/*
 * The program's own diagnostic messages for one source (a unit, or the whole program): alarm
 * trouble codes and status messages of the services. A message is listed while it is active and
 * dropped when it turns inactive; each change raises DiagnosticMessagesChanged, and a new or
 * changed text also DiagnosticMessagesNewOrChanged.
 */
using NLog;
using PumpControl.Models;
using static PumpControl.Models.DiagMessageModel;

namespace PumpControl
{
    public class MPCDiagnosticMessages
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public delegate void DiagnosticMessagesChangedEvent(object sender);
        public delegate void DiagnosticMessagesNewOrChangedEvent(object sender);
        public event DiagnosticMessagesChangedEvent DiagnosticMessagesChanged;
        public event DiagnosticMessagesNewOrChangedEvent DiagnosticMessagesNewOrChanged;

        private readonly List<DiagMessageModel> messages = new List<DiagMessageModel>();

        public string UnitName { get; }

        public MPCDiagnosticMessages(MultiPumpSettings settings, string unitName)
        {
            UnitName = unitName;
        }

        /// <summary>
        /// A copy of the active messages, newest first.
        /// </summary>
        public List<DiagMessageModel> GetMessages(string language)
        {
            lock (messages)
                return messages.OrderByDescending(m => m.Timestamp).ToList();
        }

        /// <summary>
        /// Sets (active) or clears (inactive) a trouble code; eventText tells what raised it.
        /// </summary>
        public void AddDiagnosticTroubleCode(string code, MessageSources source, MessageType type, bool active, string eventText)
        {
            if (SetOrUpdate(code, source, type, active, code))
                logger.Info($"{UnitName}: {eventText} {code} {(active ? "set" : "cleared")}");
        }

        public void SetOrUpdateDiagnosticMessage(string id, MessageSources source, MessageType type, bool active, string text)
        {
            SetOrUpdate(id, source, type, active, text);
        }

        private bool SetOrUpdate(string id, MessageSources source, MessageType type, bool active, string text)
        {
            bool newOrChanged = false;
            lock (messages)
            {
                var existing = messages.FindIndex(m => m.ID == id && m.Source == source);
                if (!active)
                {
                    if (existing < 0) return false;
                    messages.RemoveAt(existing);
                }
                else
                {
                    if (existing >= 0 && messages[existing].Text == text && messages[existing].Type == type) return false;
                    var message = new DiagMessageModel(UnitName, "", "", id, DateTime.Now, text, source, type);
                    if (existing >= 0) messages[existing] = message; else messages.Add(message);
                    newOrChanged = true;
                }
            }
            DiagnosticMessagesChanged?.Invoke(this);
            if (newOrChanged) DiagnosticMessagesNewOrChanged?.Invoke(this);
            return true;
        }
    }
}
