// Stand-in for the calendar family of the Telerik.WebControls library: RadCalendar (a month grid
// with multi-day selection, month navigation by postback, DayRender per day cell), RadDate, the
// DayRender delegate and args (Telerik.WebControls.Base.Calendar.Events), and the pickers
// RadDatePicker, RadTimePicker and RadDateTimePicker (browser date/time inputs, DateTime? SelectedDate)
// with their popup buttons, RadDateInput and RadTimeView (the offered times).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.WebControls.Base.Calendar.Events
{
	public delegate void DayRenderEventHandler(object sender, DayRenderEventArgs e);

	public class DayRenderEventArgs : EventArgs
	{
		private TableCell cell;
		private CalendarDay day;

		public DayRenderEventArgs(TableCell cell, CalendarDay day)
		{
			this.cell = cell;
			this.day = day;
		}

		public TableCell Cell
		{
			get { return cell; }
		}

		public CalendarDay Day
		{
			get { return day; }
		}
	}
}

namespace Telerik.WebControls
{
	public class RadDate
	{
		private DateTime date;

		public RadDate(DateTime date)
		{
			this.date = date.Date;
		}

		public DateTime Date
		{
			get { return date; }
		}
	}

	public class RadDateCollection : IEnumerable
	{
		private List<RadDate> list = new List<RadDate>();

		public int Count
		{
			get { return list.Count; }
		}

		public RadDate this[int index]
		{
			get { return list[index]; }
		}

		public void Add(RadDate date)
		{
			if (!Contains(date.Date))
				list.Add(date);
		}

		public void Clear()
		{
			list.Clear();
		}

		internal bool Contains(DateTime date)
		{
			return list.Exists(d => d.Date == date.Date);
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		/// <summary>The dates as "yyyy-MM-dd,...", the form the hidden field holds.</summary>
		internal string Text
		{
			get { return string.Join(",", list.ConvertAll(d => d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).ToArray()); }
			set
			{
				list.Clear();
				foreach (string s in value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					Add(new RadDate(DateTime.ParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture)));
			}
		}
	}

	/// <summary>
	/// A month grid. Clicking a day toggles it in the selection; a week's row header and the view
	/// selector (top left) toggle the whole week or month. The arrows post back to change month.
	/// </summary>
	public class RadCalendar : Control, IPostBackDataHandler, IPostBackEventHandler
	{
		private RadDateCollection selectedDates = new RadDateCollection();

		public event Base.Calendar.Events.DayRenderEventHandler DayRender;

		public RadCalendar()
		{
			ShowRowHeaders = true;
		}

		/// <summary>
		/// Skin, SkinsPath and UseColumnHeadersAsSelectors are only stored and never read in this
		/// stub, so the grid gets no skin styling and no column-header selection, unlike the
		/// library's calendar, which applies its skins.
		/// </summary>
		public string Skin { get; set; }
		public string SkinsPath { get; set; }
		public bool ShowRowHeaders { get; set; }
		public string RowHeaderImage { get; set; }
		public string ViewSelectorImage { get; set; }
		public bool EnableViewSelector { get; set; }
		public bool UseColumnHeadersAsSelectors { get; set; }

		/// <summary>A date in the month shown.</summary>
		public DateTime FocusedDate
		{
			get { return ViewState["FocusedDate"] == null ? DateTime.Today : (DateTime)ViewState["FocusedDate"]; }
			set { ViewState["FocusedDate"] = value; }
		}

		public RadDateCollection SelectedDates
		{
			get { return selectedDates; }
		}

		protected override object SaveViewState()
		{
			return new Pair(base.SaveViewState(), selectedDates.Text);
		}

