/*
 * Single text display field whose Text dependency property lets XAML bind the shown string; the
 * wrapper only forwards to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCDataField : UserControl
    {

        private static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(UCDataField));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }




        public UCDataField()
        {
            this.InitializeComponent();
        }
    }
}
