/*
 * Arranges the main window content for the number of opened devices. Each ReloadView first
 * rebuilds the control fields and resets the layout to automatic sizes. It then picks the control
 * field for that count and narrows the layout when only one device is open. It hooks the close
 * mark of the chosen field so that clicking it saves window settings and ends the application, and
 * it saves settings at the end of every reload.
 */
using PumpControl;
using PumpControl_UI.UserControls;
using PumpControl_UI.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCMainWindowsContent.xaml
    /// </summary>
    public partial class UCMainWindowsContent
    {
        /// <summary>
        /// Must be set before ReloadView, which reads the opened-device count from it and passes it
        /// to the settings save.
        /// </summary>
        public MultiPumpControl multiPumpControl;

        public void ReloadView()
        {
            SetupPumpControlFieldView();

            PumpControlField ctrlField;

            // Case 1 narrows the layout; every reload starts again from the full, automatic one.
            ucSetpointFields.Visibility = Visibility.Visible;
            ucSetpointFields.Width = double.NaN;
            gridDevicesControlFields.Width = double.NaN;
            gridDevicesControlFields.HorizontalAlignment = HorizontalAlignment.Stretch;
            ucDevicesControlFields.SPBAControlLoop.Width = double.NaN;

            // Counts other than 1, 2 or 3, including 0, fall to the default branch and use the
            // fourth control field.
            switch (multiPumpControl.NumberOfDevicesOpened)
            {
                case 1:
                    ctrlField = ucDevicesControlFields.pumpControlField1;
                    ucSetpointFields.Visibility = Visibility.Hidden;
                    ucSetpointFields.Width = 0;
                    // A single device gets a fixed 440-wide grid pinned to the left, with the
                    // control loop 430 wide inside it and the setpoint fields hidden at zero
                    // width.
                    gridDevicesControlFields.Width = 440;
                    gridDevicesControlFields.HorizontalAlignment = HorizontalAlignment.Left;
                    ucDevicesControlFields.SPBAControlLoop.Margin = new Thickness(-10, -10, 15, 10);
                    ucDevicesControlFields.SPBAControlLoop.Width = 430;
                    break;
                case 2:
                    ctrlField = ucDevicesControlFields.pumpControlField2;
                    ucDevicesControlFields.SPBAControlLoop.Margin = new Thickness(-7, -10, 15, 10);
                    break;
                case 3:
                    ctrlField = ucDevicesControlFields.pumpControlField3;
                    ucDevicesControlFields.SPBAControlLoop.Margin = new Thickness(-35, -10, 15, 10);
                    break;
                default: // 4
                    ctrlField = ucDevicesControlFields.pumpControlField4;
                    ucDevicesControlFields.SPBAControlLoop.Margin = new Thickness(-15, -10, 15, 10);

                    break;
            }

            // Removing the handler before adding it keeps a single subscription however often
            // ReloadView runs on the same field. Removing a handler that is not attached does
            // nothing.
            ctrlField.DeviceControlFieldClose.MouseLeftButtonUp -= DeviceControlFieldClose_MouseLeftButtonUp;
            ctrlField.DeviceControlFieldClose.MouseLeftButtonUp += DeviceControlFieldClose_MouseLeftButtonUp;

            // Save settings              
            Helper.SaveSettings(multiPumpControl);
        }

        /// <summary>
        /// Settings are saved first because Shutdown then ends the application.
        /// </summary>
        private void DeviceControlFieldClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Helper.SaveSettings(multiPumpControl);
            Application.Current.Shutdown();
        }
    }
}
