// AppView's continuous view: pumps the volume in AmountBox, which the status bar shows.
using System.Windows;
using System.Windows.Controls;

namespace PumpControl;
public partial class ContinuousView : UserControl
{
    public ContinuousView()
    {
        InitializeComponent();
        PumpButton.Click += (sender, e) => ViewModelBase.MoveLiquidCommand.Execute((int)AmountBox.Value).Subscribe();
    }
}
