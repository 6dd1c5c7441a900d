using FluentModbus;
using NLog;
using PumpControl.Commands.DeviceCommands;
using PumpControl.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PumpControl.Comm.SolnoNor
{
    public partial class SolnoNorTCP : DeviceComm
    {
        private static readonly Logger bzx = LogManager.GetCurrentClassLogger();

        private void O()
        {
            Memory<ushort> configRawDataArray = bzy.DeviceData.ConfigRawDataArray;
            ushort num = 1300;
            bzy.DeviceData.EngineData ??= new EngineData();
            bzy.DeviceData.EngineData.LILL.Value = Helper.GetShort(configRawDataArray, 1301, num);
            bzy.DeviceData.EngineData.LILL_Power.Value = Helper.GetShort(configRawDataArray, 1302, num);
            bzy.DeviceData.EngineData.LIUL.Value = Helper.GetShort(configRawDataArray, 1303, num);
            bzy.DeviceData.EngineData.LIUL_Power.Value = Helper.GetShort(configRawDataArray, 1304, num);
            bzy.DeviceData.EngineData.HILL.Value = Helper.GetShort(configRawDataArray, 1305, num);
            bzy.DeviceData.EngineData.HILL_Power.Value = Helper.GetShort(configRawDataArray, 1306, num);
            bzy.DeviceData.EngineData.RSUL.Value = Helper.GetShort(configRawDataArray, 1307, num);
            bzy.DeviceData.EngineData.RSUL_Power.Value = Helper.GetShort(configRawDataArray, 1308, num);
            if (!bzy.DeviceData.EngineData.CheckIfValid(out var invalidDataList))
            {
                bzx.Error(bzy.LogPrefix + na.tf.ld() + string.Join(na.tf.jF(), (IEnumerable<string>)invalidDataList));
            }
            else
                bzy.DeviceData.EngineData.IsValid = true;
            bzy.DeviceData.TransmissionData ??= new TransmissionData();
            bzy.DeviceData.TransmissionData.GearsData ??= new TransmissionData.GearData[12];
            for (int index = 0; index < bzy.DeviceData.TransmissionData.GearsData.Length; ++index)
            {
                bzy.DeviceData.TransmissionData.GearsData[index] = new TransmissionData.GearData();
                bzy.DeviceData.TransmissionData.GearsData[index].Ratio.Value = Helper.GetFloat(configRawDataArray, (ushort)(1310 + index * 4), num, true);
                bzy.DeviceData.TransmissionData.GearsData[index].LockupEngage.Value = Helper.GetUshort(configRawDataArray, (ushort)(1312 + index * 4), num);
                bzy.DeviceData.TransmissionData.GearsData[index].LockupDisengage.Value = Helper.GetUshort(configRawDataArray, (ushort)(1313 + index * 4), num);
            }
            bzy.DeviceData.TransmissionData.Efficiency.Value = Helper.GetShort(configRawDataArray, 1358, num);
            if (!bzy.DeviceData.TransmissionData.CheckIfValid(out invalidDataList))
            {
                bzx.Error(bzy.LogPrefix + na.tf.lE() + string.Join(na.tf.jF(), (IEnumerable<string>)invalidDataList));
            }
            else
                bzy.DeviceData.TransmissionData.IsValid = true;
            bzy.DeviceData.PumpData ??= new PumpData();
            bzy.DeviceData.PumpData.Ratio.Value = Helper.GetFloat(configRawDataArray, 1359, num, true);
            bzy.DeviceData.PumpData.PlungerStroke.Value = Helper.GetFloat(configRawDataArray, 1361, num, true);
            bzy.DeviceData.PumpData.PlungerDiameter.Value = Helper.GetFloat(configRawDataArray, 1363, num, true);
            bzy.DeviceData.PumpData.NumberOfPlungers.Value = Helper.GetShort(configRawDataArray, 1365, num);
            bzy.DeviceData.PumpData.VolEfficiency.Value = Helper.GetFloat(configRawDataArray, 1366, num, true);
            bzy.DeviceData.PumpData.MechEfficiency.Value = Helper.GetFloat(configRawDataArray, 1368, num, true);
            bzy.DeviceData.PumpData.MaxPressure.Value = Helper.GetFloat(configRawDataArray, 1370, num, true);
            bzy.DeviceData.PumpData.BrakeHorsePower.Value = Helper.GetFloat(configRawDataArray, 1372, num, true);
            bzy.DeviceData.PumpData.MaxRodload.Value = Helper.GetFloat(configRawDataArray, 1374, num, true);
            if (!bzy.DeviceData.PumpData.CheckIfValid(out invalidDataList))
            {
                bzx.Error(bzy.LogPrefix + na.tf.le() + string.Join(na.tf.jF(), (IEnumerable<string>)invalidDataList));
            }
            else
                bzy.DeviceData.PumpData.IsValid = true;
        }

        private void o() => cah = bzy.DeviceData.UnitsRawDataArray.ToArray();

        private void P()
        {
            Memory<ushort> informationRawDataArray1 = bzy.DeviceData.InfoRawDataArray1;
            ushort offset = 800;
            bzy.DeviceData.UnitName = Helper.GetText(informationRawDataArray1, 800, offset);
            bzy.DeviceData.ProductionNumber = Helper.GetText(informationRawDataArray1, 850, offset);
        }

        private void p()
        {
            Memory<ushort> informationRawDataArray2 = bzy.DeviceData.InfoRawDataArray2;
            ushort offset = 900;
            bzy.DeviceData.EngineModel = Helper.GetText(informationRawDataArray2, 900, offset);
            bzy.DeviceData.EngineSerialNumber = Helper.GetText(informationRawDataArray2, 950, offset);
        }

        private void Q()
        {
            Memory<ushort> informationRawDataArray3 = bzy.DeviceData.InfoRawDataArray3;
            ushort offset = 1000;
            bzy.DeviceData.TransmissionModel = Helper.GetText(informationRawDataArray3, 1000, offset);
            bzy.DeviceData.TransmissionSerialNumber = Helper.GetText(informationRawDataArray3, 1050, offset);
        }

        private void q()
        {
            Memory<ushort> informationRawDataArray4 = bzy.DeviceData.InfoRawDataArray4;
            ushort offset = 1100;
            bzy.DeviceData.PumpModel = Helper.GetText(informationRawDataArray4, 1100, offset);
            bzy.DeviceData.PumpSerialNumber = Helper.GetText(informationRawDataArray4, 1150, offset);
        }

        private void R()
        {
            Memory<ushort> informationRawDataArray5 = bzy.DeviceData.InfoRawDataArray5;
            ushort offset = 1200;
            bzy.DeviceData.HydraulicModel = Helper.GetText(informationRawDataArray5, 1200, offset);
            bzy.DeviceData.HydraulicSerialNumber = Helper.GetText(informationRawDataArray5, 1250, offset);
        }

        private void r()
        {
            Memory<ushort> areaRawDataArray1 = bzy.DeviceData.DiagRawDataArray1;
            ushort offset = 600;
            bool anyNewValue;
            ushort[] diagArray1 = Helper.GetDiagArray(areaRawDataArray1, (ushort)600, (ushort)8, (ushort)648, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray1, bzy.DeviceData.EngineMessagesArray, out anyNewValue))
            {
                bzy.DeviceData.EngineDiagMessages = Helper.GetDiagMessages(bzy, cai, (ushort)600, (ushort)648, diagArray1, bzy.DeviceData.EngineDiagMessages, DiagMessageModel.MessageSources.Engine);
                bzy.DeviceData.EngineMessagesArray = diagArray1;
                if (anyNewValue)
                    bzy.DeviceData.EngineDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray2 = Helper.GetDiagArray(areaRawDataArray1, (ushort)608, (ushort)8, (ushort)650, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray2, bzy.DeviceData.TransmissionMessagesArray, out anyNewValue))
            {
                bzy.DeviceData.TransmissionDiagMessages = Helper.GetDiagMessages(bzy, cai, (ushort)608, (ushort)650, diagArray2, bzy.DeviceData.TransmissionDiagMessages, DiagMessageModel.MessageSources.Transmission);
                bzy.DeviceData.TransmissionMessagesArray = diagArray2;
                if (anyNewValue)
                    bzy.DeviceData.TransmissionDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray3 = Helper.GetDiagArray(areaRawDataArray1, (ushort)616, (ushort)8, (ushort)652, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray3, bzy.DeviceData.PumpMessagesArray, out anyNewValue))
            {
                bzy.DeviceData.PumpDiagMessages = Helper.GetDiagMessages(bzy, cai, (ushort)616, (ushort)652, diagArray3, bzy.DeviceData.PumpDiagMessages, DiagMessageModel.MessageSources.Pump);
                bzy.DeviceData.PumpMessagesArray = diagArray3;
                if (anyNewValue)
                    bzy.DeviceData.PumpDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray4 = Helper.GetDiagArray(areaRawDataArray1, (ushort)624, (ushort)8, (ushort)654, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray4, bzy.DeviceData.HydraulicMessagesArray, out anyNewValue))
            {
                bzy.DeviceData.HydraulicDiagMessages = Helper.GetDiagMessages(bzy, cai, (ushort)624, (ushort)654, diagArray4, bzy.DeviceData.HydraulicDiagMessages, DiagMessageModel.MessageSources.Hydraulic);
                bzy.DeviceData.HydraulicMessagesArray = diagArray4;
                if (anyNewValue)
                    bzy.DeviceData.HydraulicDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray5 = Helper.GetDiagArray(areaRawDataArray1, (ushort)632, (ushort)8, (ushort)656, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray5, bzy.DeviceData.InterfaceMessagesArray, out anyNewValue))
            {
                bzy.DeviceData.InterfaceDiagMessages = Helper.GetDiagMessages(bzy, cai, (ushort)632, (ushort)656, diagArray5, bzy.DeviceData.InterfaceDiagMessages, DiagMessageModel.MessageSources.Interface);
                bzy.DeviceData.InterfaceMessagesArray = diagArray5;
                if (anyNewValue)
                    bzy.DeviceData.InterfaceDiagMessagesNewMessage = anyNewValue;
            }
            ushort[] diagArray6 = Helper.GetDiagArray(areaRawDataArray1, (ushort)640, (ushort)8, (ushort)658, (ushort)2, offset);
            if (!Helper.CompareArrays(diagArray6, bzy.DeviceData.SystemMessagesArray, out anyNewValue))
            {
                bzy.DeviceData.SystemDiagMessages = Helper.GetDiagMessages(bzy, cai, (ushort)640, (ushort)658, diagArray6, bzy.DeviceData.SystemDiagMessages, DiagMessageModel.MessageSources.System);
                bzy.DeviceData.SystemMessagesArray = diagArray6;
                if (anyNewValue)
                    bzy.DeviceData.SystemDiagMessagesNewMessage = anyNewValue;
            }
        }

        private void S()
        {
            Memory<ushort> areaRawDataArray2 = bzy.DeviceData.DiagRawDataArray2;
            ushort offset = 700;
            bool anyNewOrChanged1;
            List<DiagMessageModel> dm1MessagesPro1 = GetDM1MessagesPro(areaRawDataArray2, 700, offset, bzy.DeviceData.EngineDM1Messages, DiagMessageModel.MessageSources.Engine);
            if (!Helper.CompareDm1Messages(bzy.DeviceData.EngineDM1Messages, dm1MessagesPro1, out anyNewOrChanged1))
            {
                bzy.DeviceData.EngineDM1Messages = dm1MessagesPro1;
                if (anyNewOrChanged1)
                    bzy.DeviceData.EngineDM1MessagesNewOrChanged = anyNewOrChanged1;
            }
            bool anyNewOrChanged2;
            List<DiagMessageModel> dm1MessagesPro2 = GetDM1MessagesPro(areaRawDataArray2, 724, offset, bzy.DeviceData.TransmissionDM1Messages, DiagMessageModel.MessageSources.Transmission);
            if (!Helper.CompareDm1Messages(bzy.DeviceData.TransmissionDM1Messages, dm1MessagesPro2, out anyNewOrChanged2))
            {
                bzy.DeviceData.TransmissionDM1Messages = dm1MessagesPro2;
                if (anyNewOrChanged2)
                    bzy.DeviceData.TransmissionDM1MessagesNewOrChanged = anyNewOrChanged2;
            }
            bool anyNewOrChanged3;
            List<DiagMessageModel> dm1MessagesPro3 = GetDM1MessagesPro(areaRawDataArray2, 748, offset, bzy.DeviceData.PumpDM1Messages, DiagMessageModel.MessageSources.Pump);
            if (!Helper.CompareDm1Messages(bzy.DeviceData.PumpDM1Messages, dm1MessagesPro3, out anyNewOrChanged3))
            {
                bzy.DeviceData.PumpDM1Messages = dm1MessagesPro3;
                if (anyNewOrChanged3)
                    bzy.DeviceData.PumpDM1MessagesNewOrChanged = anyNewOrChanged3;
            }
            bool anyNewOrChanged4;
            List<DiagMessageModel> dm1MessagesPro4 = GetDM1MessagesPro(areaRawDataArray2, 772, offset, bzy.DeviceData.HydraulicDM1Messages, DiagMessageModel.MessageSources.Hydraulic);
            if (Helper.CompareDm1Messages(bzy.DeviceData.HydraulicDM1Messages, dm1MessagesPro4, out anyNewOrChanged4))
                return;
            bzy.DeviceData.HydraulicDM1Messages = dm1MessagesPro4;
            if (!anyNewOrChanged4)
                return;
            bzy.DeviceData.HydraulicDM1MessagesNewOrChanged = anyNewOrChanged4;
        }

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
                    uint j1939Spn = Helper.GetUint(data, (ushort)((uint)registerAddress + (uint)index * 3U), offset, true);
                    byte statusbyte2 = Helper.GetByte(data, (ushort)((uint)registerAddress + (uint)index * 3U + 2U), (ushort)0, offset);
                    byte j1939Fmi = Helper.GetByte(data, (ushort)((uint)registerAddress + (uint)index * 3U + 2U), (ushort)1, offset);
                    string str = na.tf.f();
                    if (j1939Spn != 0U)
                    {
                        int index1 = previousDm1Messages.FindIndex(u =>
                            DiagMessageModel.DM1MessagesAreEqual(u, j1939Spn, statusbyte2, j1939Fmi));
                        if (index1 != -1)
                        {
                            diagMessageModelList.Add(previousDm1Messages[index1]);
                        }
                        else
                        {
                            str = caj.GetMessage(j1939Spn.ToString(), statusbyte2.ToString(), bzy.DeviceSettings.Language);
                            diagMessageModelList.Add(new DiagMessageModel(bzy, DateTime.Now, j1939Spn, statusbyte2,
                                j1939Fmi, str, source, DiagMessageModel.MessageType.DM1));
                        }
                    }
                }

                return diagMessageModelList;
            }
            catch (Exception ex)
            {
                SolnoNorTCP.bzx.Error(ex,
                    bzy.LogPrefix + na.tf.lF() + registerAddress.ToString() + na.tf.aG());
                return diagMessageModelList;
            }
        }

        private Task s() => a();

        private void T() => A();

        private async Task t()
        {
            await c();
            await E();
        }
    }
}
