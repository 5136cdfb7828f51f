/*
 * Builds bar charts with the Nevron chart control and writes them to image files. A caller sets
 * ChartDimensions, Is3D or Perspective3D, and optionally SeriesColors and the label mode. It then
 * calls SetupChartObject once and FillChart for the data, which adds one bar series per y column.
 * After that it calls RenderToTempFolder to save the image and CleanUp to dispose the control.
 * GetAxisLabel turns each row's x value into axis text according to LabelMode. The DaysOfWeek
 * names are built once, on first use, from LabelFormatString.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web.UI.WebControls;
using Nevron.Chart;
using Nevron.Chart.WebForm;
using Nevron.GraphicsCore;
using EvbeDex.Common;
using EvbeDex.Web;

namespace SSWeb.HelperClasses.ChartRendering
{
    public class ChartBase
    {
        /// <summary>
        /// The chart control.
        /// </summary>
        protected NChartControl chartControl = new NChartControl();
        /// <summary>
        /// The size of the chart image in pixels.
        /// </summary>
        public NSize ChartDimensions = new NSize(480, 200);
        /// <summary>
        /// The label mode of the x axis, controls how the labels are formatted.
        /// </summary>
        public ChartBase.LabelModes LabelMode;
        /// <summary>
        /// The colors to use for each series of data.
        /// </summary>
        public Color[] SeriesColors = new Color[0];
        /// <summary>
        /// Used to calculate the day of week.
        /// </summary>
        private string[] DaysOfWeek;
        /// <summary>
        /// Random number generator.
        /// </summary>
        private Random r = new Random();
        /// <summary>
        /// P Top View(28 degrees)
        /// PR Standard Right View(18 degrees)
        /// PT Top-Left Isometric View
        /// PHL InversePerspective
        /// </summary>
        public string Perspective3D = "PR";
        /// <summary>
        /// Whether the chart is 3d or 2d.
        /// </summary>
        public bool Is3D = true;
        /// <summary>
        /// The x axis label format string.
        /// </summary>
        public string LabelFormatString = "";

        /// <summary>
        /// Only Is3D is taken here. Size, perspective, colors and labels keep their field defaults
        /// until the caller changes them before setup.
        /// </summary>
        public ChartBase(bool is3D)
        {
            this.Is3D = is3D;
        }

        /// <summary>
        /// Used to clean up variables that may cause a memory leak.
        /// </summary>
        public virtual void CleanUp()
        {
            // Disposes the chart control, so no render call should follow.
            chartControl.Dispose();
        }

        /// <summary>
        /// Sets up the nevrom chart with colors, fonts, and other properties.
        /// </summary>
        public virtual void SetupChartObject()
        {
            // The 15-color default palette is used only when the caller supplied no colors.
            // FillChart picks one color per y column, so SeriesColors must hold at least as many
            // colors as there are y columns.
            if (SeriesColors.Length == 0)
                SeriesColors = new Color[15] { ColorTranslator.FromHtml("#5eabe6"), ColorTranslator.FromHtml("#e9be34"), ColorTranslator.FromHtml("#5c9d43"), ColorTranslator.FromHtml("#ae4444"), ColorTranslator.FromHtml("#514f8f"), ColorTranslator.FromHtml("#a8a8a8"), ColorTranslator.FromHtml("#4cbd6a"), ColorTranslator.FromHtml("#7768de"), ColorTranslator.FromHtml("#feb965"), ColorTranslator.FromHtml("#4594af"), ColorTranslator.FromHtml("#60b1c1"), ColorTranslator.FromHtml("#feef11"), ColorTranslator.FromHtml("#7fa575"), ColorTranslator.FromHtml("#e7bd42"), ColorTranslator.FromHtml("#7f16ae") };

            // This device is provisional; the projection branch further down replaces it with GDI+
            // or OpenGL.
            chartControl.Settings.RenderDevice = RenderDevice.GDIPlus;
            chartControl.BackgroundStyle.FillStyle = new NGradientFillStyle(GradientStyle.Horizontal, GradientVariant.Variant1, Color.FromArgb(255, 255, 255), Color.FromArgb(255, 255, 255));

            chartControl.Font.Bold = false;
            chartControl.Font.Italic = false;
            chartControl.Font.Name = "Arial";
            chartControl.Font.Size = new FontUnit(new Unit(8, UnitType.Point));
            chartControl.Font.Underline = false;
            chartControl.Font.Strikeout = false;
            chartControl.Width = new Unit(this.ChartDimensions.Width, UnitType.Pixel);
            chartControl.Height = new Unit(this.ChartDimensions.Height, UnitType.Pixel);
            chartControl.Settings.EnableJittering = true;

            chartControl.BorderStyle = BorderStyle.None;
            chartControl.BorderWidth = new Unit(0);

            chartControl.Settings.ShapeRenderingMode = ShapeRenderingMode.AntiAlias;

            chartControl.Legends[0].FillStyle.SetTransparencyPercent((float)50);
            chartControl.Legends[0].SetPredefinedLegendStyle(PredefinedLegendStyle.DropShadowDownRight);
            chartControl.Legends[0].UseAutomaticSize = true;

            NFontStyle LegendTitleFontStyle = new NFontStyle("Arial", (float)8);
            chartControl.Legends[0].Header.TextStyle.FontStyle = LegendTitleFontStyle;

            chartControl.BorderStyle = System.Web.UI.WebControls.BorderStyle.None;

            NStandardFrameStyle bgFrameStyle = new NStandardFrameStyle();
            bgFrameStyle.InnerBorderWidth = new NLength(0f);
            chartControl.BackgroundStyle.FrameStyle = bgFrameStyle;

            NStandardFrameStyle legendFrameStyle = new NStandardFrameStyle();
            legendFrameStyle.OuterBorderWidth = new NLength(0.0f);

            NChart chart = chartControl.Charts[0];


            chart.LightModel.EnableLighting = true;
            chart.Wall(ChartWallType.Left).Width = (float)0;
            chart.Wall(ChartWallType.Back).Width = (float)0;
            chart.LightModel.SetPredefinedLightModel(PredefinedLightModel.None);

            chart.Axis(StandardAxis.Depth).Visible = false;

            NStandardScaleConfigurator baseaxis = (NStandardScaleConfigurator)chart.Axis(StandardAxis.PrimaryX).ScaleConfigurator;
            baseaxis.MajorGridStyle.SetShowAtWall(ChartWallType.Floor, true);
            baseaxis.LabelStyle.TextStyle.FontStyle = new NFontStyle("Verdana", 8);

            NStandardScaleConfigurator valueaxis = (NStandardScaleConfigurator)chart.Axis(StandardAxis.PrimaryY).ScaleConfigurator;
            valueaxis.LabelStyle.TextStyle.FontStyle = new NFontStyle("Verdana", 8);

            // Any series already on the chart are removed, so each FillChart call after setup
            // starts from the state left here.
            chart.Series.Clear();

            // An unknown Perspective3D code falls back to PerspectiveRight3D, but without the
            // elevation of -1 and rotation of -22 that "PR" adds.
            if (this.Is3D)
            {
                switch (this.Perspective3D)
                {
                    case "P":
                        chart.Projection.SetPredefinedProjection(PredefinedProjection.Perspective3D);
                        break;
                    case "PR":
                        chart.Projection.SetPredefinedProjection(PredefinedProjection.PerspectiveRight3D);
                        chart.Projection.Elevation = -1;
                        chart.Projection.Rotation = -22;
                        break;
                    case "PT":
                        chart.Projection.SetPredefinedProjection(PredefinedProjection.PerspectiveTop3D);
                        break;
                    case "PHL":
                        chart.Projection.SetPredefinedProjection(PredefinedProjection.PerspectiveHamletLeft3D);
                        break;
                    default:
                        chart.Projection.SetPredefinedProjection(PredefinedProjection.PerspectiveRight3D);
                        break;
                }
            }
            else
            {
                chart.Projection.SetPredefinedProjection(PredefinedProjection.Orthogonal);
            }

            // Bounds are given in percent of the control. Dividing by the pixel size keeps a fixed
            // pixel margin on each side: 50 px across and 20 px down in 2D, and 60 px and 25 px in
            // 3D. For 480x200 in 2D, padding = 100*50/480 ≈ 10.42% and ypadding = 40*50/200 = 10%,
            // giving bounds of (10.42, 10, 79.17, 80). In 2D the width must exceed 100 px and the
            // height 40 px, or the computed size is zero or negative.
            double width = this.ChartDimensions.Width;
            double height = this.ChartDimensions.Height;
            // The branch follows the projection just set rather than Is3D. Perspective projections
            // render through OpenGL, and the 2D projection keeps GDI+.
            if (chart.Projection.Type == ProjectionType.TwoDimensional)
            {
                this.chartControl.Settings.RenderDevice = RenderDevice.GDIPlus;

                double chartCanvasSize = 100;
                double chartCanvasPadding = 40;

                double padding = chartCanvasSize * 50 / width;
                double ypadding = chartCanvasPadding * 50 / height;

                chart.Bounds = new NRectangleF((float)padding, (float)ypadding, (100 - (float)padding * 2), (100 - (float)ypadding * 2));
            }
            else
            {
                this.chartControl.Settings.RenderDevice = RenderDevice.OpenGL;

                double chartCanvasSize = 120;
                double chartCanvasPadding = 50;

                double padding = chartCanvasSize * 50 / width;
                double ypadding = chartCanvasPadding * 50 / height;

                chart.Bounds = new NRectangleF((float)padding, (float)ypadding, (100 - (float)padding * 2), (100 - (float)ypadding * 2));
            }

            chart.BoundsMode = BoundsMode.Stretch;

            NAxis axis = chart.Axis(StandardAxis.PrimaryX);
            // Automatic labels are turned off because FillChart supplies one label per data point.
            baseaxis.AutoLabels = false;
            axis.SetPredefinedTextLayout(PredefinedTextLayout.Orientation0);
        }

        /// <summary>
        /// Sets the label mode and format string for the axis.
        /// </summary>
        /// <param name="labelMode">the label type.</param>
        /// <param name="formatString">the date format if needed.</param>
        public virtual void SetLabelMode(ChartBase.LabelModes labelMode, string formatString)
        {
            this.LabelMode = labelMode;
            this.LabelFormatString = formatString;
        }

        /// <summary>
        /// Adds a series of data to the chart.  Can be called multiple times afterchartcontrol.SetupChartObject is called.
        /// </summary>
        /// <param name="dt">The DataTable containing the data.</param>
        /// <param name="xColumn">The column with the x axis points.</param>
        /// <param name="yColumns">The column or columns with the y axis points.</param>
        public virtual void FillChart(DataTable dt, string xColumn, string[] yColumns, string[] yColumnNames)
        {
            // SetupChartObject must run first: it clears the series and sets the control width
            // used below to thin the labels.
            NChart chart = chartControl.Charts[0];
            NAxis axis = chart.Axis(StandardAxis.PrimaryX);
            NStandardScaleConfigurator baseaxis = (NStandardScaleConfigurator)axis.ScaleConfigurator;
            baseaxis.AutoLabels = false;

            // Jittering is switched off here, overriding the true value set during setup.
            chartControl.Settings.EnableJittering = false;

            int counter = 0;
            if (yColumns.Length == 1)
            {
                // A lone series gets a fixed depth of 7.
                chart.Depth = 7f;
            }

            for (int i = 0; i < yColumns.Length; i++)
            {
                string yColumn = yColumns[i];

                NBarSeries series;
                series = (NBarSeries)chart.Series.Add(Nevron.Chart.SeriesType.Bar);
                // When yColumnNames is shorter than yColumns, the remaining series are named after
                // their column.
                series.Name = (i < yColumnNames.Length) ? yColumnNames[i] : yColumn;
                series.DataLabelStyle.Format = "";

                NFontStyle labelStyle = new NFontStyle("Verdana", (float)7);
                series.Legend.TextStyle.FontStyle = labelStyle;

                Color color = SeriesColors[counter];
                // In 2D, every series after the first is clustered beside the earlier ones and
                // gets a 1 px border in its own color.
                if (!this.Is3D)
                {
                    if (counter > 0)
                    {
                        series.MultiBarMode = MultiBarMode.Clustered;
                    }
                    series.BorderStyle.Color = SeriesColors[counter];
                    series.BorderStyle.Width = new NLength(1.0f);
                }

                series.FillStyle = new NGradientFillStyle(GradientStyle.DiagonalUp, GradientVariant.Variant1, SeriesColors[counter], Color.White);
                if (this.Is3D)
                {
                    // In 3D with several series, only the first is made 30% transparent.
                    if (i == 0 && yColumns.Length > 1)
                    {
                        series.FillStyle.SetTransparencyPercent(30f);
                    }
                }

                int reportCounter = 0;
                int labelcounter = 1;

                // Date labels are thinned to about five, or three when the control is under 350 px
                // wide. For example, 30 rows at 480 px give labelcounter = 30/5+1 = 7, so rows 1,
                // 8, 15, 22 and 29 are labelled. With fewer rows than that limit, every row keeps
                // its label.
                int datapointsToRender = 5;
                if (this.chartControl.Width.Value < 350)
                {
                    datapointsToRender = 3;
                }

                if (dt.Rows.Count >= datapointsToRender && this.LabelMode == LabelModes.Date)
                {
                    labelcounter = (dt.Rows.Count / datapointsToRender) + 1;
                }

                foreach (DataRow row in dt.Rows)
                {
                    reportCounter++;

                    // Every mode except Date plots at most the first 10 rows; the 11th row ends
                    // the loop.
                    if (reportCounter > 10 && this.LabelMode != LabelModes.Date)
                    {
                        break;
                    }

                    double a;
                    string s;

                    a = Convert.ToDouble(row[yColumn]);
                    if (((reportCounter - 1) % labelcounter) == 0)
                    {
                        s = this.GetAxisLabel(row, xColumn, reportCounter);
                    }
                    else
                    {
                        s = "";
                    }

                    NDataPoint point = new NDataPoint(a, s);

                    series.AddDataPoint(point);
                    // A blank label is still added, so there is one label entry for every point
                    // added.
                    baseaxis.Labels.Add(s);
                }
                counter++;
            }
        }

        /// <summary>
        /// Sets the days of week for calculations.
        /// </summary>
        private void SetDaysOfWeek()
        {
            // The names are cached on the first call. Changing LabelFormatString afterwards does
            // not rebuild them.
            if (DaysOfWeek == null)
            {
                DaysOfWeek = new string[7];
                DateTime dt = new DateTime(2005, 06, 26); //a sunday
                for (int i = 0; i < 7; i++)
                {
                    // Index 0 is that Sunday and index 6 the following Saturday, each formatted
                    // with LabelFormatString; for example, "ddd" gives short names.
                    DaysOfWeek[i] = dt.AddDays(i).ToString(this.LabelFormatString);
                }
            }
        }

        /// <summary>
        /// Gets a label to display in the x axis.
        /// </summary>
        /// <param name="row">a report row</param>
        /// <param name="xColumn">the x axis column</param>
        /// <param name="rowCounter">the current index of the report row's if needed</param>
        /// <returns></returns>
        public string GetAxisLabel(DataRow row, string xColumn, int rowCounter)
        {
            // The day names are prepared on every call, whatever the mode.
            SetDaysOfWeek();

            switch (this.LabelMode)
            {
                case LabelModes.ResponseCodes:
                    if (xColumn == string.Empty)
                        return rowCounter.ToString();
                    // A row value of 404, for example, looks up the resource "@ResultCode_404". An
                    // empty xColumn falls back to the 1-based row number.
                    return ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent(string.Format("@ResultCode_{0}", (row[xColumn]).ToString()));
                case LabelModes.Date:
                    // The x column must hold a boxed Int64 Windows file time in UTC, or the cast
                    // fails.
                    return DateTime.FromFileTimeUtc((long)row[xColumn]).ToString(this.LabelFormatString);
                case LabelModes.DayOfWeek:
                    // rowCounter is 1-based, so row 1 is Sunday. Only rows 1 to 7 have a name.
                    return DaysOfWeek[rowCounter - 1];
                case LabelModes.Index:
                    return rowCounter.ToString();
                case LabelModes.Value:
                    {
                        if (xColumn == string.Empty)
                            return rowCounter.ToString();

                        string value = row[xColumn].ToString();
                        string valueToUse;
                        // The <i> tags are removed only when the helper returns true. Otherwise
                        // the copied value is used as it is.
                        if (HelperClasses.TableRendering.ColumnBase.CopyValueAndCheckForSpecialText(value, out valueToUse))
                        {
                            valueToUse = valueToUse.Replace("<i>", "").Replace("</i>", "");
                        }
                        return valueToUse;
                    }
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Ouputs an Image and returns the filename to access it.
        /// </summary>
        /// <param name="type">The type of image(gif,jpg,png,svg).</param>
        /// <returns></returns>
        public virtual string RenderToTempFolder(RenderType type)
        {
            // The image is saved under <PhysicalAppPath>/Temp at ChartDimensions and screen
            // resolution. Only the file name is returned, so the caller builds the URL. A type
            // outside these four cases writes no file, but its name is still returned.
            string fileName = GetRenderFilename(type);
            string physicalpath = System.IO.Path.Combine(WebPath.PhysicalAppPath, "Temp");
            physicalpath = System.IO.Path.Combine(physicalpath, fileName);
            switch (type)
            {
                case RenderType.Gif:
                    chartControl.ImageExporter.SaveToFile(physicalpath, ChartDimensions, NResolution.ScreenResolution, new NGifImageFormat());
                    break;
                case RenderType.Jpeg:
                    chartControl.ImageExporter.SaveToFile(physicalpath, ChartDimensions, NResolution.ScreenResolution, new NJpegImageFormat());
                    break;
                case RenderType.Png:
                    chartControl.ImageExporter.SaveToFile(physicalpath, ChartDimensions, NResolution.ScreenResolution, new NPngImageFormat());
                    break;
                case RenderType.Svg:
                    chartControl.ImageExporter.SaveToFile(physicalpath, ChartDimensions, NResolution.ScreenResolution, new NSvgImageFormat());
                    break;
            }

            return fileName;
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="type">The render type.</param>
        /// <returns></returns>
        protected string GetRenderFilename(RenderType type)
        {
            // The "N" format gives 32 hex digits without hyphens, so each call produces a new
            // name. SVG output gets the .svgz extension, and any other type gets .jpg.
            string uniqueFilename = Guid.NewGuid().ToString("N");
            switch (type)
            {
                case RenderType.Gif:
                    return uniqueFilename + ".gif";
                case RenderType.Jpeg:
                    return uniqueFilename + ".jpg";
                case RenderType.Png:
                    return uniqueFilename + ".png";
                case RenderType.Svg:
                    return uniqueFilename + ".svgz";
                default:
                    return uniqueFilename + ".jpg";
            }
        }

        /// <summary>
        /// The possible label modes.
        /// </summary>
        public enum LabelModes
        {
            Index,
            Value,
            /// <summary>
            /// Date is the only mode that plots every row and thins its labels; the other modes
            /// stop after ten rows.
            /// </summary>
            Date,
            DayOfWeek,
            ResponseCodes
        }
    }
}
