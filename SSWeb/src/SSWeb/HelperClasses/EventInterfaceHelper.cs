using System;

using EvbeDex.Web;
using SmarterStats.Config;
using SmarterStats.Config.Events;

namespace SmarterStats.Data.Events
{
	/// <summary>
	/// Adds reminders to a user's list and builds the script that opens the reminders popup when one
	/// is due. The reminders are kept by SmarterStats.Config.Events.EventReminderHandler.
	/// </summary>
	public static class EventInterfaceHelper
	{
		/// <summary>
		/// Adds a reminder for the user; it is written at once unless deferCommit is set, in which
		/// case the next EventReminderHandler.Commit writes it.
		/// </summary>
		public static void AddManualReminder(string subject, string body, string userName, bool deferCommit)
		{
			EventReminderEntity reminder = new EventReminderEntity();
			reminder.Subject = subject;
			reminder.BodyText = body;
			reminder.UserName = userName;
			reminder.Save(!deferCommit);
		}

		/// <summary>
		/// The script that opens Alerts/frmAlertPopup.aspx when the user has a reminder that is not
		/// snoozed (or whose snooze has passed) and the popups are on; otherwise "".
		/// </summary>
		public static string GetAutoRemindersScript(string userName)
		{
			if (!AppConfigFile.Settings.ShowAutoReminderPopups)
				return "";
			foreach (EventReminderEntity reminder in EventReminderHandler.GetAll(userName))
			{
				if (!reminder.SnoozeTimeUTC.HasValue || reminder.SnoozeTimeUTC.Value <= DateTime.UtcNow)
					return string.Format("window.open('{0}Alerts/frmAlertPopup.aspx', 'Reminders', 'width=600,height=450,resizable=yes,scrollbars=yes');", WebPath.VirtualAppPath);
			}
			return "";
		}
	}
}
