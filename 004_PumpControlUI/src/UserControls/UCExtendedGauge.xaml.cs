/*
 * Combines a dial gauge, a bar and a ucApproxValue readout to show two channels. Value1, Unit1 and
 * ChannelName1 go to the gauge, while Value2 and Unit2 go to the readout. Minimum and Maximum are
 * written to both the gauge and the bar so their scales agree. SetGaugeValue is the call that
 * moves the bar and its alarm marks together with the dial.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCExtendedGauge.xaml
    /// </summary>
    public partial class UCExtendedGauge
    {
        /// <summary>
        /// Setting Value1 moves only the dial. The bar and its alarm borders follow only through
        /// SetGaugeValue.
        /// </summary>
        public float Value1
        {
            get { return (float)gauge.Value; }
            set {
                gauge.Value = value;
            }
        }

        public float Value2
        {
            get
            {
                return (float)ucApproxValue.Value;
            }
            set
            {
                ucApproxValue.Value = value;
            }
        }

        public string Unit1
        {
            get { return gauge.Unit; }
            set { gauge.Unit = value; }
        }

        public string Unit2
        {
            get { return ucApproxValue.Unit; }
            set { ucApproxValue.Unit = value; }
        }


        /// <summary>
        /// Gauge and bar get the same bound, and the getter returns the gauge's bound.
        /// </summary>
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

        public string ChannelName1
        {
            get {
                return gauge.ChannelName;
            }
            set { gauge.ChannelName = value; }
        }

        public string ChannelName2
        {
            get
            {
                return lbChannelName2.Content as string;
            }
            set { lbChannelName2.Content = value; }
        }

        /// <summary>
        /// One font size goes to the min and max labels and to the gauge labels. The getter reads
        /// it back from the min label.
        /// </summary>
        public double LabelsFontSize
        {
            get { return lbMin.FontSize; }
            set { 
                lbMin.FontSize = value;
                lbMax.FontSize = value;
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
        /// Alarms compare the value with the current bounds. With Minimum 0 and Maximum 10, a value
        /// of 10 turns on the max alarm, -0.5 turns on the min alarm, and 0 turns on neither. Only
        /// the upper bound counts as reached when the value equals it.
        /// </summary>
        public void SetGaugeValue(float value)
        {
            Value1 = value;

            progressBar.Value = value;
            progressBar.MinAlarmActive = value < Minimum;
            progressBar.MaxAlarmActive = value >= Maximum;
        }
    }
}
