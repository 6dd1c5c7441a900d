/*
 * Dial gauge with two needles over the same range: Value drives scMainScale and Setpoint drives
 * scSecScale. Changing Minimum or Maximum rescales both scales and then redraws both needles,
 * while SetpointVisible only switches the second needle's dial colour between orange and
 * transparent. Both readings are clamped to the range widened by 2.5 % of its span and multiplied
 * by the shared Factor, which becomes 0.001, with TbX1000 shown, when Maximum is 10000 or more.
 * ChannelName and Unit are kept as dependency properties with no change handling here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Arction.Gauges;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCGauge4.xaml
    /// </summary>
    public partial class UCGauge4 : UserControl
    {
        #region Dependency Properties

        // Using a DependencyProperty as the backing store for ChannelName.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ChannelNameProperty = 
            DependencyProperty.Register("ChannelName", typeof(string), typeof(UCGauge4), null);

        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(float), typeof(UCGauge4), new PropertyMetadata(new PropertyChangedCallback(ValueChangedCallback)));

        // Using a DependencyProperty as the backing store for Setpoint.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty SetpointProperty =
            DependencyProperty.Register("Setpoint", typeof(float), typeof(UCGauge4), new PropertyMetadata(new PropertyChangedCallback(SetpointChangedCallback)));

        // Using a DependencyProperty as the backing store for SetpointVisible.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty SetpointVisibleProperty =
            DependencyProperty.Register("SetpointVisible", typeof(bool), typeof(UCGauge4), new PropertyMetadata(new PropertyChangedCallback(SetpointVisibleChangedCallback)));

        // Using a DependencyProperty as the backing store for Unit.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(string), typeof(UCGauge4), null);

        // Using a DependencyProperty as the backing store for Minimum.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(float), typeof(UCGauge4), new PropertyMetadata(new PropertyChangedCallback(RangeChangedCallback)));

        // Using a DependencyProperty as the backing store for Maximum.  This enables animation, styling, binding, etc...
        private static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(float), typeof(UCGauge4), new PropertyMetadata(new PropertyChangedCallback(RangeChangedCallback)));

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

        public float Setpoint
        {
            get { return (float)GetValue(SetpointProperty); }
            set { SetValue(SetpointProperty, value); }
        }

        /// <summary>
        /// Defaults to false, but the dial colour is set from this flag only when the flag changes,
        /// so until it is first set to true the second needle keeps its initial colour.
        /// </summary>
        public bool SetpointVisible
        {
            get { return (bool)GetValue(SetpointVisibleProperty); }
            set { SetValue(SetpointVisibleProperty, value); }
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
        /// Shared by both needles; it is 0 until SetRange first runs, so a Value or Setpoint set
        /// before any range change is drawn at 0.
        /// </summary>
        public float Factor { get; set; }

        #endregion

        #region Constructors

        public UCGauge4()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Example: Minimum 0, Maximum 100 gives limits -2.5 and 102.5; a reading of 110 is drawn
        /// at 102.5.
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

        /// <summary>
        /// Same clamping as SetGaugeValue, but it targets the second needle, so a setpoint outside
        /// the range rests just past the dial end. Example: Minimum 1000, Maximum 21000 gives
        /// limits 500 and 21500 and Factor 0.001; a setpoint of 22000 is drawn at 21.5.
        /// </summary>
        public void SetSetpoint(float value)
        {
            float gain = Maximum - Minimum;
            float minHyst = Minimum - gain * 0.025f;
            float maxHyst = Maximum + gain * 0.025f;
            float TmpValue = 0;
            if (value < minHyst) TmpValue = minHyst;
            else if (value > maxHyst) TmpValue = maxHyst;
            else TmpValue = value;
            scSecScale.Value = TmpValue * Factor;
        }

        /// <summary>
        /// Hides the setpoint needle by making its dial transparent rather than collapsing it, so
        /// scSecScale still receives setpoint updates while hidden.
        /// </summary>
        public void SetSetpointVisible(bool value)
        {
            if (value) scSecScale.DialColor1 = Colors.Orange;
            else scSecScale.DialColor1 = Colors.Transparent;
        }

        /// <summary>
        /// Both scales get the same begin and end so the setpoint needle lines up with the value
        /// needle.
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
            scSecScale.RangeBegin = Minimum * Factor;
            scSecScale.RangeEnd = Maximum * Factor;
        }

        #endregion

        #region Event Handlers

        private static void ValueChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGauge4 TheControl = dependencyObject as UCGauge4;
            if (TheControl is null)
            {
                return;
            }
            TheControl.SetGaugeValue(TheControl.Value);
        }

        /// <summary>
        /// Only the setpoint needle moves; the value needle is left as it is.
        /// </summary>
        private static void SetpointChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGauge4 TheControl = dependencyObject as UCGauge4;
            if (TheControl is null)
            {
                return;
            }
            TheControl.SetSetpoint(TheControl.Setpoint);
        }

        private static void SetpointVisibleChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGauge4 TheControl = dependencyObject as UCGauge4;
            if (TheControl is null)
            {
                return;
            }
            TheControl.SetSetpointVisible(TheControl.SetpointVisible);
        }

        private static void RangeChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            UCGauge4 TheControl = dependencyObject as UCGauge4;
            if (TheControl is null)
            {
                return;
            }
            // SetRange runs first, then both needles are redrawn, so each reading is clamped and
            // scaled again with the new Factor; skipping either redraw would leave that needle at
            // its old-range position.
            TheControl.SetRange();
            TheControl.SetGaugeValue(TheControl.Value);
            TheControl.SetSetpoint(TheControl.Setpoint);
        }

        #endregion
    }
}
