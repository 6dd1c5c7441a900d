using Arction.WPF.LightningChartUltimate;
using Arction.WPF.LightningChartUltimate.Axes;
using Arction.WPF.LightningChartUltimate.SeriesXY;
using PumpControl_UI;
using System;
using System.Windows.Controls;

namespace PumpControl_UI.UserControls
{
    public partial class UCChart : UserControl
    {
        LightningChartUltimate m_chart;
        public UCChart()
        {
            InitializeComponent();
        }

        private void CreateChart()
        {
            //Create the chart with its license.
            m_chart = new LightningChartUltimate("YOUR-LIGHTNINGCHART-LICENSE-KEY");
            m_chart.ChartName = "Point line series chart";
            m_chart.Title.Visible = false;

            //Disable repainting until all interactions are done, so chart is optimized.
            m_chart.BeginUpdate();

            m_chart.ViewXY.LegendBox.Visible = false;

            //Set up the chart X axis.
            AxisX axisX = m_chart.ViewXY.XAxes[0];
            //Set the X axis range to 0...200.
            axisX.SetRange(0, 200);
            //Set the X axis to scroll when the new data is added.
            axisX.ScrollMode = XAxisScrollMode.Scrolling;
            axisX.ValueType = AxisValueType.Number;

            //Set the Y axis range to 0...100.
            m_chart.ViewXY.YAxes[0].SetRange(0, 100);
           

            //Create one point line series that shows the random data. Add that series to the chart.
            PointLineSeries pls = new PointLineSeries(m_chart.ViewXY, axisX, m_chart.ViewXY.YAxes[0]);
                
            Random rnd = new Random();
            int num = 201;
            SeriesPoint[] points = new SeriesPoint[num];
            for (int i = 0; i < num; i++)
            {
                points[i].X = i;
                points[i].Y = 100 * rnd.NextDouble();
            }
            pls.Points = points;
            m_chart.ViewXY.PointLineSeries.Add(pls);

            //Create a line series cursor
            var cursor = new Arction.WPF.LightningChartUltimate.Views.ViewXY.LineSeriesCursor(m_chart.ViewXY, axisX);
            //Set cursor at 5
            cursor.ValueAtXAxis = 5;

            //Define cursor properties
            cursor.SnapToPoints = true;

            m_chart.ViewXY.LineSeriesCursors.Add(cursor);

            //Enable repainting and apply the changes.
            m_chart.EndUpdate();
            //Add the chart to the Grid on the main window.
            GdChart.Children.Add(m_chart);
        }


    }
}
