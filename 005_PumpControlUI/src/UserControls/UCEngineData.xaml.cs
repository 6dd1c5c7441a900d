using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCEngineData.xaml
    /// </summary>
    public partial class UCEngineData : UserControl
    {
        public UCEngineData()
        {
            InitializeComponent();
        }
    }
}
