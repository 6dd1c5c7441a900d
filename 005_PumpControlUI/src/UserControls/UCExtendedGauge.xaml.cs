/*
 * Drives a dial gauge from dependency properties: a change to Value1 repositions the needle, and a
 * change to Minimum or Maximum first rescales the dial and then repositions the needle for the new
 * range. Readings are clamped to a small margin outside the range and multiplied by Factor before
 * they reach scMainScale, so for large ranges the dial shows thousands and TbX1000 is made
 * visible. Value2 and the two unit strings are stored without any code here reacting to them,
 * while ChannelName1, ChannelName2 and LabelsFontSize write straight through to named elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCExtendedGauge.xaml
    /// </summary>
    public partial class UCExtendedGauge : UserControl
    {
        #region Dependency Properties

        // Using a DependencyProperty as the backing store for Value1.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty Value1Property =
            DependencyProperty.Register("Value1", typeof(float), typeof(UCExtendedGauge), new PropertyMetadata(new PropertyChangedCallback(ValueChangedCallback)));

        // Using a DependencyProperty as the backing store for Value2.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty Value2Property =
            DependencyProperty.Register("Value2", typeof(float), typeof(UCExtendedGauge), null);

        // Using a DependencyProperty as the backing store for Unit1.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty Unit1Property =
            DependencyProperty.Register("Unit1", typeof(string), typeof(UCExtendedGauge), null);

        // Using a DependencyProperty as the backing store for Unit2.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty Unit2Property =
            DependencyProperty.Register("Unit2", typeof(string), typeof(UCExtendedGauge), null);

        // Using a DependencyProperty as the backing store for Minimum.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(float), typeof(UCExtendedGauge), new PropertyMetadata(new PropertyChangedCallback(RangeChangedCallback)));

        // Using a DependencyProperty as the backing store for Maximum.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(float), typeof(UCExtendedGauge), new PropertyMetadata(new PropertyChangedCallback(RangeChangedCallback)));

        #endregion

        #region Properties

        public float Value1
        {
            get { return (float)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }
        public float Value2
        {
            get { return (float)GetValue(Value2Property); }
            set { SetValue(Value2Property, value); }
        }

        public string Unit1
        {
            get { return (string)GetValue(Unit1Property); }
            set { SetValue(Unit1Property, value); }                
        }

        public string Unit2
        {
            get { return (string)GetValue(Unit2Property); }
            set { SetValue(Unit2Property, value); }
        }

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

        /// <summary>
        /// Plain CLR property that writes the text block directly, so unlike the dependency
        /// properties above it cannot be a binding target.
        /// </summary>
        public string ChannelName1
        {
            get { return TbChannelName1.Text; }
            set { TbChannelName1.Text = value; }
        }

        public string ChannelName2
        {
            get { return TbChannelName2.Text; }
            set { TbChannelName2.Text = value; }
        }

        public double LabelsFontSize
        {
            get { return SCMajorScale.FontSize; }
            set { SCMajorScale.FontSize = value; }
        }
        /// <summary>
        /// Set by SetRange whenever Minimum or Maximum changes; until then it keeps the float
        /// default of 0, so any reading shown before a range change is drawn at 0 on the dial.
        /// </summary>
        public float Factor { get; set; }

        #endregion

        #region Constructors

        public UCExtendedGauge()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clamps to the range widened by 5 % of its span on each side, so an out-of-range reading
        /// rests just past the end of the dial. Example: Minimum 0, Maximum 100 gives limits -5 and
        /// 105; a reading of 120 is shown as 105, and -2 stays -2. If Minimum equals Maximum, the
        /// span is 0 and every reading is pinned to that single value.
        /// </summary>
        public void SetGaugeValue(float value)
        {
            float gain = Maximum - Minimum;
            float minHyst = Minimum - gain*0.05f;
            float maxHyst = Maximum + gain*0.05f;
            float TmpValue = 0;
            if (value < minHyst) TmpValue = minHyst;
            else if (value > maxHyst) TmpValue = maxHyst;
            else TmpValue = value;
            scMainScale.Value = TmpValue*Factor;
        }

        /// <summary>
        /// Chooses the display scale from Maximum alone: below 10000 the dial shows raw units and
        /// TbX1000 is nearly hidden at opacity 0.05; from 10000 up, readings are divided by 1000
        /// and TbX1000 is fully shown. Example: Maximum 25000 gives Factor 0.001 and RangeEnd 25.
        /// </summary>
        private void SetRange()
        {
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

        /// <summary>
        /// Registered only on Value1, so setting Value2 never moves the needle.
        /// </summary>
        private static void ValueChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCExtendedGauge TheControl = dependencyObject as UCExtendedGauge;
            if (TheControl is null)
            {
                return;
            }
            TheControl.SetGaugeValue(TheControl.Value1);
        }

        private static void RangeChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCExtendedGauge TheControl = dependencyObject as UCExtendedGauge;
            if (TheControl is null)
            {
                return;
            }
            // SetRange must run first so that Factor and the scale ends match the new range before
            // the current Value1 is clamped and scaled again; otherwise the needle would keep the
            // position computed for the old range.
            TheControl.SetRange();
            TheControl.SetGaugeValue(TheControl.Value1);
        }

        #endregion
    }
}
