using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace SmarterStats.Config.Events
{
	/// <summary>
	/// Keeps every user's reminders in memory and stores them one file per user in RemindersFolder
	/// ("{UserName}.xml", root Reminders, one Reminder element each). Load reads the folder once;
	/// the changes are written for the users they touch when committed.
	/// </summary>
	public class EventReminderHandler
	{
		public static string RemindersFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace('/', '\\'), "App_Data\\Config\\Reminders");

		protected static object Locker = new object();
		protected static List<EventReminderEntity> Reminders = null;
		protected static string LoadedFolder = null;
		protected static List<string> ChangedUsers = new List<string>();

		protected EventReminderHandler()
		{
		}

		/// <summary>
		/// Reads the reminders of every user, unless they were already read from RemindersFolder.
		/// </summary>
		public static void Load()
		{
			lock (Locker)
			{
				if (Reminders != null && LoadedFolder == RemindersFolder)
					return;
				Reminders = new List<EventReminderEntity>();
				ChangedUsers.Clear();
				LoadedFolder = RemindersFolder;
				if (!Directory.Exists(RemindersFolder))
					return;
				foreach (string file in Directory.GetFiles(RemindersFolder, "*.xml"))
				{
					XmlDocument doc = new XmlDocument();
					doc.Load(file);
					foreach (XmlElement node in doc.DocumentElement.SelectNodes("Reminder"))
					{
						EventReminderEntity reminder = new EventReminderEntity();
						reminder.UserName = Path.GetFileNameWithoutExtension(file);
						reminder.GUID = node["Guid"].InnerText;
						reminder.Subject = node["Subject"].InnerText;
						reminder.BodyText = node["BodyText"].InnerText;
						reminder.TimeOccurredUTC = XmlConvert.ToDateTime(node["TimeOccurredUTC"].InnerText, XmlDateTimeSerializationMode.Utc);
						if (node["SnoozeTimeUTC"] != null)
							reminder.SnoozeTimeUTC = XmlConvert.ToDateTime(node["SnoozeTimeUTC"].InnerText, XmlDateTimeSerializationMode.Utc);
						Reminders.Add(reminder);
					}
				}
			}
		}

		/// <summary>
		/// The user's reminders (user names compared without regard to case), in the order they
		/// were added.
		/// </summary>
		public static List<EventReminderEntity> GetAll(string userName)
		{
			Load();
			lock (Locker)
			{
				return Reminders.FindAll(delegate(EventReminderEntity r) { return string.Compare(r.UserName, userName, true) == 0; });
			}
		}

		/// <summary>
		/// The reminder with this GUID, or null.
		/// </summary>
		public static EventReminderEntity Get(string guid)
		{
			Load();
			lock (Locker)
			{
				return Reminders.Find(delegate(EventReminderEntity r) { return r.GUID == guid; });
			}
		}

		public static void Delete(string guid, bool commitNow)
		{
			EventReminderEntity reminder = Get(guid);
			lock (Locker)
			{
				if (reminder != null)
				{
					Reminders.Remove(reminder);
					MarkChanged(reminder.UserName);
				}
				if (commitNow)
					Commit();
			}
		}

		public static void DeleteAll(string userName, bool commit)
		{
			foreach (EventReminderEntity reminder in GetAll(userName))
				Delete(reminder.GUID, false);
			if (commit)
				Commit();
		}

		/// <summary>
		/// Called by EventReminderEntity.Save: adds a reminder not yet kept and marks its user's
		/// file to be written.
		/// </summary>
		protected internal static void Save(EventReminderEntity reminder, bool commitNow)
		{
			Load();
			lock (Locker)
			{
				if (!Reminders.Contains(reminder))
				{
					Reminders.RemoveAll(delegate(EventReminderEntity r) { return r.GUID == reminder.GUID; });
					Reminders.Add(reminder);
				}
				MarkChanged(reminder.UserName);
				if (commitNow)
					Commit();
			}
		}

		/// <summary>
		/// Writes the file of each user whose reminders changed since the last commit.
		/// </summary>
		public static void Commit()
		{
			Load();
			lock (Locker)
			{
				Directory.CreateDirectory(RemindersFolder);
				foreach (string userName in ChangedUsers)
				{
					// Line breaks in the text are written as character references, so a body read
					// back keeps its "\r\n" (the popup turns them into <br />).
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Indent = true;
					settings.NewLineHandling = NewLineHandling.Entitize;
					XmlWriter writer = XmlWriter.Create(Path.Combine(RemindersFolder, userName + ".xml"), settings);
					try
					{
						writer.WriteStartDocument();
						writer.WriteStartElement("Reminders");
						foreach (EventReminderEntity reminder in GetAll(userName))
						{
							writer.WriteStartElement("Reminder");
							writer.WriteElementString("Guid", reminder.GUID);
							writer.WriteElementString("Subject", reminder.Subject);
							writer.WriteElementString("BodyText", reminder.BodyText);
							writer.WriteElementString("TimeOccurredUTC", XmlConvert.ToString(reminder.TimeOccurredUTC, XmlDateTimeSerializationMode.Utc));
							if (reminder.SnoozeTimeUTC.HasValue)
								writer.WriteElementString("SnoozeTimeUTC", XmlConvert.ToString(reminder.SnoozeTimeUTC.Value, XmlDateTimeSerializationMode.Utc));
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
						writer.WriteEndDocument();
					}
					finally
					{
						writer.Close();
					}
				}
				ChangedUsers.Clear();
			}
		}

		private static void MarkChanged(string userName)
		{
			foreach (string name in ChangedUsers)
			{
				if (string.Compare(name, userName, true) == 0)
					return;
			}
			ChangedUsers.Add(userName);
		}
	}
}
