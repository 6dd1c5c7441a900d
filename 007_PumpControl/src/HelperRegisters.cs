/*
 * Register decoding and bit helpers of the Modbus links: a value is read from a block of
 * registers read from register `offset` on, so register r sits at index r - offset. Two-register
 * values have the high word first when bigEndianWords (Impact Pro), else the low word first (Impact Lite).
 */
namespace PumpControl
{
    public static partial class Helper
    {
        public static bool CheckBit(this ushort value, int bit) => (value & (1 << bit)) != 0;

        public static void SetBit(ref ushort[] values, int index, int bit, bool state)
        {
            if (state) values[index] |= (ushort)(1 << bit);
            else values[index] &= (ushort)~(1 << bit);
        }

        /// <summary>
        /// True when both arrays hold the same values; anyNewValue tells whether a bit is set in
        /// newValues that was not set in oldValues (a new message).
        /// </summary>
        public static bool CompareArrays(ushort[] newValues, ushort[] oldValues, out bool anyNewValue)
        {
            anyNewValue = false;
            bool equal = oldValues != null && newValues.Length == oldValues.Length;
            for (int i = 0; i < newValues.Length; i++)
            {
                ushort old = oldValues != null && i < oldValues.Length ? oldValues[i] : (ushort)0;
                if (newValues[i] != old) equal = false;
                if ((newValues[i] & ~old) != 0) anyNewValue = true;
            }
            return equal;
        }

        public static short GetShort(Memory<ushort> data, int register, ushort offset) => (short)data.Span[register - offset];

        public static ushort GetUshort(Memory<ushort> data, ushort register, ushort offset) => data.Span[register - offset];

        public static float ConvertShortToFloat(Memory<ushort> data, int register, ushort offset, float factor = 1f) => GetShort(data, register, offset) * factor;

        public static uint GetUint(Memory<ushort> data, ushort register, ushort offset, bool bigEndianWords)
        {
            var span = data.Span;
            uint first = span[register - offset], second = span[register - offset + 1];
            return bigEndianWords ? (first << 16) | second : (second << 16) | first;
        }

        public static int GetInt2Reg(Memory<ushort> data, ushort register, ushort offset, bool bigEndianWords) => unchecked((int)GetUint(data, register, offset, bigEndianWords));

        /// <summary>NaN and infinity read as 0.</summary>
        public static float GetFloat(Memory<ushort> data, ushort register, ushort offset, bool bigEndianWords)
        {
            var value = BitConverter.Int32BitsToSingle(GetInt2Reg(data, register, offset, bigEndianWords));
            return float.IsNaN(value) || float.IsInfinity(value) ? 0 : value;
        }

        /// <summary>
        /// Byte 1 is the low byte of the register, byte 0 the high byte.
        /// </summary>
        public static byte GetByte(Memory<ushort> data, ushort register, ushort byteIndex, ushort offset) => (byte)(byteIndex == 1 ? data.Span[register - offset] & 0xFF : data.Span[register - offset] >> 8);

        /// <summary>
        /// Impact Pro text block: the register after the first holds the text length in registers,
        /// the text follows from the third register on, one UTF-16 character a register. A length
        /// outside 1..999 or beyond the block gives "".
        /// </summary>
        public static string GetText(Memory<ushort> data, int register, ushort offset)
        {
            var span = data.Span;
            int length = (short)span[register - offset + 1];
            if (length <= 0 || length >= 1000 || register - offset + 2 + length > span.Length)
                return "";
            return new string(System.Runtime.InteropServices.MemoryMarshal.Cast<ushort, char>(span.Slice(register - offset + 2, length)));
        }

        /// <summary>
        /// The two register ranges of a diagnostic area joined into one array.
        /// </summary>
        public static ushort[] GetDiagArray(Memory<ushort> data, ushort register1, ushort count1, ushort register2, ushort count2, ushort offset)
        {
            return data.Span.Slice(register1 - offset, count1).ToArray().Concat(data.Span.Slice(register2 - offset, count2).ToArray()).ToArray();
        }

        public static byte[] FloatToBytes(float value) => BitConverter.GetBytes(value);

        public static bool TryConvertToDouble(string text, out double value)
        {
            return double.TryParse(text?.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        public static async Task Delay(TimeSpan delay, CancellationToken token)
        {
            try
            {
                await Task.Delay(delay, token);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
