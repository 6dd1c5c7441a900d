/*
 * Code-behind for a labelled value display that exposes Text, Prefix and Suffix as dependency
 * properties, so the XAML layout and outside bindings can set and read them.
 */
using System.Windows;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    /// <summary>
    /// Interaction logic for UCValueField.xaml
    /// </summary>
    public partial class UCValueField : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so each property starts as null and has no change callback.
        /// </summary>
        private static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
            typeof(string), typeof(UCValueField));

        private static readonly DependencyProperty PrefixProperty = DependencyProperty.Register("Prefix",
            typeof(string), typeof(UCValueField));

        private static readonly DependencyProperty SuffixProperty = DependencyProperty.Register("Suffix",
            typeof(string), typeof(UCValueField));

        /// <summary>
        /// Bindings write through SetValue directly and skip this wrapper, so logic added here
        /// would not run for bound values.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Prefix
        {
            get => (string)GetValue(PrefixProperty);
            set => SetValue(PrefixProperty, value);
        }

        public string Suffix
        {
            get => (string)GetValue(SuffixProperty);
            set => SetValue(SuffixProperty, value);
        }

        public UCValueField()
        {
            this.InitializeComponent();
        }
    }
}
