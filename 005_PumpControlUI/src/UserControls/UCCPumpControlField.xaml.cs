using PumpControl;
using PumpControl.Commands.DeviceCommands;
using System;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCCPumpControlField : UserControl
    {

        readonly Device device;

        public UCCPumpControlField(Device device)
        {
            this.device = device;
            InitializeComponent();

            this.DataContext = device;
        }


        #region "Speed"

        private void BtnSpeed0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            float val = 0;
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.SetSpeed, val));
        }

        private void BtnSpeed1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.SetSpeed, 50f));
        }

        private void BtnSpeed2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.SetSpeed, 75f));
        }

        private void BtnSpeed3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.SetSpeed, 100f));
        }

        #endregion

        #region "Flow"

        #region "Up"

        private void BtnUp2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.FlowUp, 5f));
        }

        private void BtnUp_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.FlowUp, 1f));
        }

        #endregion

        #region "Down"

        private void BtnDown_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.FlowDown, 1f));
        }

        private void BtnDown2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.FlowDown, 5f));
        }

        #endregion

        #endregion
    }
}
