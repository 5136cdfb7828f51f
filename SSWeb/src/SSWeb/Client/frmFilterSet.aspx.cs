/*
 * Adds a new filter set for the signed-in account, or edits an existing one when an "edit" query
 * value is present. On the first edit request, the set whose guid equals that value fills the
 * name, one filter per line, and the default checkbox; if no set matches, the page redirects to
 * the list page. Save requires a non-empty name and filters. It then updates the set in place or
 * appends a new one with a hyphen-free GUID, updates the default filter set to match the checkbox,
 * persists the user and returns to frmFilterSets.aspx.
 */
namespace SSWeb.Client
{
	using System;
	using System.Collections;
	using System.Text;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using SSWeb.HelperClasses;
	using SmarterStats.Config;

	public class frmFilterSet : CustomPage
	{
		/// <summary>
		/// Both are loaded on first use and reused for the rest of the request.
		/// </summary>
		FilterSet workingFilterSet = null;
		ConfigUser statUser = null;


		/// <summary>
		/// EditMode reads the query string once; editModeDetermined records that it has.
		/// </summary>
		bool editMode = false;
		bool editModeDetermined = false;

		protected EvbeDex.Web.Controls.ButtonBarIcon btnSave;
		protected EvbeDex.Web.Controls.ButtonBarIcon btnCancel;
		protected System.Web.UI.UpdatePanel UpdatePanel2;
		protected HtmlTable tblFilterSet;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblName;
		protected TextBox txtName;
		protected EvbeDex.Web.Controls.GlobalizedLabel lblFilters;
		protected TextBox txtFilters;
		protected EvbeDex.Web.Controls.GlobalizedCheckbox chkSetAsDefault;

		protected override void OnInit(EventArgs e)
		{
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Response.Redirect("~/Client/frmFilterSets.aspx");
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack && EditMode)
			{
				// Response.Redirect ends the response by default, so the fields below are not
				// filled for a missing set.
				if (WorkingFilterSet == null)
					Response.Redirect("~/Client/frmFilterSets.aspx");
				txtName.Text = WorkingFilterSet.name;
				StringBuilder sb = new StringBuilder();
				foreach (string f in WorkingFilterSet.filters)
				{
					// One filter per line, so ExtractFilters can split the text back into the same
					// filters.
					sb.AppendFormat(@"{0}{1}", f, Environment.NewLine);
				}
				txtFilters.Text = sb.ToString();
				chkSetAsDefault.Checked = (StatUser.DefaultFilterSetGuid == WorkingFilterSet.guid);
			}
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
			if (!CheckInput())
				return;

			if (EditMode)
			{
				// GetFilterSet returns an element of a shallow array clone, the same object held
				// in StatUser.filterSets, so these assignments change the stored set.
				WorkingFilterSet.name = txtName.Text.Trim();
				WorkingFilterSet.filters = ExtractFilters();
				if (chkSetAsDefault.Checked)
				{
					StatUser.DefaultFilterSetGuid = WorkingFilterSet.guid;
				}
				else if (StatUser.DefaultFilterSetGuid == WorkingFilterSet.guid)
				{
					StatUser.DefaultFilterSetGuid = "";
				}
			}
			else
			{
				// The array is copied into an ArrayList to append, then converted back to a typed
				// FilterSet array.
				ArrayList list = new ArrayList(StatUser.filterSets);
				FilterSet fs = new FilterSet();
				fs.guid = Guid.NewGuid().ToString().Replace("-", "");
				fs.name = txtName.Text.Trim();
				fs.filters = ExtractFilters();
				list.Add(fs);

				StatUser.filterSets = (FilterSet[])list.ToArray(typeof(FilterSet));

				if (chkSetAsDefault.Checked)
				{
					StatUser.DefaultFilterSetGuid = fs.guid;
				}
			}

			StatUser.Save();
			
			Response.Redirect("frmFilterSets.aspx");
 
		}

		private FilterSet WorkingFilterSet
		{
			get
			{
				if (workingFilterSet == null)
				{
					workingFilterSet = GetFilterSet(Request.QueryString["edit"]);
				}
				return workingFilterSet;
			}
		}
 
		private FilterSet GetFilterSet(string guid)
		{
			// Array.Clone is shallow, so the returned set is the user's own object, not a copy.
			FilterSet[] sets = (FilterSet[])StatUser.filterSets.Clone();
			foreach (FilterSet fs in sets)
			{
				if (fs.guid == guid)
				{
					return fs;
				}
			}
			return null;
		}

		private ConfigUser StatUser
		{
			get
			{
				if (statUser == null)
				{
                    ConfigSettings config = AppConfigFile.Settings;
					Authentication acct = Authentication.ActiveAccount;
					statUser = ConfigUser.GetOne(acct.SiteID, acct.Username, Authentication.IsImpersonating);
				}
				return statUser;
			}
		}
 
		private bool EditMode
		{
			get
			{
				if (!editModeDetermined)
				{
					// Any value, even an empty one, selects edit mode; a value matching no set
					// leads to the redirect in Page_Load.
					if (Request.QueryString["edit"] != null)
						editMode = true;
					else
						editMode = false;
 
					editModeDetermined = true;
				}
 
				return editMode;
			}
		}
 
		private bool AddMode
		{
			get
			{
				return !EditMode;
			}
		}

		private bool CheckInput()
		{
			if (txtName.Text.Trim().Length == 0)
			{
				this.ErrorText = PageString("ERROR_EmptyName");
				return false;
			}
			if (txtFilters.Text.Trim().Length == 0)
			{
				this.ErrorText = PageString("ERROR_EmptyFilters");
				return false;
			}

			return true;
		}

		private string[] ExtractFilters()
		{
			// Turns the platform newline into '\n', splits, trims each line and drops blank ones;
			// for example, with "\r\n" newlines, "a\r\n\r\n b " gives "a" and "b".
			string[] list = (txtFilters.Text.Trim().Replace(Environment.NewLine, "\n")).Split(new char[] {'\n'});
			ArrayList trimmedList = new ArrayList();

			foreach (string s in list)
			{
				if (s.Trim().Length > 0)
					trimmedList.Add(s.Trim());
			}
			return (string[])trimmedList.ToArray(typeof(string));
		}
	}
}
