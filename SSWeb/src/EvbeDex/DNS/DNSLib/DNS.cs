/*
 * Numeric codes from the DNS message format for opcodes, classes, response codes, record types and
 * query types. The numbers are the protocol's wire values, so renumbering any member would change
 * what is sent or decoded. QueryType repeats every ResourceRecordType value and adds codes that
 * are valid only in questions.
 */
using System;

namespace EvbeDex.DNS.DNSLib
{
    //
    //  http://www.ietf.org/rfc/rfc1035.txt
    //
    public enum DnsOpCode
    {
        Query   = 0,
        IQuery  = 1,
        /// <summary>
        /// RFC 1035 defines only these three opcodes, and values 3 to 15 are reserved.
        /// </summary>
        Status  = 2
    }

    public enum DnsClass
    {
        IN      = 1,    // Internet
        CS      = 2,    // Obsolete
        /// <summary>
        /// In RFC 1035, CH is the Chaos class and HS is Hesiod.
        /// </summary>
        CH      = 3,    
        HS      = 4
    }

    public enum DnsResponseCode
    {
        NoError         = 0,
        FormatError     = 1,
        ServerFailure   = 2,
        NameError       = 3,
        NotImplemented  = 4,
        /// <summary>
        /// RFC 1035 reserves codes 6 to 15, and none of them has a member here.
        /// </summary>
        Refused         = 5
    }

    /// <summary>
    /// http://en.wikipedia.org/wiki/List_of_DNS_record_types
    /// http://www.iana.org/assignments/dns-parameters/dns-parameters.xml
    /// </summary>
    public enum ResourceRecordType
    {
        A               = 1,
        NS              = 2,
        MD              = 3,
        MF              = 4,
        CName           = 5,
        SOA             = 6,
        MB              = 7,
        MG              = 8,
        MR              = 9,
        NULL            = 10,
        WKS             = 11,
        PTR             = 12,
        HINFO           = 13,
        MINFO           = 14,
        MX              = 15,
        TXT             = 16
    }

    /// <summary>
    /// http://en.wikipedia.org/wiki/List_of_DNS_record_types
    /// http://www.iana.org/assignments/dns-parameters/dns-parameters.xml
    /// </summary>
    public enum QueryType
    {
        A               = 1,
        NS              = 2,
        MD              = 3,
        MF              = 4,
        CName           = 5,
        SOA             = 6,
        MB              = 7,
        MG              = 8,
        MR              = 9,
        NULL            = 10,
        WKS             = 11,
        PTR             = 12,
        HINFO           = 13,
        MINFO           = 14,
        MX              = 15,
        TXT             = 16,
        /// <summary>
        /// AXFR asks for a whole zone, MAILB and MAILA ask for mailbox or mail-agent records, and
        /// ALL (written * in RFC 1035) asks for every record type.
        /// </summary>
        AXFR            = 252,
        MAILB           = 253,
        MAILA           = 254,
        ALL             = 255
    }
}
