using PumpControl;
using PumpControl_UI.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for SinglePumpControlWindow.xaml
    /// </summary>
    public partial class SinglePumpControlWindow
    {
        public Device Device { get; set; }

        public int DeviceIndex
        {
            get { return (int)pumpATEX.Tag; }
        }

        public void LoadWindowSizeAndPosition(WindowSettings windowSettings)
        {
            Helper.SetWindowSizeAndPosition(this, windowSettings);
        }
    }
}
