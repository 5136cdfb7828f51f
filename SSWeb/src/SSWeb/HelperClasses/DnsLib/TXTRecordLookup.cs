using EvbeDex.DNS.DNSLib;

namespace SSWeb.HelperClasses.DnsLib {
    /// <summary>
    /// Looks up TXT records through the DNS library, asking the server that DnsLookup names.
    /// </summary>
    public class TXTRecordLookup {
        /// <summary>
        /// Returns the text of each TXT record of the name, its strings joined.
        /// </summary>
        public static string[] GetTxtRecords(string name) {
            TxtRecord[] records = new DnsLookup().QueryDnsServer(name, QueryType.TXT).GetTxtRecords();
            string[] texts = new string[records.Length];
            for (int i = 0; i < records.Length; i++)
                texts[i] = string.Join("", records[i].textArr);
            return texts;
        }
    }
}
