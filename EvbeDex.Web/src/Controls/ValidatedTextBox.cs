#region Namespaces

using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;

#endregion

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// A <see cref="TextBox"/> that has code that allows you to easily validate it's contents
	/// using a Validate() function.
	/// </summary>
	[ToolboxData("<{0}:ValidatedTextBox runat=server></{0}:ValidatedTextBox>")]
	[DefaultProperty("Text"), ]
	public class ValidatedTextBox : TextBox
	{
		/// <summary>
		/// RegexOptions that are used when checking the text against the regular expression.
		/// </summary>
		[Bindable(true)]
		[Category("Appearance"),
		DefaultValue(RegexOptions.None)]
		protected RegexOptions _RegexOptions;

		#region Properties

		/// <summary>
		/// Gets/sets whether or not to check if any required characters exist with this control's <see cref="TextBox.Text"/>.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckRequiredChars
		{
			get
			{
				object o = ViewState["_VTB_CheckRequiredChars"];
				// ViewState holds nothing until the setter runs, so an unset flag reads as false
				// and the check stays off.
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckRequiredChars"] = value;
			}
		}

		/// <summary>
		/// Gets/sets an array of characters that will be checked for when CheckRequiredChars is enabled.
		/// </summary>
		public char[] RequiredChars
		{
			get
			{
				object o = ViewState["_VTB_RequiredChars"];
				// A null result means no array was ever stored. Validate iterates this without a
				// null check, so turning on CheckRequiredChars without setting the array throws.
				if (o != null)
					return (char[])o;
				return null;
			}
			set
			{
				ViewState["_VTB_RequiredChars"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether or not to check if any invalid characters exist with this control's <see cref="TextBox.Text"/>.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckInvalidChars
		{
			get
			{
				object o = ViewState["_VTB_CheckInvalidChars"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckInvalidChars"] = value;
			}
		}

		/// <summary>
		/// Gets/sets an array of characters that will be checked for when CheckInvalidChars is enabled.
		/// </summary>
		public char[] InvalidChars
		{
			get
			{
				object o = ViewState["_VTB_InvalidChars"];
				if (o != null)
					return (char[])o;
				return null;
			}
			set
			{
				ViewState["_VTB_InvalidChars"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether the minimum length of text should be checked.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckMinTextLength
		{
			get
			{
				object o = ViewState["_VTB_CheckMinTextLength"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckMinTextLength"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the minimum length of text that can be contained within this control's <see cref="TextBox.Text"/>.
		/// Does not need CheckMinTextLength to be true to be set.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(0)]
		public int MinTextLength
		{
			get
			{
				object o = ViewState["_VTB_MinTextLength"];
				// An unset minimum reads as 0, and Text.Length is never below 0, so enabling
				// CheckMinTextLength alone rejects nothing.
				return o == null ? 0 : (int)o;
			}
			set
			{
				ViewState["_VTB_MinTextLength"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether the maximum length of text should be checked.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckMaxTextLength
		{
			get
			{
				object o = ViewState["_VTB_CheckMaxTextLength"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckMaxTextLength"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the maximum length of text that can be contained within this control's <see cref="TextBox.Text"/>.
		/// Does not need CheckMaxTextLength to be true to be set.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(0)]
		public int MaxTextLength
		{
			get
			{
				object o = ViewState["_VTB_MaxTextLength"];
				// An unset maximum also reads as 0, so enabling CheckMaxTextLength without setting
				// this rejects every non-empty text.
				return o == null ? 0 : (int)o;
			}
			set
			{
				ViewState["_VTB_MaxTextLength"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether or not to check if returning this control's <see cref="TextBox.Text"/> is itself of type integer.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckIsInt
		{
			get
			{
				object o = ViewState["_VTB_CheckIsInt"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckIsInt"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether or not to check if returning this control's <see cref="TextBox.Text"/> is itself of type positive integer (greater than or equal to 0).
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckIsPositiveInt
		{
			get
			{
				object o = ViewState["_VTB_CheckIsPositiveInt"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckIsPositiveInt"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether or not to check if text for email validation.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckIsEmail
		{
			get
			{
				object o = ViewState["_VTB_CheckIsEmail"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckIsEmail"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether or not to check if this control's Text validates a regular expression check.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckRegex
		{
			get
			{
				object o = ViewState["_VTB_CheckRegex"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckRegex"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the regular expression pattern to check this control's Text against.
		/// Does not need <see cref="CheckRegex"/> to be true to be set.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue("")]
		public string RegexPattern
		{
			get
			{
				object o = ViewState["_VTB_RegexPattern"];
				return o == null ? "" : (string)o;
			}
			set
			{
				ViewState["_VTB_RegexPattern"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the regular expression options to use.
		/// </summary>
		public RegexOptions RegexOptions
		{
			// This is the only property backed by a field rather than ViewState, so its value does
			// not survive a postback and returns to RegexOptions.None on each request.
			get	{ return this._RegexOptions; }
			set	{ this._RegexOptions = value; }
		}
		/// <summary>
		/// Email regular expression pattern.
		/// </summary>
		protected static string RegexEmailPattern = @"^(([^<>()[\]\\.,;:\s@\""]+(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$";

		/// <summary>
		/// Gets/sets whether or not to check if returning this control's <see cref="TextBox.Text"/>
		/// is itself of type IP (123.123.123.123).
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(false)]
		public bool CheckIP
		{
			get
			{
				object o = ViewState["_VTB_CheckIP"];
				return o == null ? false : (bool)o;
			}
			set
			{
				ViewState["_VTB_CheckIP"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether or not this textbox allows spaces during validation.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(true)]
		public bool AllowSpaces
		{
			get
			{
				object o = ViewState["_VTB_AllowSpaces"];
				// Spaces are allowed unless this is explicitly set to false. Only the space
				// character is tested, not tabs or other whitespace.
				return o == null ? true : (bool)o;
			}
			set
			{
				ViewState["_VTB_AllowSpaces"] = value;
			}
		}

		/// <summary>
		/// Gets/sets whether or not to trim this control's <see cref="TextBox.Text"/> before performing validation.
		/// </summary>
		[Bindable(true),
		Category("Appearance"),
		DefaultValue(true)]
		public bool TrimBeforeValidate
		{
			get
			{
				object o = ViewState["_VTB_TrimBeforeValidate"];
				return o == null ? true : (bool)o;
			}
			set
			{
				ViewState["_VTB_TrimBeforeValidate"] = value;
			}
		}

		/// <summary>
		/// The description for this ValidatedTextBox. This defaults to an empty <see langword="String" />.
		/// </summary>
		[Category("Appearance"),
		DefaultValue((string)""),
		Bindable(true)]
		public string Description
		{
			get
			{
				object o = ViewState["_VTB_Description"];
				return o == null ? "" : (string)o;
			}
			set
			{
				ViewState["_VTB_Description"] = value;
			}
		}
		#endregion

		#region Functions

		/// <summary>
		/// Validates an IP address, returning whether or not the formatting is correct.
		/// </summary>
		/// <param name="ip">The IP address (with '.' sepparating octets) to be validated.</param>
		/// <returns>A value of <see langword="true" /> if <paramref name="ip" /> is a valid IP address,
		/// otherwise <see langword="false" />.</returns>
		/// <remarks>
		/// This is an IP validation function that validates a string of an IP in format 0.0.0.0 where it is
		/// coded #.#.#.# and each # is a number between 0 and 255, inclusive.
		/// If a string that does not satisfy the above condition is passed in, the function will return false.
		/// </remarks>
		public static bool ValidateIP(string ip)
		{
			if (ip == null)
				return false;
			// Split keeps empty entries, so "1..2.3" gives four parts and the empty part then
			// fails the conversion.
			string[] ips = ip.Split('.');
			if (ips.Length != 4)
				return false;
			foreach (string str in ips)
			{
				try
				{
					// Convert.ToInt32 returns 0 for a null string but throws for an empty one or
					// for digits that overflow; the catch turns those throws into false. Leading
					// signs are parsed, so "-0" passes as 0, while "-1" and 256 fail the range
					// check.
					int num = Convert.ToInt32(str, System.Globalization.CultureInfo.InvariantCulture);
					if (num < 0 || num > 255)
						return false;
				}
				catch
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Validates the contents of this box against the defined properties from CheckXXX.
		/// </summary>
		/// <returns>True if the contents of the box passed the defined check, otherwise returning false.</returns>
		/// <remarks>
		/// This function will return true if no Check properties are true.  If none of the CheckXXX
		/// properties are set to true, this function will always return true.
		/// </remarks>
		public bool Validate()
		{
			// Trim writes the trimmed value back to Text, so validating changes the box's content.
			// Password boxes are left as typed, because their spaces are part of the value.
			if (TrimBeforeValidate && TextMode != TextBoxMode.Password)
				Trim();
			// Checks run in a fixed order and the first failure returns false, so later checks are
			// not reached.
			if (!AllowSpaces && Text.IndexOf(' ') > -1)
				return false;
			if (CheckMinTextLength && Text.Length < MinTextLength)
				return false;
			if (CheckMaxTextLength && Text.Length > MaxTextLength)
				return false;
			if (CheckIsInt || CheckIsPositiveInt)
			{
				try
				{
					// This uses the same parse as ValidateIP: an empty box throws and fails, and
					// values outside Int32 also fail. With CheckIsPositiveInt, 0 is accepted.
					int val = Convert.ToInt32(Text, CultureInfo.InvariantCulture);
					if (CheckIsPositiveInt && val < 0)
						return false;
				}
				catch
				{
					return false;
				}
			}
			if (CheckIsEmail)
			{
				// Exactly one '@' with a non-empty local part is required before the pattern is
				// tried, for example "a@b@c" splits into three parts and fails.
				string[] argsTemp = Text.Split('@');
				if (argsTemp.Length != 2)
					return false;
				if (argsTemp[0].Length < 1)
					return false;
				if (ValidateIP(argsTemp[1]))
					return Regex.IsMatch(argsTemp[0] + "@domain.com", RegexEmailPattern);
				// Both branches return at once, so with CheckIsEmail on, the regex, IP,
				// required-char and invalid-char checks are never reached.
				return Regex.IsMatch(Text, RegexEmailPattern);
			}
			if (CheckRegex)
			{
				// An unset pattern reads as an empty string, which matches any text.
				if (!Regex.IsMatch(Text, RegexPattern, RegexOptions))
					return false;
			}
			if (CheckIP)
			{
				// This returns directly, so the character checks below never run when CheckIP is
				// on.
				return ValidateIP(Text);
			}
			if (CheckRequiredChars)
			{
				foreach (char c in RequiredChars)
				{
					if (Text.IndexOf(c) == -1)
						return false;
				}
			}
			if (CheckInvalidChars)
			{
				foreach (char c in InvalidChars)
				{
					if (Text.IndexOf(c) != -1)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Trims the text of this textbox
		/// </summary>
		public void Trim()
		{
			Text = Text.Trim();
		}
		#endregion
	}
}
