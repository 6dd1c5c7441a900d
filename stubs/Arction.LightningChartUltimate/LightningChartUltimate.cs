// Stand-in for Arction LightningChart Ultimate (WPF), a commercial chart renderer that is not served.
// Only the members UCChart names: the chart keeps its axes, series and cursors as plain data and draws nothing.
using System.Collections.Generic;
using System.Windows.Controls;
using Arction.WPF.LightningChartUltimate.Axes;
using Arction.WPF.LightningChartUltimate.SeriesXY;
using Arction.WPF.LightningChartUltimate.Views.ViewXY;

namespace Arction.WPF.LightningChartUltimate
{
    public class LightningChartUltimate : Control
    {
        int updateLevel;

        public LightningChartUltimate(string licenseKey) { }

        public string ChartName { get; set; }
        public ChartTitle Title { get; } = new ChartTitle();
        public ViewXY ViewXY { get; } = new ViewXY();

        public void BeginUpdate() { updateLevel++; }

        public void EndUpdate()
        {
            if (updateLevel > 0) updateLevel--;
            if (updateLevel == 0) InvalidateVisual();
        }
    }

    public class ChartTitle
    {
        public bool Visible { get; set; } = true;
    }

    public class LegendBox
    {
        public bool Visible { get; set; } = true;
    }

    public class ViewXY
    {
        public ViewXY()
        {
            XAxes.Add(new AxisX());
            YAxes.Add(new AxisY());
        }

        public LegendBox LegendBox { get; } = new LegendBox();
        public List<AxisX> XAxes { get; } = new List<AxisX>();
        public List<AxisY> YAxes { get; } = new List<AxisY>();
        public List<PointLineSeries> PointLineSeries { get; } = new List<PointLineSeries>();
        public List<LineSeriesCursor> LineSeriesCursors { get; } = new List<LineSeriesCursor>();
    }
}

namespace Arction.WPF.LightningChartUltimate.Axes
{
    public enum XAxisScrollMode { None, Scrolling }
    public enum AxisValueType { Number, Time }

    public class AxisBase
    {
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }

        public void SetRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public class AxisX : AxisBase
    {
        public XAxisScrollMode ScrollMode { get; set; }
        public AxisValueType ValueType { get; set; }
    }

    public class AxisY : AxisBase { }
}

namespace Arction.WPF.LightningChartUltimate.SeriesXY
{
    public struct SeriesPoint
    {
        public double X;
        public double Y;
    }

    public class PointLineSeries
    {
        public PointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            AxisX = axisX;
            AxisY = axisY;
        }

        public AxisX AxisX { get; }
        public AxisY AxisY { get; }
        public SeriesPoint[] Points { get; set; } = new SeriesPoint[0];
    }
}

namespace Arction.WPF.LightningChartUltimate.Views.ViewXY
{
    public class LineSeriesCursor
    {
        public LineSeriesCursor(Arction.WPF.LightningChartUltimate.ViewXY owner, AxisX axisX)
        {
            AxisX = axisX;
        }

        public AxisX AxisX { get; }
        public double ValueAtXAxis { get; set; }
        /// <summary>
        /// SnapToPoints and ValueAtXAxis are only stored in this stub, so the cursor is never moved
        /// onto the nearest series point as LightningChart's snapping cursor is.
        /// </summary>
        public bool SnapToPoints { get; set; }
    }
}
