using PumpControl.Data;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCCPumpControlField.xaml
    /// </summary>
    public partial class UCCPumpControlField
    {

    }
}
