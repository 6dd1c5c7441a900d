/*
 * Turns raw Modbus register blocks already stored on Device.DeviceData into typed values:
 * configuration (engine limits, twelve gears, pump geometry), a units snapshot, five pairs of
 * model and serial texts, and two kinds of diagnostic messages. Every parser takes a block and its
 * first register address, then passes absolute register numbers to Helper, so address minus offset
 * is the index into the block. Config parsing runs each model's CheckIfValid and either logs the
 * failing fields or marks the model valid. Diagnostic parsing compares fresh data with what
 * DeviceData last kept, and replaces message lists and raises new-message flags only when the data
 * differs.
 */
using FluentModbus;
using NLog;
using static PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PumpControl.Comm.SolnoNor
{
    public partial class SolnoNorTCP : DeviceComm
    {
        /// <summary>
        /// One NLog logger for the class; the connection and command code logs through it as well.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reads the configuration block that starts at register 1300, so register 1301 is index 1.
        /// The highest register used is 1375 (second word of MaxRodload), so the block must hold at
        /// least 76 registers. Each of the three models is filled and then validated on its own,
        /// and a failed check only logs; it doesn't stop the next model from being parsed.
        /// </summary>
        private void ParseConfigData()
        {
            Memory<ushort> configRawDataArray = Device.DeviceData.ConfigRawDataArray;
            ushort num = 1300;
            // The model is created on the first call and reused afterwards; later calls only
            // overwrite the Value of each field.
            Device.DeviceData.EngineData ??= new EngineData();
            // Eight single-register values at 1301 to 1308, each name followed by its _Power
            // counterpart.
            Device.DeviceData.EngineData.LILL.Value = Helper.GetShort(configRawDataArray, 1301, num);
            Device.DeviceData.EngineData.LILL_Power.Value = Helper.GetShort(configRawDataArray, 1302, num);
            Device.DeviceData.EngineData.LIUL.Value = Helper.GetShort(configRawDataArray, 1303, num);
            Device.DeviceData.EngineData.LIUL_Power.Value = Helper.GetShort(configRawDataArray, 1304, num);
            Device.DeviceData.EngineData.HILL.Value = Helper.GetShort(configRawDataArray, 1305, num);
            Device.DeviceData.EngineData.HILL_Power.Value = Helper.GetShort(configRawDataArray, 1306, num);
            Device.DeviceData.EngineData.RSUL.Value = Helper.GetShort(configRawDataArray, 1307, num);
            Device.DeviceData.EngineData.RSUL_Power.Value = Helper.GetShort(configRawDataArray, 1308, num);
            // CheckIfValid reports the failing field names in invalidDataList, which are joined
            // into one error line; the same out variable is reused by the two later checks.
            if (!Device.DeviceData.EngineData.CheckIfValid(out var invalidDataList))
            {
                Logger.Error(Device.LogPrefix + na.tf.ld() + string.Join(na.tf.jF(), (IEnumerable<string>)invalidDataList));
            }
            else
                Device.DeviceData.EngineData.IsValid = true;
            Device.DeviceData.TransmissionData ??= new TransmissionData();
            // The array gets its 12 slots only once, but the loop walks its actual Length and puts
            // a new GearData in every slot on each call, so a reference kept to an earlier
            // GearData stops receiving updates.
            Device.DeviceData.TransmissionData.GearsData ??= new TransmissionData.GearData[12];
            for (int index = 0; index < Device.DeviceData.TransmissionData.GearsData.Length; ++index)
            {
                Device.DeviceData.TransmissionData.GearsData[index] = new TransmissionData.GearData();
                // Each gear takes four registers: a two-register float ratio at 1310 + 4i, then
                // the lockup engage and disengage words at 1312 + 4i and 1313 + 4i. For gear index
                // 2 that is 1318-1319, 1320 and 1321; the last gear (index 11) ends at 1357.
                Device.DeviceData.TransmissionData.GearsData[index].Ratio.Value = Helper.GetFloat(configRawDataArray, (ushort)(1310 + index * 4), num, true);
                Device.DeviceData.TransmissionData.GearsData[index].LockupEngage.Value = Helper.GetUshort(configRawDataArray, (ushort)(1312 + index * 4), num);
                Device.DeviceData.TransmissionData.GearsData[index].LockupDisengage.Value = Helper.GetUshort(configRawDataArray, (ushort)(1313 + index * 4), num);
            }
            // Register 1358 directly follows the last gear's four registers.
            Device.DeviceData.TransmissionData.Efficiency.Value = Helper.GetShort(configRawDataArray, 1358, num);
            if (!Device.DeviceData.TransmissionData.CheckIfValid(out invalidDataList))
            {
                Logger.Error(Device.LogPrefix + na.tf.lE() + string.Join(na.tf.jF(), (IEnumerable<string>)invalidDataList));
            }
            else
                Device.DeviceData.TransmissionData.IsValid = true;
            Device.DeviceData.PumpData ??= new PumpData();
            // Pump floats take two registers each, so addresses step by 2, except NumberOfPlungers
            // at 1365, which is one register and shifts the following floats to 1366, 1368 and on
            // up to MaxRodload at 1374-1375.
            Device.DeviceData.PumpData.Ratio.Value = Helper.GetFloat(configRawDataArray, 1359, num, true);
            Device.DeviceData.PumpData.PlungerStroke.Value = Helper.GetFloat(configRawDataArray, 1361, num, true);
            Device.DeviceData.PumpData.PlungerDiameter.Value = Helper.GetFloat(configRawDataArray, 1363, num, true);
            Device.DeviceData.PumpData.NumberOfPlungers.Value = Helper.GetShort(configRawDataArray, 1365, num);
            Device.DeviceData.PumpData.VolEfficiency.Value = Helper.GetFloat(configRawDataArray, 1366, num, true);
            Device.DeviceData.PumpData.MechEfficiency.Value = Helper.GetFloat(configRawDataArray, 1368, num, true);
            Device.DeviceData.PumpData.MaxPressure.Value = Helper.GetFloat(configRawDataArray, 1370, num, true);
            Device.DeviceData.PumpData.BrakeHorsePower.Value = Helper.GetFloat(configRawDataArray, 1372, num, true);
            Device.DeviceData.PumpData.MaxRodload.Value = Helper.GetFloat(configRawDataArray, 1374, num, true);
            if (!Device.DeviceData.PumpData.CheckIfValid(out invalidDataList))
            {
                Logger.Error(Device.LogPrefix + na.tf.le() + string.Join(na.tf.jF(), (IEnumerable<string>)invalidDataList));
            }
            else
                Device.DeviceData.PumpData.IsValid = true;
        }

        /// <summary>
        /// ToArray copies the units block into a new array, so _unitsArray is a snapshot that later
        /// writes to UnitsRawDataArray don't change.
        /// </summary>
        private void ParseUnitsData() => _unitsArray = Device.DeviceData.UnitsRawDataArray.ToArray();

        /// <summary>
        /// Each info block's offset equals its first text address, so the first text starts at
        /// index 0 and the second, 50 registers later, at index 50; the blocks at 900, 1000, 1100
        /// and 1200 repeat this layout.
        /// </summary>
        private void ParseInfoData1()
        {
            Memory<ushort> informationRawDataArray1 = Device.DeviceData.InfoRawDataArray1;
            ushort offset = 800;
            Device.DeviceData.UnitName = Helper.GetText(informationRawDataArray1, 800, offset);
            Device.DeviceData.ProductionNumber = Helper.GetText(informationRawDataArray1, 850, offset);
        }

        private void ParseInfoData2()
        {
            Memory<ushort> informationRawDataArray2 = Device.DeviceData.InfoRawDataArray2;
            ushort offset = 900;
            Device.DeviceData.EngineModel = Helper.GetText(informationRawDataArray2, 900, offset);
            Device.DeviceData.EngineSerialNumber = Helper.GetText(informationRawDataArray2, 950, offset);
        }

        private void ParseInfoData3()
        {
            Memory<ushort> informationRawDataArray3 = Device.DeviceData.InfoRawDataArray3;
            ushort offset = 1000;
            Device.DeviceData.TransmissionModel = Helper.GetText(informationRawDataArray3, 1000, offset);
            Device.DeviceData.TransmissionSerialNumber = Helper.GetText(informationRawDataArray3, 1050, offset);
        }

        private void ParseInfoData4()
        {
            Memory<ushort> informationRawDataArray4 = Device.DeviceData.InfoRawDataArray4;
            ushort offset = 1100;
            Device.DeviceData.PumpModel = Helper.GetText(informationRawDataArray4, 1100, offset);
            Device.DeviceData.PumpSerialNumber = Helper.GetText(informationRawDataArray4, 1150, offset);
        }

        private void ParseInfoData5()
        {
            Memory<ushort> informationRawDataArray5 = Device.DeviceData.InfoRawDataArray5;
            ushort offset = 1200;
            Device.DeviceData.HydraulicModel = Helper.GetText(informationRawDataArray5, 1200, offset);
            Device.DeviceData.HydraulicSerialNumber = Helper.GetText(informationRawDataArray5, 1250, offset);
        }

        /// <summary>
        /// Reads six diagnostic sources from the block starting at 600. Source k (0 for Engine up
        /// to 5 for System) combines the 8 registers at 600 + 8k with the 2 registers at 648 + 2k,
        /// so Engine uses 600-607 and 648-649 and System uses 640-647 and 658-659; the block must
        /// cover 600 to 659. All six sections follow the same compare, rebuild, store and flag
        /// steps.
        /// </summary>
        private void ParseDiagData1()
        {
            Memory<ushort> areaRawDataArray1 = Device.DeviceData.DiagRawDataArray1;
            ushort offset = 600;
            bool anyNewValue;
            ushort[] diagArray1 = Helper.GetDiagArray(areaRawDataArray1, (ushort)600, (ushort)8, (ushort)648, (ushort)2, offset);
            // A false result from CompareArrays is treated as a change; only then is the list
            // rebuilt from the previous one and the stored array replaced, so an unchanged source
            // keeps its existing list object. anyNewValue is reused by each later section.
            if (!Helper.CompareArrays(diagArray1, Device.DeviceData.EngineMessagesArray, out anyNewValue))
            {
                Device.DeviceData.EngineDiagMessages = Helper.GetDiagMessages(Device, _solnoNorDiagMess, (ushort)600, (ushort)648, diagArray1, Device.DeviceData.EngineDiagMessages, DiagMessageModel.MessageSources.Engine);
                // The stored array is what the next poll compares against; without this assignment
                // every poll would rebuild the list.
                Device.DeviceData.EngineMessagesArray = diagArray1;
                // The flag is only ever set to true here; when nothing new appeared it keeps
                // whatever value it had.
                if (anyNewValue)
                    Device.DeviceData.EngineDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray2 = Helper.GetDiagArray(areaRawDataArray1, (ushort)608, (ushort)8, (ushort)650, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray2, Device.DeviceData.TransmissionMessagesArray, out anyNewValue))
            {
                Device.DeviceData.TransmissionDiagMessages = Helper.GetDiagMessages(Device, _solnoNorDiagMess, (ushort)608, (ushort)650, diagArray2, Device.DeviceData.TransmissionDiagMessages, DiagMessageModel.MessageSources.Transmission);
                Device.DeviceData.TransmissionMessagesArray = diagArray2;
                if (anyNewValue)
                    Device.DeviceData.TransmissionDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray3 = Helper.GetDiagArray(areaRawDataArray1, (ushort)616, (ushort)8, (ushort)652, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray3, Device.DeviceData.PumpMessagesArray, out anyNewValue))
            {
                Device.DeviceData.PumpDiagMessages = Helper.GetDiagMessages(Device, _solnoNorDiagMess, (ushort)616, (ushort)652, diagArray3, Device.DeviceData.PumpDiagMessages, DiagMessageModel.MessageSources.Pump);
                Device.DeviceData.PumpMessagesArray = diagArray3;
                if (anyNewValue)
                    Device.DeviceData.PumpDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray4 = Helper.GetDiagArray(areaRawDataArray1, (ushort)624, (ushort)8, (ushort)654, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray4, Device.DeviceData.HydraulicMessagesArray, out anyNewValue))
            {
                Device.DeviceData.HydraulicDiagMessages = Helper.GetDiagMessages(Device, _solnoNorDiagMess, (ushort)624, (ushort)654, diagArray4, Device.DeviceData.HydraulicDiagMessages, DiagMessageModel.MessageSources.Hydraulic);
                Device.DeviceData.HydraulicMessagesArray = diagArray4;
                if (anyNewValue)
                    Device.DeviceData.HydraulicDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray5 = Helper.GetDiagArray(areaRawDataArray1, (ushort)632, (ushort)8, (ushort)656, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray5, Device.DeviceData.InterfaceMessagesArray, out anyNewValue))
            {
                Device.DeviceData.InterfaceDiagMessages = Helper.GetDiagMessages(Device, _solnoNorDiagMess, (ushort)632, (ushort)656, diagArray5, Device.DeviceData.InterfaceDiagMessages, DiagMessageModel.MessageSources.Interface);
                Device.DeviceData.InterfaceMessagesArray = diagArray5;
                if (anyNewValue)
                    Device.DeviceData.InterfaceDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray6 = Helper.GetDiagArray(areaRawDataArray1, (ushort)640, (ushort)8, (ushort)658, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray6, Device.DeviceData.SystemMessagesArray, out anyNewValue))
            {
                Device.DeviceData.SystemDiagMessages = Helper.GetDiagMessages(Device, _solnoNorDiagMess, (ushort)640, (ushort)658, diagArray6, Device.DeviceData.SystemDiagMessages, DiagMessageModel.MessageSources.System);
                Device.DeviceData.SystemMessagesArray = diagArray6;
                if (anyNewValue)
                    Device.DeviceData.SystemDiagMessagesNewMessage = anyNewValue;
            }
        }

        /// <summary>
        /// Reads J1939 DM1 fault slots for four sources from the block starting at 700: Engine at
        /// 700, Transmission at 724, Pump at 748 and Hydraulic at 772, each 24 registers (8 slots
        /// of 3), so the block must reach register 795. There are no DM1 sections for Interface or
        /// System.
        /// </summary>
        private void ParseDiagData2()
        {
            Memory<ushort> areaRawDataArray2 = Device.DeviceData.DiagRawDataArray2;
            ushort offset = 700;
            bool anyNewOrChanged1;
            List<DiagMessageModel> dm1MessagesPro1 = GetDM1MessagesPro(areaRawDataArray2, 700, offset, Device.DeviceData.EngineDM1Messages, DiagMessageModel.MessageSources.Engine);
            // The list is replaced only when CompareDm1Messages reports a difference, and the
            // NewOrChanged flag is only raised here, never cleared.
            if (!Helper.CompareDm1Messages(Device.DeviceData.EngineDM1Messages, dm1MessagesPro1, out anyNewOrChanged1))
            {
                Device.DeviceData.EngineDM1Messages = dm1MessagesPro1;
                if (anyNewOrChanged1)
                    Device.DeviceData.EngineDM1MessagesNewOrChanged = anyNewOrChanged1;
            }
            bool anyNewOrChanged2;
            List<DiagMessageModel> dm1MessagesPro2 = GetDM1MessagesPro(areaRawDataArray2, 724, offset, Device.DeviceData.TransmissionDM1Messages, DiagMessageModel.MessageSources.Transmission);
            if (!Helper.CompareDm1Messages(Device.DeviceData.TransmissionDM1Messages, dm1MessagesPro2, out anyNewOrChanged2))
            {
                Device.DeviceData.TransmissionDM1Messages = dm1MessagesPro2;
                if (anyNewOrChanged2)
                    Device.DeviceData.TransmissionDM1MessagesNewOrChanged = anyNewOrChanged2;
            }
            bool anyNewOrChanged3;
            List<DiagMessageModel> dm1MessagesPro3 = GetDM1MessagesPro(areaRawDataArray2, 748, offset, Device.DeviceData.PumpDM1Messages, DiagMessageModel.MessageSources.Pump);
            if (!Helper.CompareDm1Messages(Device.DeviceData.PumpDM1Messages, dm1MessagesPro3, out anyNewOrChanged3))
            {
                Device.DeviceData.PumpDM1Messages = dm1MessagesPro3;
                if (anyNewOrChanged3)
                    Device.DeviceData.PumpDM1MessagesNewOrChanged = anyNewOrChanged3;
            }
            bool anyNewOrChanged4;
            List<DiagMessageModel> dm1MessagesPro4 = GetDM1MessagesPro(areaRawDataArray2, 772, offset, Device.DeviceData.HydraulicDM1Messages, DiagMessageModel.MessageSources.Hydraulic);
            // The early returns give the same behaviour as the three sections above: equal lists
            // change nothing, and the flag is set only when the comparison found a new or changed
            // entry.
            if (Helper.CompareDm1Messages(Device.DeviceData.HydraulicDM1Messages, dm1MessagesPro4, out anyNewOrChanged4))
                return;
            Device.DeviceData.HydraulicDM1Messages = dm1MessagesPro4;
            if (!anyNewOrChanged4)
                return;
            Device.DeviceData.HydraulicDM1MessagesNewOrChanged = anyNewOrChanged4;
        }

        /// <summary>
        /// Builds the active DM1 list for one source from 8 three-register slots starting at
        /// registerAddress. An entry that matches a previous message by SPN, status byte and FMI is
        /// reused as the same object, so it keeps its original timestamp and text; an unmatched one
        /// becomes a new DM1 message stamped with DateTime.Now. An exception stops the loop, is
        /// logged with the register address, and the entries gathered so far are returned.
        /// </summary>
        public List<DiagMessageModel> GetDM1MessagesPro(
          Memory<ushort> data,
          ushort registerAddress,
          ushort offset,
          List<DiagMessageModel> previousDm1Messages,
          DiagMessageModel.MessageSources source)
        {
            List<DiagMessageModel> diagMessageModelList = new List<DiagMessageModel>();
            try
            {
                for (ushort index = 0; index < (ushort)8; ++index)
                {
                    // Slot i starts at registerAddress + 3i: the SPN is read as an unsigned value
                    // from its start, and the slot's third register holds the status byte (byte 0)
                    // and FMI (byte 1). For registerAddress 700 and i = 2, the SPN comes from 706
                    // and both bytes from 708.
                    uint j1939Spn = Helper.GetUint(data, (ushort)((uint)registerAddress + (uint)index * 3U), offset, true);
                    byte statusbyte2 = Helper.GetByte(data, (ushort)((uint)registerAddress + (uint)index * 3U + 2U), (ushort)0, offset);
                    byte j1939Fmi = Helper.GetByte(data, (ushort)((uint)registerAddress + (uint)index * 3U + 2U), (ushort)1, offset);
                    string str = na.tf.f();
                    // An SPN of zero marks an empty slot, which adds nothing to the list.
                    if (j1939Spn != 0U)
                    {
                        // FindIndex returns the first match, so two slots carrying the same SPN,
                        // status and FMI both reuse the same earlier object.
                        int index1 = previousDm1Messages.FindIndex(u =>
                            DiagMessageModel.DM1MessagesAreEqual(u, j1939Spn, statusbyte2, j1939Fmi));
                        if (index1 != -1)
                        {
                            diagMessageModelList.Add(previousDm1Messages[index1]);
                        }
                        else
                        {
                            // Message text is looked up by SPN and status byte in the device's
                            // language; the FMI is not part of the lookup.
                            str = _solnoNorDm1Mess.GetMessage(j1939Spn.ToString(), statusbyte2.ToString(), Device.DeviceSettings.Language);
                            diagMessageModelList.Add(new DiagMessageModel(Device, DateTime.Now, j1939Spn, statusbyte2,
                                j1939Fmi, str, source, DiagMessageModel.MessageType.DM1));
                        }
                    }
                }

                return diagMessageModelList;
            }
            catch (Exception ex)
            {
                SolnoNorTCP.Logger.Error(ex,
                    Device.LogPrefix + na.tf.lF() + registerAddress.ToString() + na.tf.aG());
                return diagMessageModelList;
            }
        }

    }
}
