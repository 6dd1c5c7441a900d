using PumpControl.Data;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCHydraulicData.xaml
    /// </summary>
    public partial class UCHydraulicData
    {

    }
}
