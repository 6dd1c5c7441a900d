/*
 * Display field for one channel reading. It exposes ChannelName, Value, IsAvailable and Unit as
 * dependency properties so XAML bindings and styles can set them. Each CLR property only forwards
 * to GetValue and SetValue on its registered property.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCChannelValueField : UserControl
    {

        /// <summary>
        /// Registered without metadata, so the defaults are null for the strings, 0 for Value and
        /// false for IsAvailable, and no change callback runs.
        /// </summary>
        private static readonly DependencyProperty ChannelNameProperty = 
            DependencyProperty.Register(nameof(ChannelName), typeof(string), typeof(UCChannelValueField));
        public string ChannelName
        {
            get { return (string) GetValue(ChannelNameProperty); }
            set { SetValue(ChannelNameProperty, value); }
        }

        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(float), typeof(UCChannelValueField));
        /// <summary>
        /// Bindings set the value through the dependency property system rather than this wrapper,
        /// so logic added to the setter would not run on bound updates.
        /// </summary>
        public float Value
        {
            get { return (float) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static readonly DependencyProperty IsAvailableProperty =
            DependencyProperty.Register(nameof(IsAvailable), typeof(bool), typeof(UCChannelValueField));
        public bool IsAvailable
        {
            get { return (bool) GetValue(IsAvailableProperty); }
            set { SetValue(IsAvailableProperty, value); }
        }

        private static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register(nameof(Unit), typeof(string), typeof(UCChannelValueField));
        public string Unit
        {
            get { return (string) GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public UCChannelValueField()
        {
            this.InitializeComponent();
        }
    }
}
