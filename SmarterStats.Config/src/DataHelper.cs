/*
 * Converts DataRow values into typed values with fallbacks, treating null and DBNull as missing
 * and swallowing parse failures. StoreString writes strings back to a row, and EnPipe and DePipe
 * escape delimiter characters in text.
 */
using System;
using System.Data;


namespace SmarterStats.Config
{
	/// <summary>
	/// Summary description for DataHelpter.
	/// </summary>
	public class DataHelper
	{
		public DataHelper()
		{
		}

		public static string SafeString(object obj)
		{
			if(obj == System.DBNull.Value || obj == null)
				return string.Empty;
			return obj.ToString();
		}
		
		/// <summary>
		/// Unlike the one-argument overload, this one also returns the default for an empty string.
		/// </summary>
		public static string SafeString(object obj, string DefaultOrEmptyValue)
		{
			if(obj == System.DBNull.Value || obj == null)
				return DefaultOrEmptyValue;
			string b = obj.ToString();
			if(b.Length == 0)
				return DefaultOrEmptyValue;
			return obj.ToString();
		}

		public static int SafeInt(object obj)
		{
			return SafeInt(obj, 0);
		}

		/// <summary>
		/// NumberStyles.Number with the current culture accepts signs, whitespace and thousands
		/// separators, so "1,200" gives 1200. A fraction such as "2.5" fails to parse and yields
		/// the default.
		/// </summary>
		public static int SafeInt(object obj, int DefaultValue)
		{
			if (obj == DBNull.Value || obj == null)
				return DefaultValue;
			try
			{
				return int.Parse(obj.ToString(), System.Globalization.NumberStyles.Number);
			}
			catch
			{
			}

			return  DefaultValue;
		}

		public static long SafeLong(object obj)
		{
			return SafeLong(obj, 0);
		}

		public static long SafeLong(object obj, long DefaultValue)
		{
			if (obj == DBNull.Value || obj == null)
				return DefaultValue;
			try
			{
				return Convert.ToInt64(obj.ToString());
			}
			catch
			{
			}

			return  DefaultValue;
		}

		public static bool SafeBool(object obj)
		{
			return SafeBool(obj, false);
		}

		/// <summary>
		/// bool.Parse accepts only "true" or "false", ignoring case and surrounding whitespace, so
		/// "1" or "yes" give the default.
		/// </summary>
		public static bool SafeBool(object obj, bool DefaultValue)
		{
			if (obj == DBNull.Value || obj == null)
				return DefaultValue;
			try
			{
				return bool.Parse(obj.ToString());
			}
			catch
			{
			}

			return  DefaultValue;
		}

		public static void StoreString(DataRow row, string ColumnName, string Value)
		{
			StoreString(row, ColumnName, Value, false);
		}
		
		/// <summary>
		/// With AllowDBNull, both null and empty strings are stored as DBNull. Otherwise the value
		/// is written as given.
		/// </summary>
		public static void StoreString(DataRow row, string ColumnName, string Value, bool AllowDBNull)
		{
			if (AllowDBNull)
			{
				if (Value == null || Value.Length == 0)
				{
					row[ColumnName] = DBNull.Value;
					return;
				}
			}
			row[ColumnName] = Value;
		}

        public static DateTime SafeDateTime(object obj)
        {
            return SafeDateTime(obj, DateTime.MinValue);
        }

        public static DateTime SafeDateTime(object obj, DateTime DefaultValue)
		{
			if (obj == DBNull.Value || obj == null)
				return DefaultValue;
			try
			{
				// An unboxing cast handles values that are already DateTime. Any other type falls
				// through to parsing its string form.
				return (DateTime)obj;

			}
			catch
			{
				try
				{
					return DateTime.Parse(obj.ToString());
				}
				catch
				{
					return DefaultValue;
				}
			}
		}

		public static string EnPipe(string val)
		 {
			val = val.Replace(",", "@@COMMA@@");
			val = val.Replace("|", "@@PIPE@@");
			val = val.Replace("\r", "@@CR@@");
			return val.Replace("\n", "@@LF@@");
		}

		public static string DePipe(string val)
		{
			val = val.Replace("@@COMMA@@", ",");
			val = val.Replace("@@PIPE@@", "|");
			val = val.Replace("@@CR@@", "\r");
 			return val.Replace("@@LF@@", "\n");
		}

	}
}
