/*
 * Extension methods that link a NumericUpDown to other controls through its templated inner
 * TextBox named "textbox". BindSlider keeps a slider and the box in two-way sync and returns one
 * disposable for all of its subscriptions. TextChanged turns text edits into a stream of parsed
 * numbers. Both can wait for the box's first Loaded event, so the template lookup runs after the
 * control is loaded.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using TAlex.WPF.Controls;
using static System.Net.Mime.MediaTypeNames;
using Brush = System.Windows.Media.Brush;

namespace PumpControl.ControlExtensions.PumpControl.ControlExtensions;
public static class ControlExtensions
{
    public static IDisposable BindSlider(this NumericUpDown box, Slider slider, bool connectImmediately)
    {
        var disposer = new CompositeDisposable();

        if (connectImmediately)
        {
            bind();    
        }
        else
        {
            // When not connecting at once, bind runs only on the first Loaded event. The Loaded
            // subscription also goes into the disposer, so disposing early cancels the wait.
            Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    handler => box.Loaded += handler, handler => box.Loaded -= handler)
                .FirstAsync()
                .Subscribe(_ => bind())
                .DisposeWith(disposer);
        }
        
        // This can return before bind has run. Subscriptions that bind adds later still go into
        // this same disposer.
        return disposer;

        void bind()
        {
            // on slider value changed set the box value to the slider value
            Observable.FromEventPattern<RoutedPropertyChangedEventHandler<double>, RoutedPropertyChangedEventArgs<double>>(
                    handler => slider.ValueChanged += handler,
                    handler => slider.ValueChanged -= handler)
                .Subscribe(pattern => { box.Value = (decimal) pattern.EventArgs.NewValue; })
                .DisposeWith(disposer);

            // on box value changed set the slider value to the box value
            var innerBox = box.Template.FindName("textbox", box) as TextBox;
            // Empty text moves the slider to its minimum and parseable text moves it to that
            // number. Text that fails to parse leaves the slider unchanged.
            Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                    handler => innerBox!.TextChanged += handler,
                    handler => innerBox!.TextChanged -= handler)
                .Subscribe(_ => { if (box.ContentText == string.Empty) slider.Value = slider.Minimum; else if (double.TryParse(box.ContentText, out var parsed)) slider.Value = parsed; })
                .DisposeWith(disposer);

            // Pushes the box's current value to the slider so both start equal. If this changes
            // the slider, its ValueChanged handler writes the value back into the box.
            slider.Value = (double)box.Value;
        }
    }

    public static IObservable<double> TextChanged(this NumericUpDown box, bool pushStart, bool connectImmediately)
    {
        if (!connectImmediately)
        {
            return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    handler => box.Loaded += handler, handler => box.Loaded -= handler)
                .FirstAsync()
                .SelectMany(_ => bindTextChanged());
        }

        return bindTextChanged();

        IObservable<double> bindTextChanged()
        {
            var innerBox = box.Template.FindName("textbox", box) as TextBox;
            // The seed is the number in the text right now, or 0 when the text does not parse.
            var current = double.TryParse(innerBox!.Text, out var val) ? val : 0;
            
            // Scan keeps the last good number. With text "12" and then "12a" it emits 12 twice,
            // because a failed parse returns the previous value.
            var textUpdated = Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                    handler => innerBox!.TextChanged += handler,
                    handler => innerBox!.TextChanged -= handler)
                .Scan(current, (previous, current) =>
                {
                    var parseSuccess = double.TryParse(innerBox.Text, out var val);
                    return parseSuccess ? val : previous;
                });

            return pushStart ? textUpdated.StartWith(current) : textUpdated;
        }
    }
}
