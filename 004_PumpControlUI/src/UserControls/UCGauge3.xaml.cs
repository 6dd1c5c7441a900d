/*
 * Shows one channel as a dial gauge, a bar and a ucApproxValue readout that share minimum, maximum
 * and unit. Setting Value updates the dial and the readout. SetGaugeValue also drives the bar and
 * its alarm borders.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCGauge3.xaml
    /// </summary>
    public partial class UCGauge3
    {
        public float Minimum 
        { 
            get { return gauge.Minimum; }
            set 
            { 
                gauge.Minimum = value; 
                progressBar.Minimum = value; 
            } 
        }

        public float Maximum
        {
            get { return gauge.Maximum; }
            set 
            { 
                gauge.Maximum = value;
                progressBar.Maximum = value; 
            }
        }

        public float Value
        {
            get { return (float)gauge.Value; }
            set { 
                gauge.Value = value;
                // The readout gets the dial's value rounded to two decimals by formatting it and
                // parsing it back: 3.14159 becomes "3.14" and then 3.14.
                ucApproxValue.Value = double.Parse(string.Format("{0:F2}", gauge.Value));
            }
        }

        public string Unit
        {
            get { return gauge.Unit; }
            set { gauge.Unit = value;
                ucApproxValue.Unit = value;
            }
        }

        public string ChannelName
        {
            get {
                return gauge.ChannelName;
            }
            set { gauge.ChannelName = value; }
        }

        /// <summary>
        /// The getter reads the readout's font size, which matches the labels as long as this
        /// setter is the only writer.
        /// </summary>
        public double LabelsFontSize
        {
            get { return ucApproxValue.FontSize; }
            set { 
                ucApproxValue.FontSize = value;
                lbMin.FontSize = value;
                lbMax.FontSize = value;
                lbSetpoint.FontSize = value;
                gauge.LabelsFontSize = value;
            }
        }

        public float Factor
        {
            get 
            {
                return gauge.Factor;
            }
            set
            {
                gauge.Factor = value;
            }
        }

        /// <summary>
        /// Setting Value already updates the readout; the bar and the alarms follow from the same
        /// input. With bounds 0 and 10, a value of 10 raises the max alarm, and any value below 0
        /// raises the min alarm.
        /// </summary>
        public void SetGaugeValue(float value)
        {
            Value = value;
            ucApproxValue.Value = float.Parse($"{value:F2}");

            progressBar.Value = value;
            progressBar.MinAlarmActive = value < Minimum;
            progressBar.MaxAlarmActive = value >= Maximum;
        }
    }
}
