/*
 * Restores the diagnostic window's size and position from saved settings through Helper.
 */
using PumpControl;
using PumpControl.Models;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticWindow.xaml
    /// </summary>
    public partial class DiagnosticWindow
    {
        /// <summary>
        /// Helper skips null settings and moves the window back onto the virtual screen if it lies
        /// outside it.
        /// </summary>
        public void LoadWindowSizeAndPosition(WindowSettings windowSettings)
        {
            Helper.SetWindowSizeAndPosition(this, windowSettings);
        }
    }
}
