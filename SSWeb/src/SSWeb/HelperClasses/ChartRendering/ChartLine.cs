/*
 * Draws data-table columns as smooth line series on a Nevron chart. SetupChartObject, after the
 * base setup, fixes the look of the first chart: lighting, a slightly tilted orthogonal view, a
 * floor-only wall, hand-supplied x labels and a y axis with its origin at zero. FillChart then
 * adds one series per y column and spaces the x labels by row count and chart width.
 */
using System;
using System.Data;
using Nevron.Chart;
using Nevron.GraphicsCore;
using EvbeDex.Common;

namespace SSWeb.HelperClasses.ChartRendering
{
    public class ChartLine : ChartBase
    {
        public ChartLine(bool is3D) : base(is3D) { }

        public override void SetupChartObject()
        {
            base.SetupChartObject();

            NChart chart = chartControl.Charts[0];
            chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.SoftTop);
            chart.BoundsMode = BoundsMode.Fit;
            chart.Projection.SetPredefinedProjection(PredefinedProjection.PlainElevatedOrthogonal);
            chart.Projection.Elevation = -1;
            chart.Projection.Rotation = -22;
            chart.Wall(ChartWallType.Back).Width = 0;
            chart.Wall(ChartWallType.Left).Width = 0;
            chart.Wall(ChartWallType.Floor).Width = 6;

            NStandardScaleConfigurator xScaleConfigurator = (NStandardScaleConfigurator)chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator;
            xScaleConfigurator.AutoLabels = false;
            xScaleConfigurator.LabelStyle.TextStyle.FontStyle = new NFontStyle("Verdana", 8);
            xScaleConfigurator.MajorTickMode = MajorTickMode.CustomStep;
            // Automatic labels are off, and FillChart supplies the label text row by row.
            xScaleConfigurator.LabelFitModes = new LabelFitMode[0];

            NNumericScaleConfigurator yScaleConfigurator = (NNumericScaleConfigurator)chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator;
            yScaleConfigurator.UseOrigin = true;
            yScaleConfigurator.Origin = 0;
        }

        public override void FillChart(DataTable dt, string xColumn, string[] yColumns, string[] yColumnNames)
        {
            NChart chart = chartControl.Charts[0];
            NAxis primaryX = chart.Axis(StandardAxis.PrimaryX);
            NStandardScaleConfigurator xConfigurator = (NStandardScaleConfigurator)primaryX.ScaleConfigurator;
            xConfigurator.AutoLabels = false;
            primaryX.SetPredefinedTextLayout(PredefinedTextLayout.Default);

            chart.Depth = 7;

            int iSeriesIndex = 0;
            // Series index and y index advance together, so each column takes the color at its own
            // position in SeriesColors.
            for (int iYIndex = 0; iYIndex < yColumns.Length; iYIndex++)
            {
                // Display names come from yColumnNames by position; columns past its end are named
                // after the column itself.
                string yColumn = yColumns[iYIndex];

                // Add a line series
                NSmoothLineSeries lineSeries = (NSmoothLineSeries)chart.Series.Add(SeriesType.SmoothLine);
                lineSeries.DataLabelStyle.Visible = false;
                NFontStyle fontStyle = new NFontStyle("Verdana", 7);
                lineSeries.Legend.TextStyle.FontStyle = fontStyle;

                // Setup the series data
                if (iYIndex < yColumnNames.Length)
                    lineSeries.Name = yColumnNames[iYIndex];
                else
                    lineSeries.Name = yColumn;
                
                lineSeries.BorderStyle.Color = SeriesColors[iSeriesIndex];
                lineSeries.BorderStyle.Width = new NLength(3, NGraphicsUnit.Pixel);
                lineSeries.FillStyle = new NColorFillStyle(SeriesColors[iSeriesIndex]);

                int iRow = 0;
                int iXStep = 1;

                // Label step: the maximum is 5 labels, or 3 if the chart is narrower than 350, and
                // with date labels step = rows / max + 1. E.g. 20 rows with max 5 give step 5, so
                // rows 1, 6, 11 and 16 are labelled. Other label modes keep step 1.
                int maxLabel = 5;

                if (chartControl.Width.Value < 350)
                    maxLabel = 3;

                if (dt.Rows.Count >= maxLabel)
                {
                    if (LabelMode == LabelModes.Date)
                        iXStep = (dt.Rows.Count / maxLabel) + 1;
                }

                foreach (DataRow dr in dt.Rows)
                {
                    iRow++;
                    // Non-date charts plot at most the first 10 rows; the break happens when iRow
                    // reaches 11.
                    if (iRow > 10 && LabelMode != LabelModes.Date)
                        break;

                    double yvalue = Convert.ToDouble(dr[yColumn]);
                    // Rows off the step get an empty label, and every plotted row adds an entry to
                    // the axis label list.
                    string xvalue = ((iRow - 1) % iXStep == 0) ? GetAxisLabel(dr, xColumn, iRow) : "";
                    lineSeries.AddDataPoint(new NDataPoint(yvalue, xvalue));
                    xConfigurator.Labels.Add(xvalue);
                }

                // A single row gives no line segment, so a small square marker in the series color
                // marks the point. With no rows the marker style is set but there is nothing to
                // draw.
                if (iRow <= 1)
                {
                    // Flat Line; use marker to set it off
                    lineSeries.MarkerStyle.FillStyle = new NColorFillStyle(SeriesColors[iSeriesIndex]);
                    lineSeries.MarkerStyle.Depth = new NLength(5);
                    lineSeries.MarkerStyle.PointShape = PointShape.Square;
                    lineSeries.MarkerStyle.Visible = true;
                    lineSeries.MarkerStyle.BorderStyle.Color = System.Drawing.Color.Black;
                    lineSeries.MarkerStyle.Width = new NLength(3);
                    lineSeries.MarkerStyle.Height = new NLength(3);
                }

                iSeriesIndex++;
            }
        }

        private Random r = new Random();

        /// <summary>
        /// Only delegates to the base renderer.
        /// </summary>
        public override string RenderToTempFolder(RenderType type)
        {
            return base.RenderToTempFolder(type);
        }
    }
}
