namespace EvbeDex.Web.HelperClasses
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Web;
    using System.Runtime.CompilerServices;
    using System.Drawing;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    #endregion

    /// <summary>
    /// Builds Visifire chart XML and the client script that renders it into a div; series are added
    /// first, then ToString and Render are written into the page.
    /// </summary>
    public class ChartHelperSL : IDisposable
    {
        #region Chart Settings
        public string Title = "";
        public string XAxisTitle = string.Empty;
        public string YAxisTitle = string.Empty;
        public string YAxisPrefix = string.Empty;
        public bool EnableLegend = true;
        public bool DockLegendInside = true;
        public int Interval = 1;
        List<string> Lines = new List<string>();
        List<string> XAxisLabels = new List<string>();

        public bool Visible = true;

        /// <summary>
        /// Not read anywhere in this class, so it does not limit the number of points.
        /// </summary>
        public int ItemsToShow = Int32.MaxValue;

        private int SeriesCount = 0;

        public bool threeD = false;

        public Size ChartSize;

        private bool _enableAnimation = false;

        public bool EnableAnimation
        {
            get { return _enableAnimation; }
            set { _enableAnimation = value; }
        }


        #endregion

        #region OutPut code

        public string CombineLines()
        {
            StringBuilder str = new StringBuilder();

            List<string> tString = new List<string>(Lines);

            // Header elements are inserted at fixed indexes 0 to 6 ahead of the series lines, so
            // this order must be kept as it is.
            tString.Insert(0, @"<vc:Chart  xmlns:vc=""clr-namespace:Visifire.Charts;assembly=Visifire.Charts"" Width=""" + StandardSize.Width + @""" ZIndex=""1"" BorderThickness=""0"" ImageStretch=""Fill"" AnimationType=""Type5""  Theme=""Theme1"" View3D=""" + threeD + @""" UniqueColors=""True"" Watermark=""False"" AnimationEnabled=""" + EnableAnimation + @""">");

            tString.Insert(1, @"<vc:Legend ZIndex=""10"" Title="""" BorderThickness=""0"" Padding=""2"" Enabled=""" + EnableLegend + @""" AlignmentX=""Right"" AlignmentY=""Top"" DockInsidePlotArea=""" + DockLegendInside + @""" FontSize=""10"" FontColor=""#333333"" FontFamily=""Arial"" FontStyle=""Normal"" />");

            tString.Insert(2, "<vc:Title BorderThickness=\"0\" Text=\"" + Title + "\"/>");

            tString.Insert(3, @"<vc:AxisX Interval=""" + Interval + @""" BorderThickness=""0"" Title=""" + XAxisTitle + @""" >");
            tString.Insert(4, @"<vc:AxisLabels FontSize=""10"" FontColor=""#333333"" Enabled=""True"" FontFamily=""Arial"" FontStyle=""Normal"" FontWeight=""Normal""/></vc:AxisX>");

            tString.Insert(5, @"<vc:AxisY BorderThickness=""0"" Title=""" + YAxisTitle + @""" Prefix=""" + YAxisPrefix + @""" >");
            tString.Insert(6, @"<vc:AxisLabels FontSize=""10"" FontColor=""#333333"" Enabled=""True"" FontFamily=""Arial"" FontStyle=""Normal"" FontWeight=""Normal""/></vc:AxisY>");

            tString.Add("</vc:Chart>");

            // Each line becomes a quoted JavaScript string literal joined by "+", so the XML can
            // be passed straight into setDataXml.
            foreach (string st in tString)
            {
                if (str.Length > 0)
                    str.Append("+\r\n");
                str.Append("\"" + st.Replace("\"", "\\\"") + "\"");
            }

            return str.ToString();
        }

        string visible
        {
            get
            {
                if (Visible)
                    return "Visible";
                else
                    return "hidden";
            }
        }

        public override string ToString()
        {
            string style = "";

            // When hidden the div shrinks to zero size but stays in the page, so the chart script
            // still finds its target.
            if (!Visible)
                style = "width:0px; height:0px;";
            //we need to hide the control, but don't want to cause
            //VChart to render it in the wrong place

            return "<div id='VChartCtrl" + id + "' style='isWindowless: true; visibility:" + visible + "; " + style + "'>";
        }

        /// <summary>
        /// The div id and the script variable both use id, so each chart on a page needs a
        /// different id.
        /// </summary>
        public string Render()
        {
            return
@" var vChart" + id + " = new Visifire('" + EvbeDex.Web.HttpHandlers.VisifireMimeHandler.GetHandlerURL() + @"'," + StandardSize.Width + "," + StandardSize.Height + @");
 vChart" + id + @".setDataXml(
" + CombineLines() + @");
vChart" + id + @".render('VChartCtrl" + id + "');";
        }


        #endregion


        #region Standard Size

        private static string VR
        {
            get
            {
                string ret = HttpContext.Current.Request.ApplicationPath;
                if (ret.EndsWith("/")) return ret;
                else return ret + "/";
            }
        }

        public Size StandardSize
        {
            // The size is kept per session and defaults to 700x270 when none has been set; a set
            // here changes every later chart in that session.
            get { return (HttpContext.Current.Session["ChartSize"] == null) ? new Size(700, 270) : (Size)HttpContext.Current.Session["ChartSize"]; }
            set { HttpContext.Current.Session["ChartSize"] = value; }
        }

        public int id;

        #endregion


        #region Constructors

        /// <summary>
        /// Chains to the (p, id) constructor, which already registers the script; the include is
        /// registered under one key, so calling again does not duplicate it.
        /// </summary>
        public ChartHelperSL(Page p, int id, bool ThreeD)
            : this(p, id)
        {
            this.id = id;
            this.threeD = ThreeD;
            RegisterScript(p);
        }

        /// <summary>
        /// Creates a chart helper for the given page
        /// It is easier to use if you have included the Control on your page already
        /// </summary>
        /// <param name="p">The Page that the control is on</param>
        /// <param name="size">The size of the control that you want for the final chart</param>
        public ChartHelperSL(Page p, Size size, int id, bool ThreeD)
            : this(p, id)
        {
            this.id = id;
            this.threeD = ThreeD;
            RegisterScript(p);
        }

        static string _jsPath;
        /// <summary>
        /// Static and shared by all requests; it must be set before any chart is built, or the
        /// include gets no path.
        /// </summary>
        public static string JsPath
        {
            get { return _jsPath; }
            set { _jsPath = value; }
        }

        public ChartHelperSL(Page p, int id)
        {
            this.id = id;
            RegisterScript(p);
        }

        public ChartHelperSL(Page p)
        {
            RegisterScript(p);
        }

        void RegisterScript(Page p)
        {
            ScriptManager.RegisterClientScriptInclude(
                p,
                GetType(),
                "Visifire",
                JsPath
            );
        }

        #endregion

        #region Add/Create Bar Series
        /// <summary>
        /// Resets the values of the Tags and their values
        /// </summary>
        /// <typeparam name="T">Each list you add series for must be of the same kind T</typeparam>
        public void SetXAxisValues<T>(IEnumerable<T> dt, Func<T, string> labelField)
        {
            // Labels are appended rather than replaced, so calling this twice leaves duplicate
            // labels.
            foreach (T a in dt)
            {
                XAxisLabels.Add(labelField(a));
            }
        }

        public void AddStackedBar100PercentSeries<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            Lines.Add("<vc:DataSeries Name=\"" + name.Replace("\"", @"\""") + "\" RenderAs=\"StackedBar100\" Href=\"http://www.charts.example\">");
            AddBarSeriesBase(dt, name, yField);
            Lines.Add("</vc:DataSeries>");
        }

        public void AddBarSeriesStacked<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            Lines.Add("<vc:DataSeries Name=\"" + name.Replace("\"", @"\""") + "\" RenderAs=\"StackedColumn\" Href=\"http://www.charts.example\">");
            AddBarSeriesBase(dt, name, yField);
            Lines.Add("</vc:DataSeries>");
        }

        /// <summary>
        /// Adds a series of items to the chart.
        /// Typical chart requires one series for each legend item (ex: 5 separate series for a Pie Chart with 5 slices)
        /// </summary>
        /// <typeparam name="T">Each list you add series for must be of the same kind T</typeparam>
        /// <param name="dt">List of data that you want to display</param>
        /// <param name="name">What you want to call this series</param>
        /// <param name="yField">Lambda method that will return the double value that will be your height of each bar from the values in your data (i.e. T is a list of Employee class, this lambda would return the Age field from Employee)</param>
        public void AddBarSeries<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            Lines.Add("<vc:DataSeries BorderThickness=\"0\" Name=\"" + name.Replace("\"", @"\""") + "\" RenderAs=\"Column\">");
            AddBarSeriesBase(dt, name, yField);
            Lines.Add("</vc:DataSeries>");
        }

        public void AddPie<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            Lines.Add("<vc:DataSeries BorderThickness=\"0\" ZIndex=\"0\" StartAngle=\"0\" LabelEnabled=\"False\" LabelText=\"#AxisLabel\" ShadowEnabled=\"True\" Opacity=\"0.9\" Bevel=\"True\" Name=\"" + name.Replace("\"", @"\""") + "\" RenderAs=\"Pie\">");
            AddBarSeriesBase(dt, name, yField);
            Lines.Add("</vc:DataSeries>");
            EnableLegend = true;
            DockLegendInside = false;
        }

        public void AddDoughnut<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            Lines.Add("<vc:DataSeries Name=\"" + name.Replace("\"", @"\""") + "\" LabelText=\"#AxisLabel\" RenderAs=\"Doughnut\">");
            AddBarSeriesBase(dt, name, yField);
            Lines.Add("</vc:DataSeries>");
            EnableLegend = false;
        }

        public void AddLineSeries<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            Lines.Add("<vc:DataSeries Name=\"" + name.Replace("\"", @"\""") + "\" RenderAs=\"Line\">");
            AddBarSeriesBase(dt, name, yField);
            Lines.Add("</vc:DataSeries>");
        }

        public void AddAreaSeries<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            Lines.Add("<vc:DataSeries Name=\"" + name.Replace("\"", @"\""") + "\" RenderAs=\"Area\">");
            AddBarSeriesBase(dt, name, yField);
            Lines.Add("</vc:DataSeries>");
        }

        private void AddBarSeriesBase<T>(IEnumerable<T> dt, string name, Func<T, double> yField)
        {
            // Only the first series added gets axis labels; later series rely on the matching
            // point positions.
            SeriesCount++;
            int i = 0;

            //add the data points to each bar
            foreach (T a in dt)
            {
                // Points past the end of the label list are written without an AxisLabel.
                if (SeriesCount == 1 && XAxisLabels.Count > i)
                    Lines.Add(@"<vc:DataPoint AxisLabel=""" + XAxisLabels[i] + @""" YValue=""" + yField(a) + @"""/>");
                else
                    Lines.Add(@"<vc:DataPoint YValue=""" + yField(a) + @"""/>");

                i++;
            }
        }

        #endregion

        public void Dispose()
        {
            Lines.Clear();
        }
    }
}
