/*
 * A window that shows the text passed to its constructor in a text box.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.Views
{
    /// <summary>
    /// Interaction logic for ChannelList.xaml
    /// </summary>
    public partial class ChannelList : Window
    {
        public ChannelList(string text)
        {
            InitializeComponent();

            TbText.Text = text;

        }

    }
}
