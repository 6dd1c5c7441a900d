/*
 * Register decoders of the Impact Lite parsers (SolnoNorTCP.Parsers.cs) as extension methods on a block of
 * registers read from register `offset` on. Two-register values pass bigEndianWords on to Helper
 * (true: high word first). Lite texts hold two ASCII characters a register, high byte first.
 */
using PumpControl.Comm.SolnoNor;
using PumpControl.Models;

namespace PumpControl.Extensions
{
    public static class RegisterExtensions
    {
        public static short GetShort(this Memory<ushort> data, int register, ushort offset) => Helper.GetShort(data, register, offset);

        public static ushort GetUshort(this Memory<ushort> data, ushort register, ushort offset) => Helper.GetUshort(data, register, offset);

        public static float GetFloat(this Memory<ushort> data, ushort register, ushort offset, bool bigEndianWords) => Helper.GetFloat(data, register, offset, bigEndianWords);

        public static int GetInt2Reg(this Memory<ushort> data, ushort register, ushort offset, bool bigEndianWords) => Helper.GetInt2Reg(data, register, offset, bigEndianWords);

        public static byte GetByte(this Memory<ushort> data, ushort register, ushort bytePosition, ushort offset) => Helper.GetByte(data, register, bytePosition, offset);

        public static ushort[] GetDiagArray(this Memory<ushort> data, ushort register1, ushort count1, ushort register2, ushort count2, ushort offset) => Helper.GetDiagArray(data, register1, count1, register2, count2, offset);

        public static bool CompareArrays(this ushort[] newValues, ushort[] oldValues, out bool anyNewValue) => Helper.CompareArrays(newValues, oldValues, out anyNewValue);

        /// <summary>
        /// Up to maxChars characters from register on, ending at the first zero byte.
        /// </summary>
        public static string GetTextImpactLite(this Memory<ushort> data, ushort register, ushort offset, int maxChars)
        {
            var text = new System.Text.StringBuilder();
            var span = data.Span;
            for (int i = register - offset; i < span.Length && text.Length < maxChars; i++)
            {
                foreach (int b in new[] { span[i] >> 8, span[i] & 0xFF })
                {
                    if (b == 0 || text.Length >= maxChars) return text.ToString().Trim();
                    text.Append((char)b);
                }
            }
            return text.ToString().Trim();
        }

        /// <summary>
        /// Lite diagnostic areas have two ranges of equal length: index i of the joined array is
        /// register1 + i in the first half and register2 + i - half in the second.
        /// </summary>
        public static List<DiagMessageModel> GetDiagMessagesLite(this Memory<ushort> data, Device device, SolnoNorDiagMess diagMessages, ushort register1, ushort register2, ushort[] diagArray, List<DiagMessageModel> previousMessages, DiagMessageModel.MessageSources source)
        {
            var messages = new List<DiagMessageModel>();
            int half = diagArray.Length / 2;
            for (int i = 0; i < diagArray.Length; i++)
            {
                ushort register = (ushort)(i < half ? register1 + i : register2 + i - half);
                for (ushort bit = 0; bit < 16; bit++)
                {
                    if (!diagArray[i].CheckBit(bit)) continue;
                    string id = diagMessages.GetIdentifier(register, bit);
                    var previous = previousMessages?.Find(m => m.ID == id && m.Source == source);
                    messages.Add(previous ?? new DiagMessageModel(device, id, DateTime.Now, diagMessages.GetMessage(id, device.DeviceSettings.Language), source, DiagMessageModel.MessageType.Error) { RegisterNumber = register });
                }
            }
            return messages;
        }
    }
}
