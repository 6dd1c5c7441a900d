/*
 * Helper.GetDiagMessages: the diagnostic messages of the GOES message list (SolnoNorDiagMess).
 */
using PumpControl.Comm.SolnoNor;
using PumpControl.Models;

namespace PumpControl
{
    public static partial class Helper
    {
        /// <summary>
        /// Number of registers of a diagnostic area read from its first register; the rest of the
        /// array comes from its second register (GetDiagArray).
        /// </summary>
        private const int DIAG_FIRST_RANGE = 8;

        /// <summary>
        /// One message per set bit of a diagnostic area, identified as "register:bit" and worded by
        /// the message list; a message already listed keeps its time stamp.
        /// </summary>
        public static List<DiagMessageModel> GetDiagMessages(Device device, SolnoNorDiagMess diagMessages, int register1, int register2, ushort[] diagArray, List<DiagMessageModel> previousMessages, DiagMessageModel.MessageSources source)
        {
            var messages = new List<DiagMessageModel>();
            for (int i = 0; i < diagArray.Length; i++)
            {
                ushort register = (ushort)(i < DIAG_FIRST_RANGE ? register1 + i : register2 + i - DIAG_FIRST_RANGE);
                for (ushort bit = 0; bit < 16; bit++)
                {
                    if ((diagArray[i] & (1 << bit)) == 0) continue;
                    string id = diagMessages.GetIdentifier(register, bit);
                    var previous = previousMessages?.Find(m => m.ID == id && m.Source == source);
                    messages.Add(previous ?? new DiagMessageModel(device, id, DateTime.Now, diagMessages.GetMessage(id, device.DeviceSettings.Language), source, DiagMessageModel.MessageType.Error) { RegisterNumber = register });
                }
            }
            return messages;
        }

    }
}
