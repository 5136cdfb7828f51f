// Stands in for EvbeDex.Licensing.DailyStats, the licensing library's sender of daily usage figures
// to the vendor activation service. This one calls no service: every send is refused.
namespace EvbeDex.Licensing
{
    /// <summary>
    /// Sends the daily usage figures of an installation.
    /// </summary>
    public class DailyStats
    {
        /// <summary>
        /// Refused, without a call; returns the refusal.
        /// </summary>
        public static string SendStatsData(string url, int serverCount, int siteCount, string licenseKey, string machineName, string version, string activationKey)
        {
            return "not sent";
        }
    }
}
