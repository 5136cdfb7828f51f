// Stands in for EvbeDex.Licensing.GetData, the licensing library's fetch of reminders from the vendor
// activation service. This one calls no service: every fetch is refused.
namespace EvbeDex.Licensing
{
    /// <summary>
    /// Fetches the reminders the vendor publishes for a licence.
    /// </summary>
    public class GetData
    {
        /// <summary>
        /// Refused, without a call: not successful, no reminders.
        /// </summary>
        public static StatsData GetStatsData(string url, string key, string machineName, string version)
        {
            return new StatsData();
        }
    }

    /// <summary>
    /// The reply of GetStatsData.
    /// </summary>
    public class StatsData
    {
        public bool IsSuccessful;
        public Reminder[] Reminders = new Reminder[0];
    }

    /// <summary>
    /// A reminder published by the vendor.
    /// </summary>
    public class Reminder
    {
        public int ReminderID;
        public string subject = "";
        public string body = "";
    }
}
