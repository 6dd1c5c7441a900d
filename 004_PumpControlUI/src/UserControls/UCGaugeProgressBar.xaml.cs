/*
 * Wraps a progress bar with min and max labels and two coloured borders that serve as low and high
 * alarm marks. Setting Minimum or Maximum rewrites the labels, as does every size change. Reversed
 * mirrors the bar's fill direction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCGaugeProgressBar.xaml
    /// </summary>
    public partial class UCGaugeProgressBar
    {
        public float Value
        {
            get
            {
                return (float)progBarTest.Value;
            }
            set
            {
                progBarTest.Value = value;
            }
        }

        /// <summary>
        /// Each bound change reformats both labels, so they show the current range with two
        /// decimals; for example, 12.5 is shown as 12.50.
        /// </summary>
        public float Minimum
        {
            get { return (float)progBarTest.Minimum; }
            set
            {
                progBarTest.Minimum = value;
                SetSetpointRange();
            }
        }


        public float Maximum
        {
            get { return (float)progBarTest.Maximum; }
            set
            {
                progBarTest.Maximum = value;
                SetSetpointRange();
            }
        }

        /// <summary>
        /// Hidden rather than collapsed keeps the border's layout space, so turning an alarm on or
        /// off does not shift the control.
        /// </summary>
        public bool MinAlarmActive
        {
            get { return redBorder.Visibility == Visibility.Visible; }
            set
            {
                redBorder.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool MaxAlarmActive
        {
            get { return navyBorder.Visibility == Visibility.Visible; }
            set
            {
                navyBorder.Visibility = value == true ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool Reversed
        {
            set
            {
                // Label widths are swapped only when the direction actually changes, so setting
                // the same value twice does not swap them back.
                if (progBarTest.FlowDirection != (value ? FlowDirection.RightToLeft : FlowDirection.LeftToRight))
                {
                    double tmp = lbMin.MaxWidth;
                    lbMin.MaxWidth = lbMax.MaxWidth;
                    lbMax.MaxWidth = tmp;
                }

                // flip
                progBarTest.FlowDirection = value ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            }
        }

        private void SetSetpointRange()
        {
            lbMin.Content = string.Format("{0:F2}", progBarTest.Minimum);
            lbMax.Content = string.Format("{0:F2}", progBarTest.Maximum);
        }

        /// <summary>
        /// After a resize, the labels are rewritten from the bar's current bounds.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSetpointRange();
        }
    }
}