		protected override void LoadViewState(object savedState)
		{
			Pair p = (Pair)savedState;
			base.LoadViewState(p.First);
			selectedDates.Text = (string)p.Second;
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			if (postCollection[postDataKey] != null)
				selectedDates.Text = postCollection[postDataKey];
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		/// <summary>"-1" or "1": shows the month before or after.</summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			FocusedDate = FocusedDate.AddMonths(int.Parse(eventArgument, CultureInfo.InvariantCulture));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ClientScripts.Register(this);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			DateTime focus = FocusedDate;
			DateTime first = new DateTime(focus.Year, focus.Month, 1);
			DateTime day = first.AddDays(-(int)first.DayOfWeek);
			DateTimeFormatInfo dtf = CultureInfo.CurrentCulture.DateTimeFormat;
			int columns = 7 + (ShowRowHeaders ? 1 : 0);

			writer.Write("<table id=\"" + ClientID + "\" class=\"RadCalendar\"><tr><td colspan=\"" + columns + "\">");
			writer.Write("<a href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, "-1") + "\">&lt;</a> " + HttpUtility.HtmlEncode(focus.ToString("MMMM yyyy")));
			writer.Write(" <a href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, "1") + "\">&gt;</a>");
			writer.Write("<input type=\"hidden\" id=\"" + ClientID + "_sel\" name=\"" + UniqueID + "\" value=\"" + selectedDates.Text + "\" /></td></tr><tr>");
			if (ShowRowHeaders)
				writer.Write("<th>" + (EnableViewSelector ? "<a href=\"#\" onclick=\"return RadCalendarToggle('" + ClientID + "', document.getElementById('" + ClientID + "'));\">" + Image(ViewSelectorImage, "&raquo;") + "</a>" : "") + "</th>");
			for (int i = 0; i < 7; i++)
				writer.Write("<th>" + HttpUtility.HtmlEncode(dtf.GetShortestDayName((DayOfWeek)i)) + "</th>");
			writer.Write("</tr>");
			for (int week = 0; week < 6; week++)
			{
				writer.Write("<tr>");
				if (ShowRowHeaders)
					writer.Write("<th><a href=\"#\" onclick=\"return RadCalendarToggle('" + ClientID + "', this.parentNode.parentNode);\">" + Image(RowHeaderImage, "&rsaquo;") + "</a></th>");
				for (int i = 0; i < 7; i++, day = day.AddDays(1))
				{
					bool selected = selectedDates.Contains(day);
					TableCell cell = new TableCell();
					cell.Text = day.Day.ToString(CultureInfo.InvariantCulture);
					CalendarDay cd = new CalendarDay(day, i == 0 || i == 6, day == DateTime.Today, selected, day.Month != focus.Month, cell.Text);
					if (DayRender != null)
						DayRender(this, new Base.Calendar.Events.DayRenderEventArgs(cell, cd));
					if (selected)
						cell.CssClass = "rcSelected";
					cell.Attributes["data-date"] = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
					cell.Attributes["onclick"] = "RadCalendarToggle('" + ClientID + "', this);";
					cell.RenderControl(writer);
				}
				writer.Write("</tr>");
			}
			writer.Write("</table>");
		}

		private static string Image(string url, string text)
		{
			return string.IsNullOrEmpty(url) ? text : "<img src=\"" + HttpUtility.HtmlAttributeEncode(url) + "\" alt=\"\" />";
		}
	}

	/// <summary>A picker's popup button: an image with hover image and extra attributes.</summary>
	public class PopupButton
	{
		private AttributeCollection attributes = new AttributeCollection(new StateBag(true));

		public string ImageUrl { get; set; }
		public string HoverImageUrl { get; set; }

		public AttributeCollection Attributes
		{
			get { return attributes; }
		}

		internal void Render(HtmlTextWriter writer, string id)
		{
			if (string.IsNullOrEmpty(ImageUrl))
				return;
			writer.Write("<img id=\"" + id + "\" src=\"" + HttpUtility.HtmlAttributeEncode(ImageUrl) + "\" alt=\"\"");
			if (!string.IsNullOrEmpty(HoverImageUrl))
				writer.Write(" onmouseover=\"this.src='" + HttpUtility.HtmlAttributeEncode(HoverImageUrl) + "';\" onmouseout=\"this.src='" + HttpUtility.HtmlAttributeEncode(ImageUrl) + "';\"");
			foreach (string key in attributes.Keys)
				writer.Write(" " + key + "=\"" + HttpUtility.HtmlAttributeEncode(attributes[key]) + "\"");
			writer.Write(" />");
		}
	}

	public class RadDateInput
	{
		/// <summary>
		/// Skin and SkinsPath are kept but change nothing in this stub, whereas the library's date
		/// input applies the named skin.
		/// </summary>
		public string Skin { get; set; }
		public string SkinsPath { get; set; }
	}

	/// <summary>The times a time picker offers: StartTime to EndTime in steps of Interval.</summary>
	public class RadTimeView
	{
		public TimeSpan StartTime { get; set; }
		public TimeSpan EndTime { get; set; }
		public TimeSpan Interval { get; set; }
		/// <summary>
		/// Columns and Width are never read here: the offered times render as a plain datalist, not
		/// as the library's time view laid out in columns.
		/// </summary>
		public int Columns { get; set; }
		public Unit Width { get; set; }
	}

