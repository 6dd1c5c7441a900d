/*
 * Button handlers for a data bar. Two of them ask the user to confirm and then send an open-all or
 * close-all valve command. A third edits the treatment pressure setpoint through an input dialog.
 * The MultiPumpControl is taken from the DataContext when the control loads, so every handler
 * works on the object that was bound at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PumpControl;

using static PumpControl.Commands.DeviceCommands;
using PumpControl_UI.Views;
using System.Threading.Tasks;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCGeneralData.xaml
    /// </summary>
    public partial class UCGeneralDataBar : UserControl
    {
        /// <summary>
        /// Null until Loaded runs, and it stays null if the DataContext is not a MultiPumpControl.
        /// In that case the valve handlers send nothing because of the ?. calls.
        /// </summary>
        private MultiPumpControl? multiPumpControl;

        public UCGeneralDataBar()
        {
            InitializeComponent();


        }

     

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            multiPumpControl = DataContext as MultiPumpControl;
        }


        #endregion

        private void BtnOpenAll_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show($@"{ Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("OpenAllValves")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // StartNew runs the send off the UI thread so the click does not wait on the
                // device. The returned task is not kept.
                Task.Factory.StartNew(() => multiPumpControl?.MultiMissileValveControl.DeviceCommands.SendCommand(new CommandModel(PumpControl.Commands.DeviceCommands.Commands.OpenAllValves, null!)));

            }


        }

        private void BtnCloseAll_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show($@"{Environment.NewLine}{Helper.TryFindTranslation("DoYouWantToProcessCommand")}: '{Helper.TryFindTranslation("CloseAllValves")}'?", Helper.TryFindTranslation("Warning"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Task.Factory.StartNew(() => multiPumpControl?.MultiMissileValveControl.DeviceCommands.SendCommand(new CommandModel(PumpControl.Commands.DeviceCommands.Commands.CloseAllValves, null!)));
            }
        }

        private void BtnTreatmentPressureSetpoint_Click(object sender, RoutedEventArgs e)
        {
            // This handler reads the field without the null check used by the valve buttons, so it
            // relies on Loaded having found a MultiPumpControl.
            double currentSetpoint = multiPumpControl.AutorateControl.TreatmentPressure;
            InputValueWindow inputValueWindow = new InputValueWindow();
            // The setpoint is written back only when ShowWindow returns true; otherwise the old
            // value stays.
            if (inputValueWindow.ShowWindow(InputValueWindow.Mode.ThreatmentPressureSetpoint, (float)currentSetpoint, out float newSetpoint))
            {
                multiPumpControl.AutorateControl.TreatmentPressure = newSetpoint;
            }
        }
    }
}
