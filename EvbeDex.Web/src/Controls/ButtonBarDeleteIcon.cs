namespace EvbeDex.Web.Controls
{
    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using EvbeDex.HyperControls;

	#region ButtonBarIconEventArgs
	public class ButtonBarIconEventArgs : EventArgs
	{
		public string Argument = string.Empty;
		public ButtonBarIconEventArgs(string Arg)
		{
			Argument = Arg;
		}
	}
	#endregion

	public class ButtonBarDeleteIcon : ButtonBarIcon
	{
		/// <summary>
		/// This is called when the user does not want to see the "Are you sure you want to delete" message box anymore.
		/// When the user clicks on the "never ask me again" checkbox, this method is called to let your application
		/// know so that it can store this to long-term storage.  Once called, the ButtonBarDeleteBox will never pop up again
		/// for that 'key'.  Keep in mind you must follow the CheckBox's behaviors of checking TOO.
		/// </summary>
		public static IHideDeleteBoxProvider HideDeleteBoxProvider;


		public ButtonBarDeleteIcon()
			: base()
		{
			// Sets the default label key; the confirmation text comes from ConfirmResourceIDGlobal
			// instead.
			ResourceIDGlobal = "@Delete";
		}

        protected override void Render(HtmlTextWriter output)
        {
            if (this.Site != null && this.Site.DesignMode == true)
            {
                // write out some WYSIWYG goodies
                string label = this.ResourceIDGlobal;

                if (label.StartsWithInvariant("buttonbar_") && label.Length > "buttonbar_".Length)
                    label = label.Substring("buttonbar_".Length);

                output.Write(
                    "<div style='border: dotted 1px gray; background-color: silver; margin: 2px; padding: 2px;'>[" + this.ID + "]<br/>" + label + "</div>"
                    );

                return;
            }

            // Runs JavascriptBeforePostback, then shows the parent window's confirm dialog only
            // when the grid has selected rows; on confirmation the dialog calls DoDelete_, which
            // posts back.
            string js = string.Format
                (
                    "{4}; if (self.{1} && self.{1}.GetSelectedRows && self.{1}.GetSelectedRows().length > 0) parent.ShowConfirmRadWindow('{0}',{1}.GetSelectedRows().length,'{2}',{3});",
                    ConfirmResourceIDGlobal,
                    this.FindControl<HyperGrid>(HyperGridControl).ClientID,
                    DontShowAgainKey,
                    "DoDelete_" + this.ClientID,
                    JavascriptBeforePostback
                );

            base.Render(output);

            // Two functions are written: DoDeleteQuery_ asks first, DoDelete_ posts back directly.
            output.Write(@"
<script type='text/javascript'>
function DoDeleteQuery_{0}()
{{
	{2};
}}
function DoDelete_{0}() {{ {1}; }}
</script>", this.ClientID, this.Page.ClientScript.GetPostBackEventReference(this, ""), js);
        }

        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.Bindable(true),
        System.ComponentModel.DefaultValue("@GenericDelete")
        ]
		public string ConfirmResourceIDGlobal
		{
			get
			{
				object obj = this.ViewState["ConfirmResourceIDGlobal"];
				if (obj == null)
				{
					return "@GenericDelete";
				}
				return (string) obj;
			}
			set
			{
				this.ViewState["ConfirmResourceIDGlobal"] = value;
			}
		}		
		[
		Category("Appearance"),
		Bindable(true),
		DefaultValue("")
		]
		public string HyperGridControl
		{
			get
			{
				return (string)this.ViewState["HyperGridControl"];
			}
			set
			{
				this.ViewState["HyperGridControl"] = value;
			}
		}
		[
		Category("Appearance"),
		DefaultValue("Generic"),
		Bindable(true)
		]
		public string DontShowAgainKey
		{
			get
			{
				object obj = this.ViewState["DontShowAgainKey"];
				if (obj == null)
				{
					return "Generic";
				}
				return (string) obj;
			}
			set
			{
				this.ViewState["DontShowAgainKey"] = value;
			}
		}
		public string GetJavascriptCommand()
		{
			//if it's invisible, don't return some undefined function
			if (Visible == false)
				return "";

			return "DoDeleteQuery_" + this.ClientID;
		}

		protected override string GetBeginAnchorTag(int tabindex)
		{
			string javascript = GetJavascriptCommand();

			return
				string.Format(
					"<a class=\"ButtonBarAnchor\" href=\"#\" tabindex='{1}' onclick=\"{0}(); return false;\">",
					javascript,
					tabindex
					);
		}

        public T FindControl<T>(string id) where T : Control
        {
			return FindControl<T>(Page, id);
        }

		/// <summary>
		/// Depth-first search matching the ClientID in full, ignoring case, or by a "_id" suffix;
		/// with a suffix match the first hit in control order wins.
		/// </summary>
		public static T FindControl<T>(Control startingControl, string id) where T : Control
		{
			T res;
			res = default(T);
			int totalControls = startingControl.Controls.Count;

			if (totalControls > 0)
			{
				for (int j = 0; j < totalControls; j++)
				{
					Control child = startingControl.Controls[j];

					if (child is T)
					{
						// found our type, and it's lower in the ranks
						res = startingControl.Controls[j] as T;

						if (string.Compare(id, res.ClientID, true) == 0
							|| res.ClientID.EndsWith("_" + id))
						{
							break;
						}
						else res = default(T);
					}
					else
					{
						// Recursion only goes into children that are not of type T, so a T nested
						// inside another T is never reached.
						res = FindControl<T>(child, id);

						if (res != null)
							break;
					}
				}
			}

			return res;
		}
	}
}
