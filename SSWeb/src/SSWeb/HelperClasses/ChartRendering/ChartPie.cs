/*
 * Builds a Nevron pie chart from a DataTable. FillChart creates one NPieChart, lays it out through
 * SetupPieChart, replaces any charts already on chartControl, and adds a pie series whose slices
 * come from the table rows. Each row gives one slice: its value comes from the y column, its label
 * comes from GetAxisLabel on the x column, and its color comes from cycling through SeriesColors.
 * The chart control, legend, Is3D, LabelMode, ChartDimensions and SeriesColors come from ChartBase
 * and must be ready before FillChart runs, and rendering is left to the base class.
 */
using System;
using Nevron.Chart;
using Nevron.GraphicsCore;
using System.Drawing;
using System.Data;
using EvbeDex.Common;

namespace SSWeb.HelperClasses.ChartRendering
{
    public class ChartPie : ChartBase
    {
        private Random r = new Random();

        public ChartPie(Boolean is3D) : base(is3D) { }

        #region Methods
        private void SetupPieChart(NPieChart chart)
        {
            // Render in software to prevent viewer security dialog popup
            
            if (Is3D)
                chartControl.Settings.RenderDevice = RenderDevice.Software;

            // Placement is relative to the parent: the pie starts 8% in from the left and 10%
            // down, and it takes 55% of the width and 78% of the height.
            chart.Location = new NPointL(new NLength(8, NRelativeUnit.ParentPercentage), new NLength(10, NRelativeUnit.ParentPercentage));
            chart.Size = new NSizeL(new NLength(55, NRelativeUnit.ParentPercentage), new NLength(78, NRelativeUnit.ParentPercentage));
            chart.LightModel.EnableLighting = true;
            chart.Projection.SetPredefinedProjection(PredefinedProjection.Projection3);
            chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.Light3);
            chart.LightModel.GlobalAmbientLight = Color.FromArgb(45, 45, 45);
            chart.BoundsMode = BoundsMode.Fit;
            chartControl.Settings.EnableJittering = true;
        }

        public override void FillChart(DataTable dt, String xColumn, String[] yColumns, String[] yColumnNames)
        {
            NPieChart chart = new NPieChart();
            SetupPieChart(chart);

            // Clearing first means a second FillChart call replaces the earlier pie instead of
            // adding a second chart beside it.
            chartControl.Charts.Clear();
            chartControl.Charts.Add(chart);
            // Assumes the control already holds at least one legend.
            chart.DisplayOnLegend = chartControl.Legends[0];

            int loopTimes = 0;
            for (int idx = 0; idx < yColumns.Length; idx++)
            {
                String yColumn = yColumns[idx];
                NPieSeries series = (NPieSeries)chart.Series.Add(SeriesType.Pie);

                // A missing display name falls back to the raw column name.
                if (idx < yColumnNames.Length)
                    series.Name = yColumnNames[idx];
                else
                    series.Name = yColumn;

                series.LabelMode = PieLabelMode.Values;
                series.PieStyle = PieStyle.Pie2D;
                series.BorderStyle.Color = Color.Black;
                series.BorderStyle.Width = new NLength(1);
                series.BorderStyle.Pattern = LinePattern.Solid;
                series.PieEdgePercent = 30;
                series.DataLabelStyle.ArrowLength = new NLength(4);
                series.DataLabelStyle.ArrowPointerLength = new NLength(2);
                series.DataLabelStyle.Format = "";
                series.Legend.Mode = SeriesLegendMode.DataPoints;
                // Each legend entry shows one slice as its label followed by its percentage.
                series.Legend.Format = "<label> - <percent>";

                NFontStyle font = new NFontStyle("Verdana", 7f);
                series.Legend.TextStyle.FontStyle = font;


                // Only the first pass sets the legend header, so the header shows that series'
                // name.
                if (loopTimes == 0)
                    chartControl.Legends[0].Header.Text = series.Name;

                // Add data and tabular data if specified

                int ctr = 0;
                double others = 0;
                bool showOthers = false;

                foreach (DataRow dr in dt.Rows)
                {
                    ctr++;

                    // Past eight rows the loop stops, unless labels are dates or days of the week.
                    // For example, 12 product rows give 8 slices, while 12 dated rows give 12. ctr
                    // is already 9 when the loop breaks.
                    if (ctr > 8 && LabelMode != LabelModes.Date && LabelMode != LabelModes.DayOfWeek)
                    {
                        break;
                    }

                    // Create the axis label
                    String axisLabel = GetAxisLabel(dr, xColumn, ctr);

                    // Shorten label
                    Int32 width = 11;
                    // Charts wider than 400 allow longer labels: 20 characters in 3D and 16 in 2D,
                    // against 11 otherwise.
                    if(ChartDimensions.Width > 400)
                    {
                        width = 20;

                        if (!Is3D)
                            width -= 4;
                    }
                     
                    String sizedAxisLabel = TextHelper.SizeDownString(axisLabel, width);
                    // The shortened text replaces the label only when at least two characters were
                    // removed, and then "..." is appended; a label cut by just one character stays
                    // at full length.
                    if (sizedAxisLabel.Length + 1 < axisLabel.Length)
                        axisLabel = sizedAxisLabel + "...";

                    // Colors cycle by row position, so with 6 colors the 7th row reuses the first.
                    Color c = SeriesColors[(ctr - 1) % SeriesColors.Length];
                    // The cell must convert to double; a DBNull or non-numeric value throws and
                    // ends the fill.
                    double val = Convert.ToDouble(dr[yColumn]);
                    NColorFillStyle fillStyle = new NColorFillStyle(c);
                    NDataPoint dp = new NDataPoint(val, axisLabel, fillStyle);

                    series.AddDataPoint(dp);
                }

                if (showOthers)
                {
                    NColorFillStyle fillStyle = new NColorFillStyle(Color.FromArgb(40, 0, 50, 0));
                    NStrokeStyle strokeStyle = new NStrokeStyle(Color.FromArgb(40, 0, 50, 0));
                    NDataPoint dp = new NDataPoint(others, "Others", fillStyle, strokeStyle);
                    series.AddDataPoint(dp);
                }

                // With exactly one row read, the pie has a single slice and its value labels are
                // turned off; zero rows leave the labels on.
                if (ctr == 1)
                    series.LabelMode = PieLabelMode.None;
                loopTimes++;
                break;
            }


        }

        /// <summary>
        /// Adds nothing to the base rendering and passes the format straight through.
        /// </summary>
        public override string RenderToTempFolder(RenderType type)
        {
            return base.RenderToTempFolder(type);
        }
    #endregion
    }
}
