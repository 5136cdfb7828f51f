using System.Net;

namespace EvbeDex.DNS.DNSLib
{
    /// <summary>
    /// Fixed 12-byte DNS message header: 16-bit id, two flag bytes, then four 16-bit section
    /// counts, all big-endian.
    /// </summary>
    public class DnsHeader
    {
        /// <summary>
        /// Masks for bytes 2 and 3; qrMask and raMask share 0x80 because they test different bytes.
        /// </summary>
        private const byte qrMask = 0x80,
                        opCodeMask = 0x78,
                        aaMask = 0x04,
                        tcMask = 0x02,
                        rdMask = 0x01,
                        raMask = 0x80,
                        zMask = 0x70,
                        rCodeMask = 0x0F;

        #region members
        public int id;
        public DnsOpCode opcode;
        public bool authoritativeAnswer;
        public bool truncation;//True if Datagram was truncated by more than 512 bytes during transmission
        public bool recursionDesired;
        public bool recursionAvailable;
        public DnsResponseCode responseCode;
        public int queryCount;
        public int answerCount;
        public int nameServerCount;
        public int addtlRecordsCount;

        public bool query = true;
        #endregion

        // Returns a byte array with the parameters that follow.
        // Other paramters are set to standard query values.
        public static byte[] GetStandardQueryHeaderBytes(int id, int qCount)
        {
            byte[] ret = new byte[12];

            // High byte first (network order); only the low 16 bits of id are kept, so 0x12345
            // writes 0x23, 0x45.
            ret[0] = (byte)(id >> 8);
            ret[1] = (byte)id;

            /*
				   query
				    |
				    |
			(1) 1    0000      0   0   0   0      0        000        0000
				|           | | | | |                                 |
				|           | | | | +-- Recursion desired             |            
				|           | | | +---- (reserved?)                   |
				|           | | +------ Truncated																 Response code						
				|           | +-------- Authoritative                   
				+-----------+---------+-- Operation Kind
				

			*/
            ret[2] = 0x01;//query indicator & recursion desired
            // Byte 3 carries RA, Z and RCODE, none of which a query sets.
            ret[3] = 0; //no codes

            // Question count as a big-endian short; for qCount 1 this gives 0x00, 0x01.
            ret[4] = (byte)(qCount >> 8);
            ret[5] = (byte)qCount; //short - QD count

            for (int i = 6; i < 12; i++)
                ret[i] = 0; //an,ns,ar are all shorts with value 0

            return ret;
        }

        /// <summary>
        /// Parses an instance of a Dns header from the given Dns header bytes.
        /// </summary>
        /// <param name="bytes">Dns header bytes.</param>
        public static DnsHeader Parse(byte[] bytes)
        {
            DnsHeader header = new DnsHeader();
            // Anything shorter than 12 bytes cannot hold a full header, so callers must handle a
            // null result.
            if (bytes.Length < 12)
            {
                return null; //even if NODATA or SERVFAIL, these headerstructures should be returned by the server.
            }

            int first = bytes[0];
            int second = bytes[1];
            // Rebuilds the big-endian short, so bytes 0x01 0x02 give 258.
            header.id = (first << 8) + second;
            header.query = ((bytes[2] & qrMask)==qrMask);
            try
            {
                // The opcode is masked but not shifted, so an opcode of 2 (bits 0x10) is cast as
                // 16.
                header.opcode = (DnsOpCode)(bytes[2] & opCodeMask);
            }
            catch
            {
            }
            header.authoritativeAnswer = ((bytes[2] & aaMask)==aaMask);
            header.truncation = ((bytes[2] & tcMask)==tcMask);
            header.recursionDesired = ((bytes[2] & rdMask)==rdMask);
            header.recursionAvailable = ((bytes[3] & raMask)==raMask);
            //Response codes RFC1035 4.1.1
            try
            {
                // The low four bits hold the response code, giving values 0 to 15.
                header.responseCode = (DnsResponseCode)(bytes[3] & rCodeMask);
            }
            catch
            {
            }
            // Each remaining pair is one big-endian section count, in the order questions,
            // answers, authority, additional.
            first = bytes[4];
            second = bytes[5];
            header.queryCount = (first << 8) + second;
            first = bytes[6];
            second = bytes[7];
            header.answerCount = (first << 8) + second;
            first = bytes[8];
            second = bytes[9];
            header.nameServerCount = (first << 8) + second;
            first = bytes[10];
            second = bytes[11];
            header.addtlRecordsCount = (first << 8) + second;

            return header;
        }
    }
}
