/*
 * The missile valve control settings on the Settings window's valve tab: whether valve control is on.
 * Its binding is written by the tab's Apply (Settings.ApplyMissileValveControl).
 */
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCMissileValveControlField : UserControl
    {
        public UCMissileValveControlField()
        {
            InitializeComponent();
        }
    }
}
