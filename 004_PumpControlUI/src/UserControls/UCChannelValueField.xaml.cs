/*
 * Shows one channel as name, value and unit labels, and enables or disables its gauge bar to mark
 * whether the channel is available.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCChannelValueField.xaml
    /// </summary>
    public partial class UCChannelValueField
    {


        public string ChannelName
        {
            get
            {
                return lbChannel.Content as string;
            }
            set
            {
                lbChannel.Content = value;
            }
        }

        /// <summary>
        /// The value is kept only as label text with three decimals, so reading it parses that text
        /// back. Setting 1.23456 shows 1.235, and the getter then returns 1.235. Formatting and
        /// parsing both use the current culture, so the round trip matches.
        /// </summary>
        public float Value
        {
            get
            {
                return float.Parse(lbValue.Content as string);
            }
            set
            {
                lbValue.Content = string.Format("{0:F3}", value);
            }
        }

        /// <summary>
        /// Availability is just the enabled state of the gauge bar; nothing else changes.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return ucGaugeProgressBar.IsEnabled;
            }
            set
            {
                ucGaugeProgressBar.IsEnabled = value;
            }
        }

        public string Unit
        {
            get
            {
                return lbUnit.Content as string;
            }
            set
            {
                lbUnit.Content = value;
            }
        }

      
    }
}
