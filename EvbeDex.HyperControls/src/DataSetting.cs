using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.HyperControls
{
    /// <summary>
    /// A hidden field whose value is set to a new random key each time the control is initialized.
    /// </summary>
    public class SessionKeyField : HiddenField
    {
        /// <summary>
        /// Initializes the Session Key Field
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // A new key is set on every init, before base.OnInit. A value posted back is applied
            // later, so on a postback the posted value replaces this one for the rest of the
            // request.
            Value = Guid.NewGuid().ToString("n");
            base.OnInit(e);
        }
    }

    /// <summary>
    /// Renders a column with DateTime String formatting
    /// </summary>
    public class HGDateTimeColumn : HGDataColumn
    {
        /// <summary>
        /// The integer to adjust time when displaying it from universal time, must not be used with TimeZone
        /// </summary>
        public int MinutesToAdjustTimeFromUTC;
        /// <summary>
        /// Time zone to adjust the time when displaying it from the GTM time
        /// </summary>
        public EvbeDex.Common.TimeZone.TimeZoneInfo TimeZone;
        /// <summary>
        /// Controls whether the date will be shown as "-" if it has the value DateTime.MinValue
        /// </summary>
        public bool DashOnZero = true;

        /// <summary>
        /// Creates a new instance of the HGDateTimeColumn class
        /// </summary>
        public HGDateTimeColumn()
        {
            // "{0:d}" is the short date pattern of the current culture, with no time part.
            DataFormatString = "{0:d}";
            HorizontalAlign = HorizontalAlign.Center;
            DashOnZero = true;
            DashOnEmpty = true;
            NoWrap = true;
        }
        /// <summary>
        /// Creates a new instance of the HGDateTimeColumn class
        /// </summary>
        /// <param name="DataField">The DataField to be use by the datagrid column</param>
        /// <param name="HeaderText">The Header Text of the Datagrid column</param>
        public HGDateTimeColumn(string DataField, string HeaderText)
            : this()
        {
            this.DataField = DataField;
            this.HeaderText = HeaderText;
        }
        /// <summary>
        /// Creates a new instance of the HGDateTimeColumn class
        /// </summary>
        /// <param name="DataField">The DataField to be use by the datagrid column</param>
        /// <param name="HeaderText">The Header Text of the Datagrid column</param>
        /// <param name="useServerTimeZone">True to convert to the current server time zone</param>
        public HGDateTimeColumn(string DataField, string HeaderText, bool useServerTimeZone)
            : this()
        {
            this.DataField = DataField;
            this.HeaderText = HeaderText;
            // The server zone is resolved once, when the column is constructed.
            if (useServerTimeZone)
                TimeZone = EvbeDex.Common.TimeZone.TimeZoneImporter.GetCurrentTimeZone();
        }
        /// <summary>
        /// Returns the formatted datetime
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="gridname"></param>
        /// <param name="rowNum"></param>
        /// <returns></returns>
        public override string RenderedString(object dataItem, string gridname, int rowNum)
        {
            object dateObject = DataBinder.GetPropertyValue(dataItem, DataField);
            if (dateObject is DBNull)
                dateObject = null;
            // The cast requires the field to hold a DateTime or null.
            DateTime? dateAndTime = (DateTime?)dateObject;
            // Null shows the dash only when DashOnZero is on. Otherwise it falls through and
            // formats null, which gives an empty string.
            if (dateObject == null && DashOnZero)
                return DashString;
            // MinValue and MaxValue are left unadjusted, so adding minutes cannot overflow them.
            // Below they become the dash.
            if (dateAndTime.HasValue && dateAndTime.Value != DateTime.MinValue  && dateAndTime.Value != DateTime.MaxValue)
            {
                //if MinutesToAdjustTimeFromUTC is set, adjust the date when loaded in
                if (MinutesToAdjustTimeFromUTC != 0 || TimeZone != null)
                {
                    // TimeZone takes precedence. MinutesToAdjustTimeFromUTC is used only when no
                    // TimeZone is set, and 0 means no shift. Example: 12:00 with -300 becomes
                    // 07:00.
                    if (TimeZone != null)
                        dateAndTime = TimeZone.ConvertFromUtc(dateAndTime.Value);
                    else
                        dateAndTime = dateAndTime.Value.AddMinutes(MinutesToAdjustTimeFromUTC);
                }
            }

            var retVal = String.Format(DataFormatString, dateAndTime);
            if (DashOnZero)
            {
                // This is rechecked after adjustment, so the sentinels render as a dash whatever
                // DataFormatString produced.
                bool isDateMinimiumOrMaximumValue = !dateAndTime.HasValue || (dateAndTime.Value == DateTime.MinValue || dateAndTime.Value == DateTime.MaxValue);
 
                if (isDateMinimiumOrMaximumValue)
                    retVal = DashString;
            }
            return retVal;
        }
    }
}
