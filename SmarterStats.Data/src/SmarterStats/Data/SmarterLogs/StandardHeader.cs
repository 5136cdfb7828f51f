/*
 * Defines the header at the start of each day entry: a length-prefixed type string, an int32
 * version, start and end as Windows file times, an int32 data offset and 32 reserved bytes. Write
 * and Read mirror each other. Write clamps unset dates, and Read maps them back to
 * DateTime.MinValue.
 */
using System;
using System.IO;
using SStatSvc.Utility;

namespace SmarterStats.Data.SmarterLogs
{
	public class StandardHeader
	{
		public string FileType;
		public int Version;
		public DateTime DateStart;
		public DateTime DateEnd;
		public int DataOffset;
		/// <summary>
		/// Counts the bytes Write emits, assuming a one-byte string prefix; "abc" gives 3 + 1 + 4 +
		/// 8 + 8 + 4 + 32 = 60. FileType must be set first.
		/// </summary>
		public int Length{ get{return(this.FileType.Length + 1 + 4 + 8 + 8 + 4 + 32);} }
		public byte[] ReservedData = new byte[32];
		/// <summary>
		/// ToFileTime cannot represent dates before 1601 UTC, so earlier values are clamped to this,
		/// or to the local time of file time zero if that is later, on write.
		/// </summary>
		DateTime DateAbsMin = new DateTime(1601, 1, 1);
		
		public StandardHeader(): base()
		{
			this.Clear();
		}

		public StandardHeader(string FileTypeIn, int VersionIn)
		{
			this.Clear();
			this.FileType = FileTypeIn;
			this.Version = VersionIn;
		}

		public StandardHeader(string FileTypeIn, int VersionIn, DateTime DateStartIn): base()
		{
			this.Clear();
			this.FileType = FileTypeIn;
			this.Version = VersionIn;
			this.DateStart = DateStartIn;
			// The end defaults to the last millisecond of the start day.
			this.DateEnd = new DateTime(this.DateStart.Year, this.DateStart.Month, this.DateStart.Day, 23, 59, 59, 999);
		}

		public StandardHeader(string FileTypeIn, int VersionIn, DateTime DateStartIn, DateTime DateEndIn): base()
		{
			this.Clear();
			this.FileType = FileTypeIn;
			this.Version = VersionIn;
			this.DateStart = DateStartIn;
			this.DateEnd = DateEndIn;
		}
		
		/// <summary>
		/// Leaves FileType and Version unchanged.
		/// </summary>
		public void Clear()
		{
			Array.Clear(this.ReservedData, 0, 32);
			this.DateStart = DateTime.MinValue;
			this.DateEnd = DateTime.MinValue;
		}

		public void Write(BinaryWriter writer)
		{
			// Clamps this instance's own dates, so after Write they no longer hold MinValue.
			DateTime writeMin = DateTime.FromFileTime(0) > this.DateAbsMin ? DateTime.FromFileTime(0) : this.DateAbsMin;
			if (this.DateStart < writeMin) this.DateStart = writeMin;
			if (this.DateEnd < writeMin) this.DateEnd = writeMin;

			writer.Write(this.FileType);
			writer.Write(this.Version);
			writer.Write(this.DateStart.ToFileTime());
			writer.Write(this.DateEnd.ToFileTime());
			// Writes Length into the DataOffset slot, so a reader skips no bytes before the items.
			writer.Write(this.Length);
			writer.Write(this.ReservedData);
		}

		public void Read(BinaryReader reader)
		{
			this.FileType = reader.ReadString();
			this.Version = reader.ReadInt32();
			this.DateStart = DateTime.FromFileTime(reader.ReadInt64());
			this.DateEnd = DateTime.FromFileTime(reader.ReadInt64());
			this.DataOffset = reader.ReadInt32();
			this.ReservedData = reader.ReadBytes(32);

			// Either clamped minimum reads back as MinValue, so an unset date survives a round
			// trip.
			if (this.DateStart == DateAbsMin || this.DateStart == DateTime.FromFileTime(0))
				this.DateStart = DateTime.MinValue;
			if (this.DateEnd == DateAbsMin || this.DateEnd == DateTime.FromFileTime(0))
				this.DateEnd = DateTime.MinValue;
		}
	}
}
