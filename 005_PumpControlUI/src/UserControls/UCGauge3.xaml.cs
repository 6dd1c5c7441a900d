/*
 * Single-channel dial gauge: setting Value moves the needle on scMainScale, and setting Minimum or
 * Maximum rescales the dial and then redraws the current Value. Each reading is clamped to the
 * range widened by 2.5 % of its span and multiplied by Factor. SetRange sets Factor to 1, or to
 * 0.001 with TbX1000 shown when Maximum is 10000 or more. ChannelName and Unit are stored as
 * dependency properties with no change handling in this code, and LabelsFontSize passes straight
 * through to SCMajorScale.
 */
using System.Windows;
using System.Windows.Controls;
using Arction.Gauges;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCGauge3.xaml
    /// </summary>
    public partial class UCGauge3 : UserControl
    {
        #region Dependency Properties

        // Using a DependencyProperty as the backing store for ChannelName.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ChannelNameProperty = 
            DependencyProperty.Register("ChannelName", typeof(string), typeof(UCGauge3), null);

        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(float), typeof(UCGauge3), new PropertyMetadata(new PropertyChangedCallback(ValueChangedCallback)));

        // Using a DependencyProperty as the backing store for Unit.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(UCGauge3), null);

        // Using a DependencyProperty as the backing store for Minimum.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(float), typeof(UCGauge3), new PropertyMetadata(new PropertyChangedCallback(RangeChangedCallback)));

        // Using a DependencyProperty as the backing store for Maximum.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(float), typeof(UCGauge3), new PropertyMetadata(new PropertyChangedCallback(RangeChangedCallback)));

        #endregion

        #region Properties

        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public float Value
        {
            get { return (float)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }                
        }

        public string ChannelName
        {
            get { return (string)GetValue(ChannelNameProperty); }
            set { SetValue(ChannelNameProperty, value); }
        }

        public double LabelsFontSize
        {
            get { return SCMajorScale.FontSize; }
            set { SCMajorScale.FontSize = value; }
        }
        /// <summary>
        /// Holds 0 until the first Minimum or Maximum change runs SetRange, so a Value set before
        /// that is drawn at 0.
        /// </summary>
        public float Factor { get; set; }

        #endregion

        #region Constructors

        public UCGauge3()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Example: Minimum 0, Maximum 200 gives limits -5 and 205; a reading of 230 is drawn at
        /// 205, and 150 at 150. With Minimum 0, Maximum 20000 and Factor 0.001, a reading of 20300
        /// stays inside the upper limit of 20500 and is drawn at 20.3.
        /// </summary>
        public void SetGaugeValue(float value)
        {
            float gain = Maximum-Minimum;
            float minHyst = Minimum-gain*0.025f;
            float maxHyst = Maximum+gain*0.025f;
            float TmpValue = 0;
            if (value < minHyst) TmpValue = minHyst;
            else if (value > maxHyst) TmpValue = maxHyst;
            else TmpValue = value;
            scMainScale.Value = TmpValue*Factor;
        }

        private void SetRange()
        {
            // Only Maximum decides the multiplier, so a range of 5000 to 9999 stays in raw units
            // while 0 to 10000 switches to thousands.
            if (Maximum < 10000)
            {
                Factor = 1;
                TbX1000.Opacity = 0.05;
            }
            else
            {
                Factor = 0.001f;
                TbX1000.Opacity = 1;
            }
            scMainScale.RangeBegin = Minimum * Factor;
            scMainScale.RangeEnd = Maximum * Factor;
        }

        #endregion

        #region Event Handlers

        private static void ValueChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGauge3 TheControl = dependencyObject as UCGauge3;
            if (TheControl is null)
            {
                return;
            }
            TheControl.SetGaugeValue(TheControl.Value);
        }

        private static void RangeChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGauge3 TheControl = dependencyObject as UCGauge3;
            if (TheControl is null)
            {
                return;
            }
            // Order matters: the needle is recomputed only after Factor and the scale ends reflect
            // the new Minimum and Maximum.
            TheControl.SetRange();
            TheControl.SetGaugeValue(TheControl.Value);
        }

        #endregion
    }
}
