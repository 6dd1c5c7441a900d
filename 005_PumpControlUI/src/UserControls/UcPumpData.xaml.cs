using NLog;
using PumpControl;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// UCPumpData.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCPumpData : UserControl
    {
        public UCPumpData()
        {
            InitializeComponent();
        }
    }
}
