using PumpControl.Data;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCGeneralDataBar.xaml
    /// </summary>
    public partial class UCGeneralDataBar
    {
    }
}
