/*
 * Shows a float value as a vertical bar that fills from Minimum toward Maximum across a fixed
 * height of 152, with six scale labels beside it. Value, Minimum and Maximum are dependency
 * properties, and their change callbacks drive the drawing. A range change recomputes the Offset
 * and Factor that map values to height, rewrites the labels and then redraws the bar. A value
 * change only redraws the bar with the Factor from the last range change. Reversed mirrors the bar
 * horizontally and swaps which label column is visible, and the alarm flags are only stored.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCGaugeProgressBar.xaml
    /// </summary>
    public partial class UCGaugeProgressBar : UserControl
    {
        public UCGaugeProgressBar()
        {
            InitializeComponent();
        }

        public float Value
        {
            get => (float)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public float Minimum
        {
            get => (float)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public float Maximum
        {
            get => (float)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public bool MinAlarmActive
        {
            get => (bool)GetValue(MinAlarmActiveProperty);
            set => SetValue(MinAlarmActiveProperty, value);
        }

        public bool MaxAlarmActive
        {
            get => (bool)GetValue(MaxAlarmActiveProperty);
            set => SetValue(MaxAlarmActiveProperty, value);
        }


        /// <summary>
        /// Write-only property: the setter changes ScaleX and the label visibility directly and
        /// keeps no value, so there is nothing to read back.
        /// </summary>
        public bool Reversed
        {

            set
            {
                if (value == false)
                {
                    StScale.ScaleX = 1;
                    GdLabelsLeft.Visibility = Visibility.Hidden;
                    GdLabelsRight.Visibility = Visibility.Visible;
                }
                else
                {
                    StScale.ScaleX = -1;
                    GdLabelsLeft.Visibility = Visibility.Visible;
                    GdLabelsRight.Visibility = Visibility.Hidden;
                }
            }
        }


        /// <summary>
        /// Both are 0 until a range change has run, so a Value set before Minimum or Maximum draws
        /// a bar of height 0.
        /// </summary>
        private float Offset { get; set; }
        private float Factor { get; set; }

        /// <summary>
        /// Height comes from the Value property rather than from the argument: (Value − Offset) ×
        /// Factor, clamped to 0..152. Example: Minimum 0 and Maximum 100 give Factor 1.52, so Value
        /// 50 draws 76 and Value 120 is clamped to 152.
        /// </summary>
        private void SetValue(float value)
        {
            float height = (Value - Offset) * Factor;
            if (height < 0)
                GdProgress.Height = 0;
            else if (height > 152)
                GdProgress.Height = 152;
            else
                GdProgress.Height = height;
        }

        /// <summary>
        /// If Maximum equals Minimum, the float division gives infinity instead of throwing.
        /// </summary>
        private void SetFactor()
        {
            Offset = Minimum;
            float heightBox = 152;
            Factor = heightBox / (Maximum - Minimum);
        }

        /// <summary>
        /// Splits the range into five equal steps for six labels. The outer labels show Minimum and
        /// Maximum unrounded. The inner four round to one decimal when Maximum is below 10 and to
        /// whole numbers otherwise. Example: 0..12 gives step 2.4, so the labels read 0, 2, 5, 7,
        /// 10, 12.
        /// </summary>
        private void SetScale()
        {
            float deltaValue = Maximum - Minimum;
            float delta = deltaValue / 5;                   // Ziel sind 5 zusätzliche Markierung... also 6

            int digit = Maximum < 10 ? 1 : 0;


            TbLabel1.Text = Minimum.ToString();
            TbLabel2.Text = Math.Round(Minimum + delta, digit).ToString();
            TbLabel3.Text = Math.Round(Minimum + 2 * delta, digit).ToString();
            TbLabel4.Text = Math.Round(Minimum + 3 * delta, digit).ToString();
            TbLabel5.Text = Math.Round(Minimum + 4 * delta, digit).ToString();
            TbLabel6.Text = Maximum.ToString();
        }


        /// <summary>
        /// The change callback redraws the bar for each new Value.
        /// </summary>
        static readonly DependencyProperty ValueProperty =
                        DependencyProperty.Register("Value", typeof(float), typeof(UCGaugeProgressBar),
                        new PropertyMetadata(ValueChangedCallback));

        /// <summary>
        /// Minimum and Maximum share one callback, so changing either one rebuilds the factor, the
        /// labels and the bar.
        /// </summary>
        static readonly DependencyProperty MinimumProperty =
                        DependencyProperty.Register("Minimum", typeof(float), typeof(UCGaugeProgressBar),
                        new PropertyMetadata(RangeChangedCallback));

        static readonly DependencyProperty MaximumProperty =
                DependencyProperty.Register("Maximum", typeof(float), typeof(UCGaugeProgressBar),
                new PropertyMetadata(RangeChangedCallback));

        /// <summary>
        /// No metadata is given, so changing either alarm flag triggers nothing in this class.
        /// </summary>
        static readonly DependencyProperty MinAlarmActiveProperty =
                        DependencyProperty.Register("MinAlarmActive", typeof(bool), typeof(UCGaugeProgressBar));

        static readonly DependencyProperty MaxAlarmActiveProperty =
                DependencyProperty.Register("MaxAlarmActive", typeof(bool), typeof(UCGaugeProgressBar));

        private static void ValueChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGaugeProgressBar me = dependencyObject as UCGaugeProgressBar;

            if (me != null)
            {
                me.SetValue(me.Value);
            }
        }
        private static void RangeChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGaugeProgressBar me = dependencyObject as UCGaugeProgressBar;
            if (me != null)
            {
                // SetFactor must run before SetValue, or the bar is drawn with the previous
                // range's Offset and Factor.
                me.SetFactor();
                me.SetScale();
                me.SetValue(me.Value);
            }
        }
    }
}
