/*
 * Renders a client-side calendar as an HTML table plus a script block, and carries the chosen date
 * range across postbacks in a hidden text box. OnInit creates that text box, SetDateRange writes
 * the range into it, and StartDate and EndDate parse it back. Both fall back to the current time
 * when the box is missing or its text cannot be read. Render emits the hidden box, an empty grid
 * of six week rows, and a script that builds a Calendar object named after Name and calls
 * renderCalendar to fill the grid, so the day cells stay empty until that script runs. A postback
 * aimed at the control raises DateSelect.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Threading;
using System.Globalization;

namespace EvbeDex.Web.Controls
{
    [ToolboxData("<{0}:CalendarControl runat=server></{0}:CalendarControl>")]
    [DefaultProperty("Text")]
    public class CalendarControl : WebControl, IPostBackEventHandler
    {
        /// <summary>
        /// Used both as the prefix of element ids and as the script variable that holds the
        /// Calendar object, so it must be a valid script identifier.
        /// </summary>
        private string name = "cal";
        private string imagesPath = "../../Skins/_default/images/calendar";
        /// <summary>
        /// Render reads indexes 0 to 6 of this array, so any replacement needs at least seven
        /// entries.
        /// </summary>
        private string[] dayHeaders = new string[] { "S", "M", "T", "W", "T", "F", "S" };
        /// <summary>
        /// Render reads indexes 0 to 11 of this array, so any replacement needs at least twelve
        /// entries.
        /// </summary>
        private string[] monthNames = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };

        /// <summary>
        /// Hidden field that round-trips the date range; it is created in OnInit and is null before
        /// then.
        /// </summary>
        public TextBox tbData;

        public event EventHandler DateSelect;

        protected override void OnInit(EventArgs e)
        {
            tbData = new TextBox();
            // The id is taken from Name at this point, so Name must be set before Init for the box
            // id to share the prefix used by the table and script.
            tbData.ID = this.name + "Value";
            tbData.Style["display"] = "none";
            this.Controls.Add(tbData);

            base.OnInit(e);
        }

        public DateTime StartDate
        {
            get
            {
                if (tbData == null)
                    return DateTime.Now;
                try
                {
                    string[] datas = tbData.Text.Split(',');
                    // Fields 0 to 2 hold the start year, the month stored one lower, and the day,
                    // so a month field of 0 becomes month 1 here. Any other field count, or a
                    // parse or range failure caught below, falls through to the current time.
                    if (datas.Length == 9)
                        return new DateTime(Int32.Parse(datas[0], CultureInfo.InvariantCulture), Int32.Parse(datas[1], CultureInfo.InvariantCulture) + 1, Int32.Parse(datas[2], CultureInfo.InvariantCulture), 0, 0, 0);
                }
                catch { }
                
                return DateTime.Now;
            }
        }

        public void SetDateRange(DateTime start, DateTime end)
        {
            // Writes nine fields: the start year, month and day, the end year, month and day, then
            // the end year and month again and the literal true. Months are written one less than
            // DateTime.Month, and StartDate and EndDate add the one back.
            tbData.Text = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                                    start.Year, start.Month - 1, start.Day,
                                    end.Year, end.Month - 1, end.Day,
                                    end.Year, end.Month - 1, "true");
        }

        public DateTime EndDate
        {
            get
            {
                if (tbData == null)
                    return DateTime.Now;

                try
                {
                    string[] datas = tbData.Text.Split(',');
                    // Same format as StartDate, reading fields 3 to 5 for the end date.
                    if (datas.Length == 9)
                        return new DateTime(Int32.Parse(datas[3], CultureInfo.InvariantCulture), Int32.Parse(datas[4], CultureInfo.InvariantCulture) + 1, Int32.Parse(datas[5], CultureInfo.InvariantCulture), 0, 0, 0);

                }
                catch { }
                
                return DateTime.Now;
            }
        }

        private string text;

        [Bindable(true)]
        [DefaultValue("")]
        [Category("Appearance")]
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private bool postBack = false;
        public bool PostBack
        {
            get { return postBack; }
            set { postBack = value; }
        }

        public string ImagesPath
        {
            get { return imagesPath; }
            set
            {
                string path = value;
                // Image URLs are built by appending file names directly to this path, so a
                // trailing slash is added; an empty value stays empty, which leaves the file names
                // relative to the page.
                if (path.Length > 0 && !path.EndsWith("/"))
                    path = path + "/";
                imagesPath = path;
            }
        }

        public string[] DayHeaders
        {
            set { dayHeaders = value; }
            get { return dayHeaders; }
        }
        public string[] MonthNames
        {
            set { monthNames = value; }
            get { return Thread.CurrentThread.CurrentUICulture.DateTimeFormat.MonthNames; }
        }

        protected override void Render(HtmlTextWriter output)
        {
            if (!this.Visible)
                return;

            // Renders the hidden text box first so its value is posted with the form.
            this.RenderChildren(output);
            
            output.WriteLine("<table id=\"{0}Table\" class=\"cal_calendar\">", name);
            output.WriteLine("<tr class=\"cal_header\">");
            output.WriteLine("<td class=\"cal_cell\" onclick=\"changeMonth({0},-1)\"><img src=\"{1}monthDecrement.gif\"></td>", name, imagesPath);
            output.WriteLine("<td colspan=\"7\" class=\"cal_labelcell\"></td>");
            output.WriteLine("<td class=\"cal_cell\" onclick=\"changeMonth({0},1)\"><img src=\"{1}monthIncrement.gif\"></td>", name, imagesPath);
            output.WriteLine("</tr>");

            output.WriteLine("<tr class=\"cal_dayheader\">", name);
            output.WriteLine("<td onclick=\"selectMonth({0})\" class=\"cal_week\"><img src=\"{1}monthSelect.gif\"></td>", name, imagesPath);
            for (int i = 0; i < 7; ++i)
                output.WriteLine("<td class=\"cal_dayheader\">{0}</td>", DayHeaders[i]);
            output.WriteLine("</tr>");

            // A month spans at most six weeks, so six rows of seven cells hold any month; the
            // cells stay empty for renderCalendar to fill.
            for (int i = 0; i < 6; ++i)
            {
                output.WriteLine("<tr class=\"cal_week\">");
                output.WriteLine("<td onclick=\"selectWeek({0},{1})\"><img src=\"{2}weekselect.gif\"></td>", name, i, imagesPath);
                for (int j = 0; j < 7; ++j)
                    output.WriteLine("<td class=\"day\"></td>");
                output.WriteLine("</tr>");
            }

            output.WriteLine("</table>");
            
            output.WriteLine("<script type=\"text/javascript\">");

            // Assigns the script variable named after Name, which the onclick handlers above pass
            // to changeMonth, selectMonth and selectWeek.
            output.WriteLine("{0} = new Calendar(\"{0}\", new Date(), new Date());", name);
            output.WriteLine("{0}.monthLabels = new Array(\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\",\"{9}\",\"{10}\",\"{11}\",\"{12}\");", name, monthNames[0], monthNames[1], monthNames[2], monthNames[3], monthNames[4], monthNames[5], monthNames[6], monthNames[7], monthNames[8], monthNames[9], monthNames[10], monthNames[11] );
            output.WriteLine("{0}.dayLabels = new Array(\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\");", name, dayHeaders[0], dayHeaders[1], dayHeaders[2], dayHeaders[3], dayHeaders[4], dayHeaders[5], dayHeaders[6]);
            output.WriteLine("{0}.postBack = {1};", name, postBack ? "true" : "false");
            output.WriteLine("renderCalendar({0});", name);
            output.WriteLine("</script>");
        }

        #region IPostBackEventHandler Members

        /// <summary>
        /// The event argument is ignored; every postback to this control raises DateSelect with
        /// empty event data.
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            if (DateSelect != null)
                DateSelect(this, new EventArgs());
        }

        #endregion
    }
}
