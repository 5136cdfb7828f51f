/*
 * Stores one keyed row of daily totals (hits, sessions, page views and bandwidth) and its binary
 * record. The record is an int32 record length, the key string with BinaryWriter's length prefix,
 * three int32 counters and an int64 bandwidth. DailyTotalStatsFile calls Save and Load for each
 * item in a day's entry.
 */
using System.IO;

namespace SmarterStats.Data.SmarterLogs

{
    public class DailyTotalStatsFilePartItem
    {
        private const int SizeHits = 4;
        private const int SizeSessions = 4;
        private const int SizePageViews = 4;
        private const int SizeBandwidth = 8;
        /// <summary>
        /// Counter bytes: 4 + 4 + 4 + 8 = 20.
        /// </summary>
        protected const int DataSize = SizeHits + SizeSessions + SizePageViews + SizeBandwidth;

        public int Hits;
        public int Sessions;
        public int PageViews;
        public long Bandwidth;

        /// <summary>
        /// The key is the Value string itself, so a part's lookup table holds at most one item per
        /// key text.
        /// </summary>
        public object Key
        {
            get
            {
                return Value;
            }
        }

        public void Save(System.IO.BinaryWriter writer)
        {
            // The record length assumes a one-byte string prefix, which holds for ASCII keys under
            // 128 characters; "abc" gives 3 + 1 + 20 = 24.
            writer.Write(Value.Length + 1 + DataSize);
            writer.Write(Value);
            SaveHoulyData(writer);
        }

        public void Load(System.IO.BinaryReader reader)
        {
            // The stored record length is read and discarded, and the fields are then parsed in
            // order.
            reader.ReadInt32();
            Value = reader.ReadString();
            LoadHourlyData(reader);
        }

        public string Value = string.Empty;

        public DailyTotalStatsFilePartItem() { }

        public override string ToString()
        {
            return Key.ToString();
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        protected void SaveHoulyData(BinaryWriter writer)
        {
            writer.Write(Hits);
            writer.Write(Sessions);
            writer.Write(PageViews);
            writer.Write(Bandwidth);
        }

        protected void LoadHourlyData(BinaryReader reader)
        {
            Hits = reader.ReadInt32();
            Sessions = reader.ReadInt32();
            PageViews = reader.ReadInt32();
            Bandwidth = reader.ReadInt64();
        }

        public void Clear()
        {
            Hits = 0;
            Sessions = 0;
            PageViews = 0;
            Bandwidth = 0;
            Value = string.Empty;
        }
    }
}
