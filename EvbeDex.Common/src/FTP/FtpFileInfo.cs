using System;
using System.Text.RegularExpressions;

namespace EvbeDex.Common.FTP
{
	/// <summary>
	/// One entry of an FTP LIST reply, in Unix (ls -l) or Windows/IIS (MS-DOS) style.
	/// </summary>
	public class FtpFileInfo
	{
		// drwxr-xr-x   2 owner group     4096 Mar 15 10:20 name
		static readonly Regex rxUnix = new Regex(@"^([-dlbcps])\S{9}\S*\s+\d+\s+\S+\s+\S+\s+\d+\s+\S+\s+\S+\s+\S+\s+(.+)$");
		// 03-15-24  10:20AM       <DIR>          name
		static readonly Regex rxWindows = new Regex(@"^\d{2}-\d{2}-\d{2,4}\s+\d{1,2}:\d{2}(AM|PM)?\s+(<DIR>|\d+)\s+(.+)$", RegexOptions.IgnoreCase);

		public string FileName { get; private set; }
		public bool IsDirectory { get; private set; }

		/// <summary>
		/// Reads one listing line; throws FormatException for a line of neither style.
		/// </summary>
		public void Parse(string listLine)
		{
			Match m = rxUnix.Match(listLine);
			if (m.Success)
			{
				IsDirectory = m.Groups[1].Value == "d";
				FileName = m.Groups[2].Value;
				// Symbolic links list as "name -> target".
				if (m.Groups[1].Value == "l" && FileName.Contains(" -> "))
					FileName = FileName.Substring(0, FileName.IndexOf(" -> "));
				return;
			}
			m = rxWindows.Match(listLine);
			if (!m.Success)
				throw new FormatException("Unrecognised FTP list line: " + listLine);
			IsDirectory = m.Groups[2].Value.ToUpperInvariant() == "<DIR>";
			FileName = m.Groups[3].Value;
		}
	}
}
