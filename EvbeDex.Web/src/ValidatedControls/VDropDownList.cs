/*
 * A drop-down list that can bind the Enter key to a button's postback, render as plain text
 * instead, and append resource text after itself. ButtonName picks the button by an id search
 * across the page, and Button picks it by direct reference. Render tries ButtonBarIcon first, then
 * SimpleButton.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using EvbeDex.Common;
using System.ComponentModel;

namespace EvbeDex.Web.ValidatedControls
{
	public class VDropDownList : DropDownList
	{
		private string _buttonName = "";
		[Bindable(true)]
		[Category("Behavior")]
		[DefaultValue("")]
		public string ButtonName
		{
			// Setting a non-empty name clears the Button reference, and setting a non-null Button
			// clears the name. Render therefore uses whichever of the two was last given a
			// non-empty value.
			get { return _buttonName; }
			set
			{
				if (!string.IsNullOrEmpty(value))
					_button = null;
				_buttonName = value;
			}
		}

		private Control _button = null;
		public Control Button
		{
			get { return _button; }
			set
			{
				if (value != null)
					_buttonName = null;
				_button = value;
			}
		}


		private bool _ShowAsLabel = false;

		[DefaultValue(false)]
		[Bindable(true)]
		[Category("Appearance")]
		public bool ShowAsLabel
		{
			get { return _ShowAsLabel; }
			set { _ShowAsLabel = value; }
		}

		private string _RightLabelResourceIDs;

		[Bindable(true)]
		[DefaultValue("")]
		[Category("Appearance")]
		public string RightLabelResourceIDs
		{
			get { return _RightLabelResourceIDs; }
			set { _RightLabelResourceIDs = value; }
		}

		/// <summary>
		/// A single id gives one lookup. A comma list looks up each non-empty id and joins the
		/// texts with single spaces: "A,,B" gives text(A) + " " + text(B). Ids are not trimmed, so
		/// a space after a comma stays part of the next id.
		/// </summary>
		private string RightLabelText
		{
			get
			{
				if (string.IsNullOrEmpty(this.RightLabelResourceIDs))
					return null;
				if (this.RightLabelResourceIDs.IndexOf(',') == -1)
					return ResourceManager.GetGlobalResourceString(this.RightLabelResourceIDs);
				StringBuilder sb = new StringBuilder();
				foreach (string s in this.RightLabelResourceIDs.Split(resourceSplitters, StringSplitOptions.RemoveEmptyEntries))
				{
					if (sb.Length > 0)
						sb.Append(' ');
					sb.Append(ResourceManager.GetGlobalResourceString(s));
				}
				return sb.ToString();
			}
		}

        static char[] resourceSplitters = new char[] { ',' };
		protected override void Render(HtmlTextWriter writer)
		{
			if (!this.ShowAsLabel)
			{
				EvbeDex.Web.Controls.ButtonBarIcon b1 = null;
				EvbeDex.Web.Controls.SimpleButton b2 = null;
				if (!ButtonName.IsNullOrEmpty())
				{
					b1 = this.FindControl<EvbeDex.Web.Controls.ButtonBarIcon>(ButtonName);
					if (b1 == null)
						b2 = this.FindControl<EvbeDex.Web.Controls.SimpleButton>(ButtonName);
				}
				else
				{
					b1 = Button as EvbeDex.Web.Controls.ButtonBarIcon;
					if (b1 == null)
						b2 = Button as EvbeDex.Web.Controls.SimpleButton;
				}
				if (b1 != null)
				{
					// The attribute is set before base.Render so that it is written on the select
					// element. When key code 13 (Enter) is pressed, the handler runs the button's
					// JavascriptBeforePostback and then its postback, and returns false so the key
					// does nothing else.
					this.Attributes["onkeydown"] = "return " + this.ClientID + "_KeyPressHandler(event);";
					writer.WriteLine("<script type='text/javascript'>function {0}_KeyPressHandler(e) {{if((document.all?window.event.keyCode:e.which) == 13) {{ {2}; {1}; return false; }} }}</script>",
						ClientID, this.Page.ClientScript.GetPostBackEventReference(b1, ""), b1.JavascriptBeforePostback);
				}
                else if (b2 != null)
                {
        			this.Attributes["onkeydown"] = "return " + this.ClientID + "_KeyPressHandler(event);";
        			writer.WriteLine("<script type='text/javascript'>function {0}_KeyPressHandler(e) {{if((document.all?window.event.keyCode:e.which) == 13) {{ {2}; {1}; return false; }} }}</script>", 
					    ClientID, this.Page.ClientScript.GetPostBackEventReference(b2, ""),b2.JavascriptBeforePostback);
                }
				base.Render(writer);
			}
			else
			{
				// Label mode renders only the encoded text of the selected item. With no
				// selected item it writes no text.
				if (this.SelectedItem != null)
					writer.Write(System.Web.HttpUtility.HtmlEncode(this.SelectedItem.Text));
			}
			// The right-hand label is appended after a space in both modes.
			if (!string.IsNullOrEmpty(this.RightLabelResourceIDs))
			{
				writer.Write(" ");
				writer.Write(this.RightLabelText);
			}
		}

		public T FindControl<T>(string id)
			where T : Control
		{
			return FindControl<T>(this.Page, id);
		}
		/// <summary>
		/// Depth-first search like ButtonBarEditIcon's, but a T control matches whenever its
		/// ClientID ends with id, compared case-sensitively and with no separator required. T
		/// controls that do not match are not descended into, and the result is null when nothing
		/// matches.
		/// </summary>
		public static T FindControl<T>(Control startingControl, string id)
			where T : Control
		{
			T result = default(T);
			int num = startingControl.Controls.Count;
			if (num > 0)
			{
				for (int i = 0; i < num; i++)
				{
					Control ctr = startingControl.Controls[i];
					if ((ctr is T))
					{
						result = startingControl.Controls[i] as T;
						if (result.ClientID.EndsWith(id))
							break;
						result = default(T);
					}
					else
					{
						result = FindControl<T>(ctr, id);
						if (result != null)
							break;
					}
				}
			}
			return result;
		}
	}
}
