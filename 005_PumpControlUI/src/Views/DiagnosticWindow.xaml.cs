/*
 * Diagnostics window whose markup binds to the MultiPumpControl passed in. Its size and position
 * can be applied from stored window settings through Helper.
 */
using PumpControl_UI.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticWindow.xaml
    /// </summary>
    public partial class DiagnosticWindow : Window
    {
        /// <summary>
        /// Without an argument no DataContext is set, so the bindings have no source.
        /// </summary>
        public DiagnosticWindow()
        {
            InitializeComponent();
        }
        public DiagnosticWindow (PumpControl.MultiPumpControl multiPumpControl)
        {
            InitializeComponent();
            this.DataContext = multiPumpControl;
            UcDiagMessagesBox.SetAsExternalWindow();
            if (multiPumpControl.ActiveDevices.Length > 0) UcDiagMessagesBox.ChangeDevice(multiPumpControl.ActiveDevices[0]);
        }

        public void LoadWindowSizeAndPosition(PumpControl.Models.WindowSettings windowSettings)
        {
            Helper.SetWindowSizeAndPosition(this, windowSettings,
                false); //false to make sure that window can grow by itslef, otherwisei do not apply minimum
        }
    }
}
