/*
 * Saves reminders for two users, snoozes one and commits. It then switches to another spelling of
 * the folder to force a reread, and checks that reminders come back per user with their order,
 * multi-line body and snooze time. Finally it deletes one reminder and all of the other user's,
 * and checks what is left.
 */
using System;
using System.IO;
using System.Linq;
using SmarterStats.Config.Events;
using Xunit;

namespace Tests.Config
{
	public class EventReminderTests : IDisposable
	{
		readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// The handler's folder is static state; Dispose removes it only if a save created it.
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
		}

		[Fact]
		public void RemindersAreKeptPerUserSnoozedAndDismissed()
		{
			EventReminderHandler.RemindersFolder = folder;
			new EventReminderEntity { UserName = "admin", Subject = "Licence", BodyText = "Line 1\r\nLine 2" }.Save();
			new EventReminderEntity { UserName = "admin", Subject = "Update" }.Save();
			new EventReminderEntity { UserName = "jo", Subject = "Other" }.Save();
			// Index 1 is the second reminder saved for admin, the Update one, as the later subject
			// check confirms.
			EventReminderEntity snoozed = EventReminderHandler.GetAll("admin")[1];
			snoozed.SnoozeTimeUTC = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
			snoozed.Save(false);
			EventReminderHandler.Commit();

			// Another spelling of the folder makes the handler read it again, as after a restart.
			EventReminderHandler.RemindersFolder = folder + "/";
			// User names match regardless of case: "Admin" finds the reminders saved for "admin".
			Assert.Equal(new[] { "Licence", "Update" }, EventReminderHandler.GetAll("Admin").Select(r => r.Subject));
			Assert.Equal("Line 1\r\nLine 2", EventReminderHandler.GetAll("admin")[0].BodyText);
			Assert.Equal(snoozed.SnoozeTimeUTC, EventReminderHandler.Get(snoozed.GUID).SnoozeTimeUTC);

			EventReminderHandler.Delete(snoozed.GUID, true);
			EventReminderHandler.DeleteAll("jo", true);
			EventReminderHandler.RemindersFolder = folder;
			Assert.Equal("Licence", Assert.Single(EventReminderHandler.GetAll("admin")).Subject);
			Assert.Empty(EventReminderHandler.GetAll("jo"));
		}
	}
}
