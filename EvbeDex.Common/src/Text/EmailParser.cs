using System.Text.RegularExpressions;

namespace EvbeDex.Common.Text
{
	public static class EmailParser
	{
		static readonly Regex rxEmail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

		/// <summary>
		/// Whether the text is one address of the form name@domain.tld (surrounding spaces ignored).
		/// </summary>
		public static bool IsValidEmail(string email)
		{
			return email != null && rxEmail.IsMatch(email.Trim());
		}
	}
}