	/// <summary>
	/// The pickers: a browser date, time or date-time input inside a span with the control's
	/// ClientID, posting its value back into SelectedDate (null when empty).
	/// </summary>
	public abstract class RadPickerBase : Control, IPostBackDataHandler
	{
		private PopupButton datePopupButton = new PopupButton();
		private PopupButton timePopupButton = new PopupButton();
		private RadDateInput dateInput = new RadDateInput();
		private RadTimeView timeView = new RadTimeView();
		/// <summary>
		/// This calendar is never rendered or wired to the input; the stub leaves picking to the
		/// browser's own date control instead of the library's popup calendar.
		/// </summary>
		private RadCalendar calendar = new RadCalendar();

		protected RadPickerBase()
		{
			Enabled = true;
		}

		/// <summary>The input type and the value format it uses.</summary>
		protected abstract string InputType { get; }
		protected abstract string Format { get; }

		public DateTime MinDate { get; set; }
		public DateTime MaxDate { get; set; }
		public bool Enabled { get; set; }

		public DateTime? SelectedDate
		{
			get { return (DateTime?)ViewState["SelectedDate"]; }
			set { ViewState["SelectedDate"] = value; }
		}

		public PopupButton DatePopupButton
		{
			get { return datePopupButton; }
		}

		public PopupButton TimePopupButton
		{
			get { return timePopupButton; }
		}

		public RadDateInput DateInput
		{
			get { return dateInput; }
		}

		public RadTimeView TimeView
		{
			get { return timeView; }
		}

		public RadCalendar Calendar
		{
			get { return calendar; }
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string posted = postCollection[postDataKey];
			if (posted == null)
				return false;
			DateTime value;
			if (DateTime.TryParseExact(posted, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				SelectedDate = value;
			else
				SelectedDate = null;
			// Always returns false, so a new value never raises a change event, unlike the
			// library's pickers, which raise SelectedDateChanged.
			return false;
		}

		public void RaisePostDataChangedEvent()
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			string list = ClientID + "_times";
			// The value posts from a hidden field the browser input fills: partial postbacks send
			// text and hidden fields only.
			string value = SelectedDate.HasValue ? " value=\"" + SelectedDate.Value.ToString(Format, CultureInfo.InvariantCulture) + "\"" : "";
			writer.Write("<span id=\"" + ClientID + "\" class=\"RadPicker\"><input type=\"hidden\" name=\"" + UniqueID + "\"" + value + " /><input type=\"" + InputType + "\" id=\"" + ClientID + "_input\"" + value);
			writer.Write(" oninput=\"this.previousSibling.value = this.value\"");
			if (InputType != "time" && MinDate != DateTime.MinValue)
				writer.Write(" min=\"" + MinDate.ToString(Format, CultureInfo.InvariantCulture) + "\" max=\"" + MaxDate.ToString(Format, CultureInfo.InvariantCulture) + "\"");
			if (InputType != "date" && timeView.Interval > TimeSpan.Zero)
				writer.Write(" list=\"" + list + "\" step=\"" + (int)timeView.Interval.TotalSeconds + "\"");
			if (!Enabled)
				writer.Write(" disabled=\"disabled\"");
			writer.Write(" />");
			if (InputType != "date" && timeView.Interval > TimeSpan.Zero)
			{
				writer.Write("<datalist id=\"" + list + "\">");
				for (TimeSpan t = timeView.StartTime; t < timeView.EndTime && t.TotalHours < 24; t += timeView.Interval)
					writer.Write("<option value=\"" + new DateTime(t.Ticks).ToString("HH:mm", CultureInfo.InvariantCulture) + "\"></option>");
				writer.Write("</datalist>");
			}
			if (InputType != "time")
				datePopupButton.Render(writer, ClientID + "_dateButton");
			if (InputType != "date")
				timePopupButton.Render(writer, ClientID + "_timeButton");
			writer.Write("</span>");
		}
	}

	public class RadDatePicker : RadPickerBase
	{
		protected override string InputType
		{
			get { return "date"; }
		}

		protected override string Format
		{
			get { return "yyyy-MM-dd"; }
		}
	}

	/// <summary>Its SelectedDate is today at the time chosen.</summary>
	public class RadTimePicker : RadPickerBase
	{
		protected override string InputType
		{
			get { return "time"; }
		}

		protected override string Format
		{
			get { return "HH:mm"; }
		}
	}

	public class RadDateTimePicker : RadPickerBase
	{
		protected override string InputType
		{
			get { return "datetime-local"; }
		}

		protected override string Format
		{
			get { return "yyyy-MM-dd'T'HH:mm"; }
		}
	}
}
