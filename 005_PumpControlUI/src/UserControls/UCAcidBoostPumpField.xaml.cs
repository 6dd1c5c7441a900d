/*
 * The acid boost pump's place in the boost pump column of the main window: UCMainWindowsContent shows it
 * when the acid boost pump is enabled in the valve control settings and the acid pump is on that window.
 */
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCAcidBoostPumpField : UserControl
    {
        public UCAcidBoostPumpField()
        {
            InitializeComponent();
        }
    }
}
