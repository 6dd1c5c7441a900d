/*
 * Code-behind for a hydraulic data view that does nothing beyond loading its XAML-defined content
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

using PumpControl;
using static PumpControl.Commands.DeviceCommands;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCHydraulicData.xaml
    /// </summary>
    public partial class UCHydraulicData : UserControl
    {
        public UCHydraulicData()
        {
            InitializeComponent();

          
        }
    }
}
