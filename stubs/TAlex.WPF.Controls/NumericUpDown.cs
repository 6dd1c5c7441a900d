// Stand-in for TAlex.WPF.Controls.NumericUpDown (not served): only what 007's ControlExtensions and views use.
// A number box: its template is one TextBox, part "textbox", showing ContentText; Value is the number it holds.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TAlex.WPF.Controls
{
    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(decimal), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0m, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).ContentText = ((decimal)e.NewValue).ToString(CultureInfo.CurrentCulture)));
        public static readonly DependencyProperty ContentTextProperty = DependencyProperty.Register(nameof(ContentText), typeof(string), typeof(NumericUpDown),
            new FrameworkPropertyMetadata("0", (d, e) =>
            {
                if (decimal.TryParse((string)e.NewValue, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal value))
                    ((NumericUpDown)d).Value = value;
            }));

        static NumericUpDown()
        {
            var textbox = new FrameworkElementFactory(typeof(TextBox), "textbox");
            textbox.SetBinding(TextBox.TextProperty, new Binding(nameof(ContentText))
            {
                RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // The stub's template is this lone text box, without the real control's up and down
            // buttons, and Value is never held to a minimum or maximum.
            TemplateProperty.OverrideMetadata(typeof(NumericUpDown),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(NumericUpDown)) { VisualTree = textbox }));
        }

        public decimal Value { get => (decimal)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public string ContentText { get => (string)GetValue(ContentTextProperty); set => SetValue(ContentTextProperty, value); }
    }
}
