/*
 * Code-behind for a pump control panel tied to one device. Each button handler builds a
 * CommandModel and passes it to that device's DeviceCommands.SendCommand. The speed buttons send
 * CPumpSpeed with a fixed target of 0, 50, 75 or 100. The flow buttons send CPumpSpeedUp or
 * CPumpSpeedDown with a step of 1 or 5. Every send uses a null-conditional call, so with a null
 * device each button does nothing.
 */
using PumpControl;
using static PumpControl.Commands.DeviceCommands;
using System;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCCPumpControlField : UserControl
    {

        readonly Device device;

        /// <summary>
        /// DataContext is set to the device right after InitializeComponent, so the XAML bindings
        /// resolve against the device's own properties.
        /// </summary>
        public UCCPumpControlField(Device device)
        {
            this.device = device;
            InitializeComponent();

            this.DataContext = device;
        }


        #region "Speed"

        private void BtnSpeed0_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Speed 0 goes through a local float, while the other presets pass their literal
            // directly; the command built is the same kind in each case.
            float val = 0;
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.CPumpSpeed, val));
        }

        private void BtnSpeed1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.CPumpSpeed, 50f));
        }

        private void BtnSpeed2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.CPumpSpeed, 75f));
        }

        private void BtnSpeed3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            device?.DeviceCommands.SendCommand(
                new CommandModel(Commands.CPumpSpeed, 100f));
        }

        #endregion

        #region "Flow"

        #region "Up"

        /// <summary>
        /// The Up2 and Down2 variants step by 5 and the plain ones by 1. These run on a Pressed
        /// event rather than a Click.
        /// </summary>
        private void BtnUp2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.CPumpSpeedUp, 5f));
        }

        private void BtnUp_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.CPumpSpeedUp, 1f));
        }

        #endregion

        #region "Down"

        private void BtnDown_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.CPumpSpeedDown, 1f));
        }

        private void BtnDown2_Pressed(object sender, EventArgs e)
        {
            device?.DeviceCommands.SendCommand(new CommandModel(Commands.CPumpSpeedDown, 5f));
        }

        #endregion

        #endregion
    }
}
