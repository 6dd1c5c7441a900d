/*
 * Cross-checks coded channel values exchanged between two controllers and derives the next coded
 * value. Both check methods encode values with one private transform (scale by ovp, divide by mg,
 * rotate left by mg bits) and compare the result with the peer's answer. A match refreshes
 * LastSuccessfulCheck, which ProtocolCheckTimeout compares against 20 seconds. MpcCheckOrCalculate
 * also restarts SafetyTimerStart, which SafetyTimerTimeout compares against 5 seconds, and Reset
 * restarts both clocks.
 */
using System;

namespace PumpControl.Comm.SolnoNor;

public class SolnoNorTCP_PP
{
    public DateTime LastSuccessfulCheck { get; private set; } = DateTime.UtcNow;

    public DateTime SafetyTimerStart { get; private set; } = DateTime.UtcNow;

    public bool ProtocolCheckTimeout => (DateTime.UtcNow - LastSuccessfulCheck).TotalSeconds > 20;

    public bool SafetyTimerTimeout => (DateTime.UtcNow - SafetyTimerStart).TotalSeconds > 5;

    /// <summary>
    /// Acts only when answerMpc is nonzero: it checks answerMpc against the encoded value, then
    /// encodes answerMpc itself as newValue. answerHppu is never read.
    /// </summary>
    public void HppuCheckOrCalculate(short value, short answerMpc, short answerHppu, float ovp, float mg, out bool hppuValuCalculated, out short newValue, out bool mpcValueChecked, out bool mpcValueInvalid)
    {
        hppuValuCalculated = false;
        newValue = 0;
        mpcValueChecked = false;
        mpcValueInvalid = false;
        if (answerMpc != 0)
        {
            short num = CalculateHppuRemoteChannelValue(value, ovp, mg);
            mpcValueChecked = true;
            mpcValueInvalid = answerMpc != num;
            if (!mpcValueInvalid)
            {
                LastSuccessfulCheck = DateTime.UtcNow;
                System.Diagnostics.Debug.WriteLine("<unreadable>");
            }
            short num2 = CalculateHppuRemoteChannelValue(answerMpc, ovp, mg);
            hppuValuCalculated = true;
            newValue = num2;
        }
    }

    public void Reset()
    {
        LastSuccessfulCheck = DateTime.UtcNow;
        SafetyTimerStart = DateTime.UtcNow;
    }

    public void MpcCheckOrCalculate(short value, short answerMpc, short answerHppu, float ovp, float mg, out bool mpcValueCalculated, out short newValue, out bool hppuValueChecked, out bool hppuValueInvalid)
    {
        mpcValueCalculated = false;
        newValue = 0;
        hppuValueChecked = false;
        hppuValueInvalid = false;
        // When all three inputs are zero, the safety timer restarts without counting as a
        // successful check.
        if (value == 0 && answerMpc == 0 && answerHppu == 0)
        {
            SafetyTimerStart = DateTime.UtcNow;
        }
        if (value != 0)
        {
            newValue = CalculateHppuRemoteChannelValue(value, ovp, mg);
            mpcValueCalculated = true;
        }
        if (answerHppu != 0)
        {
            // The expected answer is the encoded answerMpc, not the encoded value.
            short num = CalculateHppuRemoteChannelValue(answerMpc, ovp, mg);
            hppuValueChecked = true;
            hppuValueInvalid = answerHppu != num;
            if (!hppuValueInvalid)
            {
                LastSuccessfulCheck = DateTime.UtcNow;
                SafetyTimerStart = DateTime.UtcNow;
                System.Diagnostics.Debug.WriteLine("<unreadable>");
            }
        }
    }

    private short CalculateHppuRemoteChannelValue(short rawValue, float ovp, float mg)
    {
        // Factors below 1 fall back to fixed values. Example: value 10, ovp 2.4 and mg 0.5 give
        // factors 2 and 3, then 20 / 3 = 6, and 6 rotated left 3 bits = 48.
        short num = ((!(ovp < 1f)) ? Round(ovp) : ((short)1234));
        short num2 = ((!(mg < 1f)) ? Round(mg) : ((short)3));
        short num3 = (short)(rawValue * num);
        short num4 = (short)(num3 / num2);
        short num5 = (short)RotateLeft((ushort)num4, num2);
        // A zero result is replaced because the check methods treat 0 as no value.
        if (num5 == 0)
        {
            return 123;
        }
        return num5;
    }

    private static ushort RotateLeft(ushort value, int rotate)
    {
        // Only the low four bits count, so mg 16 rotates by 0 bits.
        rotate &= 0xF;
        if (rotate == 0)
        {
            return value;
        }
        return (ushort)((value << rotate) | (value >> 16 - rotate));
    }

    private static short Round(float f)
    {
        return (short)Math.Round(f, MidpointRounding.ToEven);
    }
}
