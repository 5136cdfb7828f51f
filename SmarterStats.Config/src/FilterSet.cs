/*
 * Named list of filter strings with a guid; GetFilterString joins the non-empty ones, trimmed,
 * with CRLF, and resets size to the number it joined.
 */
using System;
using System.Text;

namespace SmarterStats.Config
{
	public class FilterSet
	{
    public int size;

    public string GetFilterString()
    {
      size = 0;
      StringBuilder sb = new StringBuilder();
      foreach (string s in filters)
      {
        if (s.Length > 0)
        {
          size++;
          sb.Append(s.Trim());
          sb.Append("\r\n");
        }
      }

      return sb.ToString().Trim();
    }

		public string name = "";
		public string guid = "";
    public string[] filters = new string[0];
	}
}
