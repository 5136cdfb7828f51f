/*
 * Lets an administrator edit four lists of file extensions held in the application config
 * settings: dynamic pages, downloads, documents and images. LoadInfo fills each text box with one
 * extension per line. Save first checks that every box yields at least one extension, then
 * rewrites each settings list from its box and writes the settings back. Both directions run
 * entries through FormatExtensionString, so '*.htm', 'htm' and '.htm' all become '.htm'.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using SmarterStats.Config;
using EvbeDex.Common;
using SmarterStats.Interface;


namespace SSWeb.Admin
{
	public partial class frmExtensionSettings : SSWeb.HelperClasses.CustomPage
	{
		override protected void OnInit(EventArgs e)
		{
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				LoadInfo();
			}
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			Save();
			// Reloads from the settings even when validation failed, so edits that were not saved
			// are replaced by the stored values.
			LoadInfo();
		}

		private void LoadInfo()
		{
			try
			{
				ConfigSettings settings = AppConfigFile.Settings;

				txtDynamicPages.Text = LoadExtensionType(settings.DynamicPageExtensions);
				txtDownloads.Text = LoadExtensionType(settings.DownloadExtensions);
				txtDocuments.Text = LoadExtensionType(settings.DocumentExtensions);
				txtImages.Text = LoadExtensionType(settings.ImageExtensions);
			}
			catch
			{
				ResultFailure = GlobalString("@Error_LoadingFailed");
			}
		}

		private void Save()
		{
			try
			{
				if (CustomValidate())
				{
					ConfigSettings settings = AppConfigFile.Settings;

					SaveExtensionType(settings.DynamicPageExtensions, txtDynamicPages.Text);
					SaveExtensionType(settings.DownloadExtensions, txtDownloads.Text);
					SaveExtensionType(settings.DocumentExtensions, txtDocuments.Text);
					SaveExtensionType(settings.ImageExtensions, txtImages.Text);

					// Assigning the property back is what stores the change; the lists were edited
					// in place on the object read above.
					AppConfigFile.Settings = settings;

					ResultSuccess = GlobalString(SSWeb.HelperClasses.CustomPage.GLOBAL_SettingsSaved);
				}
			}
			catch
			{
				ResultFailure = GlobalString("@Error_SaveFailed");
			}
		}

		/// <summary>
		/// Clears the list and refills it from the text, splitting on newline, comma, semicolon and
		/// space. For example, 'htm, *.asp;\r\nphp' splits into 'htm', '', '*.asp', '\r' and 'php',
		/// which gives '.htm', '.asp' and '.php'. The empty piece and the lone '\r' are dropped
		/// after trimming, and duplicates are kept.
		/// </summary>
		private void SaveExtensionType(ArrayList list, string newSetting)
		{
			list.Clear();
			string[] extensions = newSetting.Split(new char[] { '\n', ',', ';', ' ' });
			foreach (string str in extensions)
			{
				string ext = FormatExtensionString(str);
				if (ext.Length > 0)
					list.Add(ext);
			}
		}

		private string LoadExtensionType(ArrayList list)
		{
			string r = "";
			// Sorts the settings list in place before building the text, so the order held in the
			// settings changes as well.
			list.Sort();
			foreach (string str in list)
			{
				string ext = FormatExtensionString(str);
				if (ext.Length > 0)
				{
					if (r.Length > 0)
						r += "\r\n";
					r += ext;
				}
			}
			// Lines are joined with CRLF and then upper-cased for display only; for example,
			// '.htm' and '.asp' give '.ASP\r\n.HTM'.
			r = r.Trim().ToUpper();
			return r;
		}

		/// <summary>
		/// Returns an empty string for blank, '*' or '.' entries, so callers drop them. Otherwise
		/// one leading '*' is removed and a missing dot is added, so '*.gif', '*gif' and 'gif' all
		/// become '.gif'.
		/// </summary>
		private string FormatExtensionString(string ext)
		{
			string r = ext.Trim();
			if (r.Length == 0 || r == "*" || r == ".")
				return "";
			if (r.StartsWith("*") && r.Length > 1)
				r = r.Substring(1);
			if (!r.StartsWith("."))
				r = "." + r;
			return r;
		}

		/// <summary>
		/// Checks the boxes in a fixed order and stops at the first one that yields no extension,
		/// reporting only that box's message.
		/// </summary>
		private bool CustomValidate()
		{
			if (!ValidateExtensionString(txtDynamicPages.Text))
			{
				ResultFailure = PageString("ErrorDynamicPagesNotFilled");
				return false;
			}

			if (!ValidateExtensionString(txtDownloads.Text))
			{
				ResultFailure = PageString("ErrorDownloadsNotFilled");
				return false;
			}

			if (!ValidateExtensionString(txtDocuments.Text))
			{
				ResultFailure = PageString("ErrorDocumentsNotFilled");
				return false;
			}

			if (!ValidateExtensionString(txtImages.Text))
			{
				ResultFailure = PageString("ErrorImagesNotFilled");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the same splitting and formatting as SaveExtensionType, so a box passes exactly
		/// when saving it would leave a non-empty list; for example, '* .' fails.
		/// </summary>
		private bool ValidateExtensionString(string ext)
		{
			ArrayList newExt = new ArrayList();
			string[] extensions = ext.Split(new char[] { '\n', ',', ';', ' ' });
			foreach (string str in extensions)
			{
				string e = FormatExtensionString(str);
				if (e.Length > 0)
					newExt.Add(e);
			}

			if (newExt.Count > 0)
				return true;
			else
				return false;
		}
	}
}
