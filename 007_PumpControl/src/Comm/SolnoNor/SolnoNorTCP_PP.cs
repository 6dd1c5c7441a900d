using System;
using DebuggerBrowsableAttribute = System.Diagnostics.DebuggerBrowsableAttribute;
using DebuggerBrowsableState = System.Diagnostics.DebuggerBrowsableState;
using IEnumerable = System.Collections.IEnumerable;
using IEnumerator = System.Collections.IEnumerator;
namespace PumpControl.Comm.SolnoNor;

/// <summary>
/// SolnoNor_TCP_PP Protocol for PP Systems
///
/// The device is considered offline if no check succeeded within 600s
/// (protocol check timeout).
/// </summary>
public class SolnoNorTCP_PP
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private DateTime lastSuccessfulCheck = DateTime.UtcNow;

	public DateTime LastSuccessfulCheck
	{
		get
		{
			return this.lastSuccessfulCheck;
		}
		private set
		{
			this.lastSuccessfulCheck = value;
		}
	}

	public bool ProtocolCheckTimeout => (DateTime.UtcNow - this.LastSuccessfulCheck).TotalSeconds > 600.0;

	/// <summary>
	/// For HPPU devices: compare value received from HPPU with value sent to MPC and
	/// calculate the sum waiting for the MPC to receive.
	/// 
	/// All ushorts are represented by shorts because the ModbusTCP library can't handle ushorts.
	/// Values above short max are represented as negative shorts with the same bits set.
	/// </summary>
	/// <param name="value">The value sent to HPPU</param>
	/// <param name="answerMpc">
	/// The value sent by MPC. 
	/// If 0 the response from MPC is referenced as 0, therefore skipping the MPC check.
	/// </param>
	/// <param name="answerHppu">The value sent by HPPU.</param>
	/// <param name="ovp"> down-converted OVP</param>
	/// <param name="mg"> gain</param>
	/// <param name="hppuValuCalculated">
	/// Flag whether calculation of a new value was performed. If False further
	/// processing of newValue is not recommended.
	/// </param>
	/// <param name="newValue">The value to be sent to MPC if calculated</param>
	/// <param name="mpcValueChecked">Flag if MPC value has been checked within this request.</param>
	/// <param name="mpcValueInvalid">Flag if MPC value check has failed at this request.</param>
	public void HppuCheckOrCalculate(short value, short answerMpc, short answerHppu, float ovp, float mg, out bool hppuValuCalculated, out short newValue, out bool mpcValueChecked, out bool mpcValueInvalid)
	{
		hppuValuCalculated = false;
		newValue = 0;
		mpcValueChecked = false;
		mpcValueInvalid = false;
		if (answerMpc != 0)
		{
			short expected = this.CalculateRegisterValue(value, ovp, mg);
			mpcValueChecked = true;
			if (!(mpcValueInvalid = answerMpc != expected))
			{
				this.LastSuccessfulCheck = DateTime.UtcNow;
			}
			short calculated = this.CalculateRegisterValue(answerMpc, ovp, mg);
			hppuValuCalculated = true;
			newValue = calculated;
		}
	}

	public void Reset()
	{
		this.LastSuccessfulCheck = DateTime.UtcNow;
	}

	/// <summary>
	/// For MPC devices: compare value received from MPC with value sent to HPPU and
	/// calculate the sum waiting for the HPPU to receive.
	/// 
	/// All ushorts are represented by shorts because the ModbusTCP library can't handle ushorts.
	/// Values above short max are represented as negative shorts with the same bits set.
	/// </summary>
	/// <param name="value">The value sent to MPC</param>
	/// <param name="answerMpc">The value sent by MPC</param>
	/// <param name="answerHppu">
	/// The value sent by HPPU. If 0 the the response from HPPU is referenced as 0,
	/// therefore skipping the HPPU check.
	/// </param>
	/// <param name="ovp"> down-converted OVP</param>
	/// <param name="mg"> gain</param>
	/// <param name="mpcValueCalculated">
	/// Flag whether calculation of a new value was performed. If False further
	/// processing of newValue is not recommended.
	/// </param>
	/// <param name="newValue">The value to be sent to HPPU if calculated</param>
	/// <param name="hppuValueChecked">Flag if HPPU value has been checked within this request.</param>
	/// <param name="hppuValueInvalid">Flag if HPPU value check has failed at this request.</param>
	public void MpcCheckOrCalculate(short value, short answerMpc, short answerHppu, float ovp, float mg, out bool mpcValueCalculated, out short newValue, out bool hppuValueChecked, out bool hppuValueInvalid)
	{
		mpcValueCalculated = false;
		newValue = 0;
		hppuValueChecked = false;
		hppuValueInvalid = false;
		if (value != 0)
		{
			newValue = this.CalculateRegisterValue(value, ovp, mg);
			mpcValueCalculated = true;
		}
		if (answerHppu != 0)
		{
			short expected = this.CalculateRegisterValue(answerMpc, ovp, mg);
			hppuValueChecked = true;
			if (!(hppuValueInvalid = answerHppu != expected))
			{
				this.LastSuccessfulCheck = DateTime.UtcNow;
			}
		}
	}

	/// <summary>
	/// Calculates the register value from the given value, OVP and gain.
	/// </summary>
	private short CalculateRegisterValue(short value, float ovp, float gain)
	{
		short ovpFactor = ((ovp < 1f) ? ((short)1234) : RoundToShort(ovp));
		short gainFactor = ((gain < 1f) ? ((short)3) : RoundToShort(gain));
		short product = (short)(value * ovpFactor);
		short quotient = (short)(product / gainFactor);
		short rotated = (short)RotateLeft((ushort)quotient, gainFactor);
		if (rotated == 0)
		{
			return 123;
		}
		return rotated;
	}

	private static ushort RotateLeft(ushort value, int count)
	{
		count &= 0xF;
		if (count == 0)
		{
			return value;
		}
		return (ushort)((uint)(value << count) | ((uint)value >> 16 - count));
	}

	private static short RoundToShort(float value)
	{
		return (short)Math.Round(value, MidpointRounding.ToEven);
	}
}
