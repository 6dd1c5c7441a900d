// Stand-in for Arction Gauges (WPF), a commercial gauge control that is not served.
// Only what UCGauge3, UCGauge4 and UCExtendedGauge name: a scale with a value, a range and a dial colour,
// drawn as a plain arc with a needle.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Arction.Gauges
{
    /// <summary>
    /// Draws a gray circle and a DialColor1 needle, redrawn on any property change; the needle
    /// turns clockwise from 135° to 405° across the range, clamped at the ends, so 50 of 0–100
    /// points straight up and a zero range stays at 135°.
    /// </summary>
    public class Scale : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(Scale),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty RangeBeginProperty = DependencyProperty.Register("RangeBegin", typeof(double), typeof(Scale),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty RangeEndProperty = DependencyProperty.Register("RangeEnd", typeof(double), typeof(Scale),
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty DialColor1Property = DependencyProperty.Register("DialColor1", typeof(Color), typeof(Scale),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double RangeBegin { get => (double)GetValue(RangeBeginProperty); set => SetValue(RangeBeginProperty, value); }
        public double RangeEnd { get => (double)GetValue(RangeEndProperty); set => SetValue(RangeEndProperty, value); }
        public Color DialColor1 { get => (Color)GetValue(DialColor1Property); set => SetValue(DialColor1Property, value); }

        protected override void OnRender(DrawingContext dc)
        {
            double r = Math.Min(ActualWidth, ActualHeight) / 2;
            if (r <= 0) return;
            Point c = new Point(ActualWidth / 2, ActualHeight / 2);
            dc.DrawEllipse(null, new Pen(Brushes.Gray, 1), c, r, r);
            double span = RangeEnd - RangeBegin;
            double part = span == 0 ? 0 : Math.Max(0, Math.Min(1, (Value - RangeBegin) / span));
            double angle = (135 + 270 * part) * Math.PI / 180;
            dc.DrawLine(new Pen(new SolidColorBrush(DialColor1), 2), c, new Point(c.X + r * Math.Cos(angle), c.Y + r * Math.Sin(angle)));
        }
    }
}
