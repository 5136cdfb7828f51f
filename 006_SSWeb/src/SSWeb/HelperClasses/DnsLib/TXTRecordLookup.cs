using EvbeDex.DNS.DNSLib;

namespace SSWeb.HelperClasses.DnsLib {
    /// <summary>
    /// Declares the lookup type only; it has no members.
    /// </summary>
    public class TXTRecordLookup {
    }
}
