/*
 * Plain holders for parsed DNS record data, where each class keeps one record type's fields as
 * public fields set by its constructor. MX records resolve their host's address on first request
 * and sort by preference. A and WKS records turn a packed 32-bit address into dotted text on
 * demand and cache it.
 */
namespace EvbeDex.DNS.DNSLib
{
	using System;
	using System.Net;

	public class MxRecord : System.IComparable
	{
		public string exchange = "";
		public int preference;
		private string ip = "";

		public MxRecord(string exchange, int preference)
		{
			this.exchange = exchange;
			this.preference = preference;
		}

		/// <summary>
		/// Resolved lazily: the first read looks up the exchange host and keeps its first address.
		/// If the lookup throws or finds none, the field stays empty and the next read tries again.
		/// The setter lets a caller supply the address and skip the lookup.
		/// </summary>
		public string IP
		{
			get
			{
				if(ip.Length == 0)
				{
					try
					{
						IPHostEntry entry = Dns.GetHostEntry(exchange);

						if(entry.AddressList.Length > 0)
							ip = entry.AddressList[0].ToString();
					}
					catch{}
				}

				return ip; 
			}
			set
			{
				ip = value;
			}
		}

		/// <summary>
		/// Lower preference sorts first, e.g. 10 against 20 gives -10. An argument that is not an
		/// MxRecord fails the cast.
		/// </summary>
		public int CompareTo(object obj)
		{
			MxRecord other = (MxRecord)obj;

			return preference - other.preference;
		}
	}

	public class CNameRecord
	{
		public string domainName = "";

		public CNameRecord(string domainName)
		{
			this.domainName = domainName;
		}
	}

	public class HInfoRecord
	{
		public string cpu = "";
		public string os = "";

		public HInfoRecord(string cpu, string os)
		{
			this.cpu = cpu;
			this.os = os;
		}
	}

	public class NsRecord
	{
		public string domainName = "";

		public NsRecord(string domainName)
		{
			this.domainName = domainName;
		}
	}
	
	public class PtrRecord
	{
		public string domainName = "";

		public PtrRecord(string domainName)
		{
			this.domainName = domainName;
		}
	}

	public class SoaRecord
	{
		public uint serial;
		public int refresh;
		public int retry;
		public int expire;
		public uint minimum;
		public string mName = "";
		public string rName = "";

		public SoaRecord(string mName, string rName, uint serial, int refresh, int retry, int expire, uint minimum)
		{
			this.mName = mName;
			this.rName = rName;
			this.serial = serial;
			this.refresh = refresh;
			this.retry = retry;
			this.expire = expire;
			this.minimum = minimum;
		}
	}

	public class TxtRecord
	{
		public string[] textArr;

		public TxtRecord(string[] textArr)
		{
			this.textArr = textArr;
		}
	}

	public class ARecord
	{
		private string ip = "";
		public int ipInt;

		public ARecord(int ipInt)
		{
			this.ipInt = ipInt;
		}

		public string Ip
		{
			get 
			{ 
				if(ip.Length == 0)
					ip =  ((byte)(ipInt >> 24)) + "." + 
						((byte)(ipInt >> 16)) + "." + 
						((byte)(ipInt >> 8)) + "." + 
						((byte)(ipInt));

				return ip;
			}
		}
	}

	public class WksRecord
	{
		public int ipInt;
		public int ipProtocol;
		public byte[] bitmap = new byte[0];
		private string ip = "";


		public WksRecord(int ipInt, int ipProtocol, byte[] bitmap)
		{
			this.ipInt = ipInt;
			this.ipProtocol = ipProtocol;
			this.bitmap = bitmap;
		}

		public string Ip
		{
			get 
			{ 
				if(ip.Length == 0)
					ip =  ((byte)(ipInt >> 24)) + "." + 
						((byte)(ipInt >> 16)) + "." + 
						((byte)(ipInt >> 8)) + "." + 
						((byte)(ipInt));

				return ip;
			}
		}
	}
}
