using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;

namespace EvbeDex.Common
{
	public static class TextHelper
	{
		/// <summary>
		/// Escapes text for a single- or double-quoted JavaScript string literal.
		/// </summary>
		public static string EscapeString(string s)
		{
			return s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
		}

		/// <summary>
		/// Inserts a &lt;wbr&gt; after every <paramref name="every"/> characters of a word, skipping HTML entities
		/// (such as &amp;amp;) so they stay whole.
		/// </summary>
		public static string InsertWBRsIntoHtml(string text, int every)
		{
			StringBuilder sb = new StringBuilder();
			int run = 0;
			for (int i = 0; i < text.Length; i++)
			{
				if (run >= every && !char.IsWhiteSpace(text[i]))
				{
					sb.Append("<wbr>");
					run = 0;
				}
				int end = text[i] == '&' ? text.IndexOf(';', i) : -1;
				if (end == -1)
					end = i;
				sb.Append(text, i, end - i + 1);
				run = char.IsWhiteSpace(text[i]) ? 0 : run + 1;
				i = end;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Cuts the text to at most <paramref name="maxLen"/> characters; the callers add any ellipsis.
		/// </summary>
		public static string SizeDownString(this string s, int maxLen)
		{
			return s.Length > maxLen ? s.Substring(0, maxLen) : s;
		}
	}

	public static class DateTimeHelper
	{
		/// <summary>
		/// The date as a culture-invariant literal for query text, e.g. 2024-03-31.
		/// </summary>
		public static string ToString(DateTime d)
		{
			return d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
	}

	public static class Parser
	{
		public static bool VerifyEmail(string email)
		{
			return EvbeDex.Common.Text.EmailParser.IsValidEmail(email);
		}

		public static bool VerifyIP(string ip)
		{
			IPAddress address;
			return GeneralRegularExpressions.rxIPAddress.IsMatch(ip) && IPAddress.TryParse(ip, out address);
		}
	}

	public static class ConvertHelper
	{
		/// <summary>
		/// An IPv4 address as a number in network order, so that later addresses compare greater.
		/// </summary>
		public static long IPToLong(IPAddress address)
		{
			byte[] b = address.GetAddressBytes();
			return ((long)b[0] << 24) | ((long)b[1] << 16) | ((long)b[2] << 8) | b[3];
		}
	}

	public static class GeneralRegularExpressions
	{
		/// <summary>
		/// A dotted IPv4 address: four numbers 0 to 255.
		/// </summary>
		public static readonly Regex rxIPAddress = new Regex(@"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$");
	}

	public static class ListItemCollectionExtensions
	{
		public static void Add(this ListItemCollection items, string text, string value)
		{
			items.Add(new ListItem(text, value));
		}
	}
}

namespace System
{
	/// <summary>
	/// String, DateTime and HttpRequest helpers; in namespace System so every file sees them.
	/// "Invariant" compares ignore case, culture-invariantly.
	/// </summary>
	public static class EvbeDexExtensions
	{
		public static bool HasValue(this string s)
		{
			return !string.IsNullOrEmpty(s);
		}

		public static bool IsNullOrEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}

		public static bool EqualsInvariant(this string s, string other)
		{
			return string.Equals(s, other, StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool StartsWithInvariant(this string s, string value)
		{
			return s.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool EndsWithInvariant(this string s, string value)
		{
			return s.EndsWith(value, StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool ContainsInvariant(this string s, string value)
		{
			return s.IndexOf(value, StringComparison.InvariantCultureIgnoreCase) != -1;
		}

		public static int IndexOfInvariant(this string s, string value)
		{
			return s.IndexOf(value, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Splits on the separator and trims each part, dropping empty ones.
		/// </summary>
		public static string[] SplitAndTrim(this string s, char separator)
		{
			return Array.FindAll(Array.ConvertAll(s.Split(separator), p => p.Trim()), p => p.Length > 0);
		}

		public static string ToShortDateAndTimeString(this DateTime d)
		{
			return d.ToShortDateString() + " " + d.ToShortTimeString();
		}

		/// <summary>
		/// The query-string value as a bool ("true"/"false" or "1"/"0"), or null when it is absent or neither.
		/// </summary>
		public static bool? QueryBool(this Web.HttpRequest request, string name)
		{
			string value = request.QueryString[name];
			bool b;
			if (value == "1" || value == "0")
				return value == "1";
			return bool.TryParse(value, out b) ? b : (bool?)null;
		}
	}
}
