using System.Windows;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// LimeTest.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LimeTest : Window
    {
        public LimeTest()
        {
            InitializeComponent();
        }
    }
}
