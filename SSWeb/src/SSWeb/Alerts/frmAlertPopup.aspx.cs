/*
 * Shows the signed-in user's event reminders in a popup grid and lets the user read, snooze or
 * dismiss them. Each handler that changes data calls EventReminderHandler and then GenerateGrids,
 * which rebuilds the whole grid, so the grid matches the store after each action. The grid is
 * filled only for users whose security level contains "admin". The chosen sort order is kept in
 * session state, so it survives timer refreshes and later popups. The snooze dropdown and
 * SnoozeList are matched by position.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Drawing;
using SmarterStats.Config;
using SmarterStats.Config.Events;
using EvbeDex.HyperControls;
using EvbeDex.Common;
using EvbeDex.Web;
using EvbeDex.Web.Controls;
using SSWeb.HelperClasses;
using System.Xml.Serialization;
using Telerik.WebControls;
using EvbeDex.MasterPages.V5;
using EvbeDex.Licensing;
using EvbeDex.Ftp;
using System.Net.Mail;
using EvbeDex.Web.WebServices;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace SSWeb.Alerts
{
    public class frmAlertPopup : CustomPage
    {

        #region Designer Elements

        protected ButtonBarIcon btnSnooze;
        protected System.Web.UI.WebControls.DropDownList ddSnooze;
        protected GlobalizedCheckbox chkShowSnooze;
        protected ButtonBarIcon btnClose;
        protected ButtonBarIcon btnDismiss;
        protected ButtonBarIcon btnDismissAll;
        #region Internal AJAX
        protected System.Web.UI.UpdatePanel UpdatePanel4;
        #endregion
        protected Telerik.WebControls.RadTabStrip TabStrip;
        protected Tab tabSystem;
        protected EvbeDex.Web.Controls.HyperContextMenu HyperContextMenuUser;
        protected EvbeDex.Web.Controls.HyperContextMenu HyperContextMenuDomain;
        protected EvbeDex.Web.Controls.HyperContextMenu HyperContextMenuSystem;
        protected System.Web.UI.Timer tmrRefresh;

        protected Telerik.WebControls.RadMultiPage MP1;
        protected Telerik.WebControls.PageView SystemTab;

        protected System.Web.UI.UpdatePanel Up3;
        protected EvbeDex.HyperControls.HyperGrid HyperGridSystem;
        protected System.Web.UI.UpdatePanel UpdatePanel3;


        protected System.Web.UI.WebControls.Label lblInfoSystem;
        protected System.Web.UI.WebControls.LinkButton lnkItemSelectedSystem;

        #endregion

        #region Properties
        private bool systemLevel
        {
            get { return TabStrip.SelectedTab.PageViewID == "SystemTab"; }
        }

        /// <summary>
        /// The skin path.  Used in JS functions
        /// </summary>
        public String SkinPath
        {
            // Virtual skin folder for the current theme, ending in a slash, so callers can append
            // paths such as "Sounds/NewReminder.wav" directly.
            get { return WebPath.VirtualSkinPath + Page.Theme + "/"; }
        }
        #endregion

        protected override void OnInit(EventArgs e)
        {
            // Visitors without a signed-in user are sent to the application's Default.aspx before
            // any event handler is wired.
            if (Global.CurrentUser == null)
                Response.Redirect(WebPath.VirtualAppPath + "Default.aspx");
                        
            // Handlers are attached in OnInit so they exist before ASP.NET raises the postback
            // events for these controls.
            btnDismiss.Click += new EventHandler(btnDismiss_Click);
            btnDismissAll.Click += new EventHandler(btnDismissAll_Click);
            btnSnooze.Click += new EventHandler(btnSnooze_Click);

            HyperGridSystem.SortChanged += new HyperGrid.SortChangedEventHandler(HyperGrid1_SortChanged);

            lnkItemSelectedSystem.Click += new EventHandler(lnkItemSelectedSystem_Click);

            tmrRefresh.Tick += new EventHandler<EventArgs>(tmrRefresh_Tick);

            chkShowSnooze.CheckedChanged += new EventHandler(chkShowSnooze_CheckedChanged);

            base.OnInit(e);
        }

        /// <summary>
        /// Toggling the checkbox rebuilds the grid, which then adds or drops snoozed reminders and
        /// the Snoozed column.
        /// </summary>
        void chkShowSnooze_CheckedChanged(object sender, EventArgs e)
        {
            GenerateGrids();
        }

        /// <summary>
        /// Each timer tick rebuilds the grid, so new reminders and expired snoozes appear without a
        /// manual reload.
        /// </summary>
        void tmrRefresh_Tick(object sender, EventArgs e)
        {
            GenerateGrids();
        }


        /// <summary>
        /// Shows the first checked reminder in the preview label: the subject in bold, then the
        /// HTML-encoded body with each CRLF turned into a &lt;br /&gt; tag. With no checked row it
        /// only rebuilds the grid and leaves the label empty. The user's reminders are searched by
        /// GUID, and if none matches, the label stays empty and the grid is not rebuilt.
        /// </summary>
        void lnkItemSelectedSystem_Click(object sender, EventArgs e)
        {
            lblInfoSystem.Text = "";
            if (HyperGridSystem.CheckedRows.Count == 0)
            {
                GenerateGrids();
                return;
            }

            string id = HyperGridSystem.CheckedRows[0];

            List<EventReminderEntity> list = EventReminderHandler.GetAll(Global.CurrentUser.UserName);
            foreach (EventReminderEntity reminder in list)
            {
                if (reminder.GUID == id)
                {
                    lblInfoSystem.Text = "<b>" + HttpUtility.HtmlEncode(reminder.Subject) + "</b><br /><br />" + HttpUtility.HtmlEncode(reminder.BodyText).Replace("\r\n", "<br />");

                    // This path saves through the parameterless Save() and has no separate Commit
                    // call, unlike the snooze and dismiss handlers.
                    reminder.Save();
                    GenerateGrids();
                    break;
                }
            }
        }


        private HyperGrid GetHyperGrid()
        {
            return HyperGridSystem;
        }

        /// <summary>
        /// Deletes every checked reminder with Delete(id, false), then calls Commit once after the
        /// loop. With no checked rows, only the Commit and the rebuild run.
        /// </summary>
        void btnDismiss_Click(object sender, EventArgs e)
        {
            foreach (string id in GetHyperGrid().CheckedRows)
                EventReminderHandler.Delete(id, false);

            EventReminderHandler.Commit();

            GenerateGrids();
        }

        /// <summary>
        /// Twelve snooze spans, from 15 minutes to 3 days, in the same order as the labels built in
        /// SetupSnoozeList. btnSnooze_Click picks an entry by the dropdown's SelectedIndex, so
        /// adding or reordering a span here needs the matching label there.
        /// </summary>
        private TimeSpan[] SnoozeList = new TimeSpan[] { new TimeSpan(0, 15, 0), new TimeSpan(0, 30, 0), 
                new TimeSpan(1, 0, 0), new TimeSpan(2, 0, 0), new TimeSpan(3, 0, 0), new TimeSpan(4, 0, 0), new TimeSpan(5, 0, 0),
                new TimeSpan(6, 0, 0), new TimeSpan(12, 0, 0), new TimeSpan(24, 0, 0), new TimeSpan(2, 0, 0, 0), new TimeSpan(3, 0, 0, 0) };

        /// <summary>
        /// Removes every reminder of the current user and rebuilds the grid. It then registers a
        /// startup script that calls the page's ClosePopup function.
        /// </summary>
        void btnDismissAll_Click(object sender, EventArgs e)
        {
            EventReminderHandler.DeleteAll(Global.CurrentUser.UserName, true);
            GenerateGrids();
            ScriptManager.RegisterStartupScript(Page, GetType(), "closeme", "ClosePopup();", true);
        }
        void btnSnooze_Click(object sender, EventArgs e)
        {
            // Example: with the third item selected (index 2) the span is 1 hour, so each checked
            // reminder gets SnoozeTimeUTC set to the current UTC time plus one hour. GUIDs that no
            // longer resolve to a reminder are skipped.
            TimeSpan dt = SnoozeList[ddSnooze.SelectedIndex];
            List<String> list = GetHyperGrid().CheckedRows;
            foreach (string guid in list)
            {
                EventReminderEntity reminder = EventReminderHandler.Get(guid);
                if (reminder != null)
                {
                    reminder.SnoozeTimeUTC = DateTime.UtcNow.Add(dt);
                    // Each reminder is saved with Save(false), and a single Commit follows the
                    // loop.
                    reminder.Save(false);
                }
            }
            EventReminderHandler.Commit();
            GenerateGrids();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // On the first request, the first visible tab and its page view are selected by the
            // same index, keeping the strip and the multipage in step. Page_Load's GenerateGrids
            // has already made the system tab visible for admins. If no tab is visible, the
            // selection is left alone.
            if (!IsPostBack)
            {
                for (int x = 0; x < TabStrip.Tabs.Count; x++)
                {
                    if (TabStrip.Tabs[x].Visible)
                    {
                        TabStrip.SelectedIndex = x;
                        MP1.SelectedIndex = x;
                        break;
                    }
                }
            }

            base.OnPreRender(e);
        }

        private void HyperGrid1_SortChanged(object sender, HyperGrid.SortChangedEventArgs args)
        {
            // Save our new sort for next time
            SortString = args.SortString;
            GenerateGrids();
        }
        /// <summary>
        /// Builds the localized dropdown labels for SnoozeList, using the singular hour format for
        /// 1 and plural formats for the rest. Each item's value is the span in whole minutes; for
        /// example, 2 days gives "2880". The labels array must keep the same length and order as
        /// SnoozeList, or the loop indexes past it.
        /// </summary>
        private void SetupSnoozeList()
        {
            string HourFormatString = GlobalString("@HourFormatString");
            string HoursFormatString = GlobalString("@HoursFormatString");
            string MinuteFormatString = GlobalString("@MinuteFormatString");
            string MinutesFormatString = GlobalString("@MinutesFormatString");
            string DaysFormatString = GlobalString("@DaysFormatString");

            String[] postValuesNames = new String[] { 
            String.Format(MinutesFormatString, 15),
            String.Format(MinutesFormatString, 30),
            String.Format(HourFormatString, 1),
            String.Format(HoursFormatString, 2),
            String.Format(HoursFormatString, 3),
            String.Format(HoursFormatString, 4),
            String.Format(HoursFormatString, 5),
            String.Format(HoursFormatString, 6),
            String.Format(HoursFormatString, 12),
            String.Format(HoursFormatString, 24),
            String.Format(DaysFormatString, 2),
            String.Format(DaysFormatString, 3),
            };

            ddSnooze.Items.Clear();
            for (int x = 0; x < SnoozeList.Length; x++)
            {
                ddSnooze.Items.Add(new ListItem(postValuesNames[x], ((int)SnoozeList[x].TotalMinutes).ToString()));
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            HyperContextMenuSystem.CreateMenu(HyperGridSystem, null, btnDismiss);

            PopupStyle = CustomPage.PopupType.None;
            if (Master is InnerPopup)
            {
                // Hack to remove padding in child user control
                (Master as InnerPopup).HidePadding = true;
                (Master as InnerPopup).SetBlueButtonBar();
            }

            if (!IsPostBack)
            {
                // A query string of auto=true plays the new-reminder sound from the current skin,
                // once, on the first request.
                if (Request.QueryString["auto"] == "true")
                    ScriptManager.RegisterStartupScript(Page, GetType(), "playSound", "PlaySound('" + SkinPath + "Sounds/NewReminder.wav');", true);
                
                // Tabs, the snooze list and the grid are set up only on the first request. The
                // grid must be bound before rowIds is read below.
                RadHelper.Setup(TabStrip, MP1, Page);
                SetupSnoozeList();
                GenerateGrids();

                // After binding, the reminder in the first grid row is previewed with the same
                // markup as lnkItemSelectedSystem_Click. With no rows, the label is left
                // unchanged.
                if(HyperGridSystem.rowIds.Count > 0)
                {
                    string id = HyperGridSystem.rowIds[0];
                    List<EventReminderEntity> list = EventReminderHandler.GetAll(Global.CurrentUser.UserName);
                    foreach (EventReminderEntity reminder in list)
                    {
                        if (reminder.GUID == id)
                        {
                            lblInfoSystem.Text = "<b>" + HttpUtility.HtmlEncode(reminder.Subject) + "</b><br /><br />" + HttpUtility.HtmlEncode(reminder.BodyText).Replace("\r\n", "<br />");
                            break;
                        }
                    }
                }
            }
        }

        private void GenerateGrids()
        {
            // Only users whose security level contains "admin" get the grid built. For anyone else
            // nothing is bound, and the counts, the title and the header script are not updated.
            if (Global.CurrentUser != null && Global.CurrentUser.SecurityLevel.ContainsInvariant("admin"))
                GenerateGridSystem();
        }

        #region Properties
        private string SortString
        {
            // Sort expression kept in session across requests. It defaults to "Time desc" (newest
            // first) until the user sorts a column.
            get { return Session["LastAlertPopupSortString"] == null ? "Time desc" : (string)Session["LastAlertPopupSortString"]; }
            set { Session["LastAlertPopupSortString"] = value; }
        }
        #endregion

        #region DataTable Setup
        /// <summary>
        /// All columns are text except Time, which is typed DateTime. Sorting the view on Time
        /// therefore orders rows chronologically rather than by the formatted Occured string.
        /// </summary>
        private DataTable MakeDataTable()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Guid");
            dt.Columns.Add("Subject");
            dt.Columns.Add("Text");
            dt.Columns.Add("Occured");
            dt.Columns.Add("Time", typeof(DateTime));
            dt.Columns.Add("Image");
            dt.Columns.Add("Snoozed");

            return dt;
        }

        /// <summary>
        /// Clears and re-adds the columns on every call, so each GenerateGrids keeps the column set
        /// in line with the show-snoozed checkbox.
        /// </summary>
        private void SetupGrid(HyperGrid HyperGrid1)
        {
            HyperGridSystem.UseAutoFocus = false;

            HyperGrid1.SortString = SortString;
            HyperGrid1.SortDownImg = SkinImages + "Misc/down.gif";
            HyperGrid1.SortUpImg = SkinImages + "Misc/up.gif";
            HyperGrid1.Columns.Clear();
            HyperGrid1.Columns.Add(new HGCheckBoxColumn("Guid"));
            HyperGrid1.AddColumn(new HGImageColumn("Image", SkinImages + "16x16/{0}")).CssClass = "SmallImage";
            HyperGrid1.AddColumn(new HGDataColumn("Subject", GlobalString("@Subject"))).EnableSorting("Subject asc", "Subject desc");
            // The Date column displays the Occured text but sorts on the DateTime Time column.
            HyperGrid1.AddColumn(new HGDataColumn("Occured", GlobalString("@Date"))).EnableSorting("Time asc", "Time desc", "Time desc");
            HyperGrid1.Columns[HyperGrid1.Columns.Count - 1].HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign.Center;

            if (chkShowSnooze.Checked)
                HyperGrid1.AddColumn(new HGDataColumn("Snoozed", GlobalString("@SnoozedUntil")));

            HyperGrid1.PreviewUrlColumn = HyperGrid1.AddColumn(new HGUrlColumn("Guid", "{0}"));
        }
        #endregion

        #region Generation Functions

        /// <summary>
        /// Turns one reminder into a grid row. The occurred time, and any future snooze time, are
        /// converted to local time and shown relative to usersNow. The same calendar day shows only
        /// the short time; within seven days either side shows the abbreviated weekday and the
        /// short time; anything else shows the short date. Example: with usersNow on a Wednesday, a
        /// reminder from the Monday before shows its weekday and time, while one from three weeks
        /// earlier shows only the date.
        /// </summary>
        DataRow GenerateRow(DataTable dt, EventReminderEntity reminder, DateTime usersNow)
        {
            DataRow dr = dt.NewRow();
            dr["Guid"] = reminder.GUID;
            dr["Subject"] = reminder.Subject;
            dr["Text"] = reminder.BodyText;
            dr["Time"] = reminder.TimeOccurredUTC;

            dr["Image"] = "Complete.gif";
            dr["Snoozed"] = "";

            // A snooze still in the future gives the waiting icon and fills Snoozed. A past or
            // absent snooze keeps the complete icon and an empty Snoozed cell, since a null
            // comparison is false.
            if (reminder.SnoozeTimeUTC > DateTime.UtcNow)
            {
                dr["Image"] = "WaitingStatus.gif";
                DateTime snooze = reminder.SnoozeTimeUTC.Value.ToLocalTime();

                if (snooze.Date == usersNow.Date)
                    dr["Snoozed"] = snooze.ToString("t");
                else if ((snooze.Date < usersNow.Date && snooze.Date > usersNow.AddDays(-7)) || (snooze.Date > usersNow.Date && snooze.Date < usersNow.AddDays(7)))
                    dr["Snoozed"] = snooze.ToString("ddd") + ", " + snooze.ToString("t");
                else
                    dr["Snoozed"] = snooze.ToString("d");
            }

            DateTime occured = reminder.TimeOccurredUTC.ToLocalTime();

            if (occured.Date == usersNow.Date)
                dr["Occured"] = occured.ToString("t");
            else if ((occured.Date < usersNow.Date && occured.Date > usersNow.AddDays(-7)) || (occured.Date > usersNow.Date && occured.Date < usersNow.AddDays(7)))
                dr["Occured"] = occured.ToString("ddd") + ", " + occured.ToString("t");
            else
                dr["Occured"] = occured.ToString("d");
            
            return dr;
        }


        /// <summary>
        /// Walks every reminder of the current user and counts all of them in originalUserCount. A
        /// row is added only when the reminder has no snooze, its snooze has passed, or
        /// show-snoozed is checked. The tab caption and page title use the shown count. The header
        /// link in the opener window gets the total count, or no number when the user has none.
        /// Rows are sorted through DefaultView with the saved SortString before binding.
        /// </summary>
        private void GenerateGridSystem()
        {
            int originalUserCount = 0;
            SystemTab.Visible = true;
            tabSystem.Visible = true;

            DataTable dtSystem = MakeDataTable();

            SetupGrid(HyperGridSystem);
            HyperGridSystem.PreviewPaneCallback = "ItemSelectedSystem";


            // Server local time, which matches the ToLocalTime conversions that GenerateRow
            // compares against it.
            DateTime usersNow = DateTime.Now;

            List<EventReminderEntity> systemReminders = EventReminderHandler.GetAll(Global.CurrentUser.UserName);
            foreach (EventReminderEntity reminder in systemReminders)
            {
                originalUserCount++;
                if (!reminder.SnoozeTimeUTC.HasValue || DateTime.UtcNow > reminder.SnoozeTimeUTC || chkShowSnooze.Checked)
                    dtSystem.Rows.Add(GenerateRow(dtSystem, reminder, usersNow));
            }


            int count = dtSystem.Rows.Count;
            tabSystem.Text = GlobalString("@System") + " (" + count + ")";
            Title = GlobalString("@Reminders") + " (" + count + ")";


            string remindersText = EvbeDex.Common.ResourceManager.GetGlobalResourceString("@Reminders");
            if ( originalUserCount > 0 )
                remindersText += " (" + originalUserCount + ")";

            // update the Header link to show the new count (needs to refresh as it uses the master page)
            ScriptManager.RegisterStartupScript(Page, GetType(), "remindersText", "if (window.opener) { var el = window.opener.parent.document.getElementById('HeaderAlertsLink'); if (el) el.innerHTML = '" + remindersText + "'; }", true);

            dtSystem.DefaultView.Sort = SortString;
            HyperGridSystem.DataSource = dtSystem;
            HyperGridSystem.DataBind();
        }


        public int LastSystemCount
        {
            get { object o = Session["AlertPopupLastSystemCount"]; return o != null ? (int)o : 0; }
            set { Session["AlertPopupLastSystemCount"] = value; }
        }
        #endregion

    }
}
