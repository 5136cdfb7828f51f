using System;

namespace SmarterStats.Config.Events
{
	/// <summary>
	/// A reminder shown to a user in the alert popup until it is dismissed; a snooze hides it until
	/// SnoozeTimeUTC. EventReminderHandler keeps and stores it.
	/// </summary>
	public class EventReminderEntity
	{
		public string GUID = Guid.NewGuid().ToString("N");
		public string UserName = string.Empty;
		public string Subject = string.Empty;
		public string BodyText = string.Empty;
		public DateTime TimeOccurredUTC = DateTime.UtcNow;
		public DateTime? SnoozeTimeUTC = null;

		public EventReminderEntity()
		{
		}

		/// <summary>
		/// Adds the reminder to its user's list, or keeps the changes made to it, and writes the
		/// user's file.
		/// </summary>
		public void Save()
		{
			Save(true);
		}

		/// <summary>
		/// Like Save, but writes the file only when commitNow is true; otherwise the next
		/// EventReminderHandler.Commit writes it.
		/// </summary>
		public void Save(bool commitNow)
		{
			EventReminderHandler.Save(this, commitNow);
		}
	}
}
