using System; 


namespace EvbeDex.DNS.DNSLib
{
	/// <summary>
	/// This class handles DNS queries
	/// </summary>
	public class DnsQuery
	{
		#region Fields
		/// <summary>
		/// Query name
		/// </summary>
		public string name="";

		/// <summary>
		/// Query type
		/// </summary>
		public QueryType type=QueryType.A;

		/// <summary>
		/// DNS class
		/// </summary>
		public DnsClass _class=DnsClass.IN;

		#endregion 

		/// <summary>
		/// Construct a simple dns query
		/// </summary>
		public DnsQuery()
		{
		}

		/// <summary>
		/// Return a query as a series of bytes
		/// </summary>
		/// <param name="id">id number</param>
		/// <returns>bytes of the query</returns>
		public byte[] GetQueryBytes(int id)
		{
			//Split the name by "." so we can iterate through it
			string[] parts = name.Split('.');

			//Get Standard Dns Header Query
			DnsHeader header = new DnsHeader();
			// Both query builders ask for a header with one question, which matches the single
			// name, type and class written after it.
			byte[] headerBytes = DnsHeader.GetStandardQueryHeaderBytes(id,1);
			
			//Add it to our message
			byte[] byteMessage = new byte[512];

			//Copy into it
			byte[] partBytes;
			int position=0;
			headerBytes.CopyTo(byteMessage, position);
			position += headerBytes.Length;
			for (int i = 0; i < parts.Length; i++)
			{
				byteMessage[position++] = (byte)parts[i].Length;
				partBytes = System.Text.Encoding.ASCII.GetBytes(parts[i]);
				partBytes.CopyTo(byteMessage, position);
				position += partBytes.Length;
			}
			// The first zero ends the name; the next four bytes are the type and class as
			// big-endian 16-bit values, with the high byte always written as zero.
			byteMessage[position++] = 0;
			byteMessage[position++] = 0;
			byteMessage[position++] = (byte)type;
			byteMessage[position++] = 0;
			byteMessage[position++] = (byte)_class;

			// The whole 512-byte buffer is returned, not just the bytes written, so whatever is
			// left after the class is zero padding.
			return byteMessage;
		}

		/// <summary>
		/// Same layout as GetQueryBytes, but the type is always MX and the class always IN,
		/// whatever the name.
		/// </summary>
		public static byte[] GetMXQueryBytes(int id, string domainName)
		{
			//Split the name by "." so we can iterate through it
			string[] parts = domainName.Split('.');

			//Get Standard Dns Header Query
			byte[] headerBytes = DnsHeader.GetStandardQueryHeaderBytes(id,1);
			
			//Add it to our message
			byte[] byteMessage = new byte[512];

			//Copy into it
			byte[] partBytes;
			int position=0;
			headerBytes.CopyTo(byteMessage, position);
			position += headerBytes.Length;
			for (int i = 0; i < parts.Length; i++)
			{
				byteMessage[position++] = (byte)parts[i].Length;
				partBytes = System.Text.Encoding.ASCII.GetBytes(parts[i]);
				partBytes.CopyTo(byteMessage, position);
				position += partBytes.Length;
			}
			byteMessage[position++] = 0;
			byteMessage[position++] = 0;
			byteMessage[position++] = (byte)QueryType.MX;
			byteMessage[position++] = 0;
			byteMessage[position++] = (byte)DnsClass.IN;

			return byteMessage;
		}

	} //end class
} //end namespace
