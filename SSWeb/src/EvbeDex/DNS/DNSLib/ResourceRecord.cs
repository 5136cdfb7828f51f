using System;

namespace EvbeDex.DNS.DNSLib
{
    /// <summary>
    /// A combination of a name, time to live and class. This is the header for a RR that is in the Answer, Name Server or Additional section
    /// of a DNS packet. It can also be used on its own for some methods
    /// </summary>
    /// <remarks>
    /// The Resource Header is coded as follows
    /// 
    /// 1  1  1  1  1  1
    /// 0  1  2  3  4  5  6  7  8  9  0  1  2  3  4  5
    /// +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    /// |                                               |
    /// /                                               /
    /// /                      NAME                     /
    /// |                                               |
    /// +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    /// |                      TYPE                     |
    /// +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    /// |                     CLASS                     |
    /// +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    /// |                      TTL                      |
    /// |                                               |
    /// +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    /// |                   RDLENGTH                    |
    /// +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    /// /                     RDATA                     /
    /// /                                               /
    /// +--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+--+
    /// 
    /// Name is a string starting with a one byte length indicator (2 upper bits must be 0) and ending with a 0 length terminator.
    /// 
    /// Type and Class are UInt16 (short) values that are in "network order" (think big-endian)
    /// 
    /// TTL is a UInt32 (int) in "network order" that is more complicated. If the most significant bit is 1, the TTL is negative
    /// (with some exceptions) and an absolute value should be used. For the most part, a negative TTL is invalid and should be ignored
    /// 
    /// The RDLENGTH is a UInt16 (short) in "network order"
    /// 
    /// The RDATA is the start of the RR data. The meaning, length and format of this data is unique to different
    /// RR types. For example an A RR data will contain an IP address in its 4 bytes.
    /// </remarks>
    public class ResourceRecord
    {
        /// <summary>
        /// String with domain name
        /// </summary>
        public string name = "";
        /// <summary>
        /// Not used for outgoing queries, but does tell the recipient how long the resulting information can be cached
        /// </summary>
        public int ttl;
        /// <summary>
        /// Used internally. This is where the RData starts in the packet
        /// </summary>
        public int rDataIndex;
        /// <summary>
        /// Used internally. This is how long the RData is.
        /// </summary>
        public int rDataLength;
        /// <summary>
        /// The query type (eg an A record for the IP address of a domain, or an MX record for a domain)
        /// </summary>
        public ResourceRecordType type = ResourceRecordType.A;
        /// <summary>
        /// The class of the query (eg the internet address class is the most common)
        /// </summary>
        public DnsClass classification = DnsClass.IN;

        /// <summary>
        /// Empty ResourceRecord constructor
        /// </summary>
        public ResourceRecord()
        {
        }

        /// <summary>
        /// When constructed, build it with the relevant data
        /// </summary>
        /// <param name="name">The name of the zone we are sending a query to</param>
        /// <param name="ttl">The Time to live for the desired result</param>
        /// <param name="type">The type of resource record to return</param>
        /// <param name="classification">The class of resource record to return</param>
        public ResourceRecord(string name, int ttl, ResourceRecordType type, DnsClass classification)
        {
            // The name is stored exactly as passed, with no length or label check. Passing null
            // replaces the empty-string default with null.
            this.name = name;
            // Any int is kept unchanged, including negative values, which the remarks above
            // describe as mostly invalid. Callers must filter those themselves if they matter.
            this.ttl = ttl;
            // No check ties type and classification together. A value cast into either enum
            // without a declared name is also accepted.
            this.type = type;
            // rDataIndex and rDataLength are not set here and stay 0. A record built this way
            // therefore points at no RDATA in any packet, and code reading the RDATA must not rely
            // on those two fields for it.
            this.classification = classification;
        }
    }
}
