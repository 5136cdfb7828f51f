#region Namespaces

using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;
using EvbeDex.Web.Controls;

#endregion

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// A TextBox that can have a button name assigned in which if the enter key is pushed,
	/// will "press" the button for the user.
	/// </summary>
	public class HyperTextBox : TextBox
	{

		private string _buttonName="";
		/// <summary>
		/// Gets or sets the name of a control on the page (e.g. a ButtonBarIcon) that will
		/// be clicked if the user presses the Enter key while the textbox has focus.
		/// </summary>
		[Bindable(true)]
		[Category("Behavior")]
		[DefaultValue("")]
		public string ButtonName
		{
			get { return _buttonName; }
			set { _buttonName = value; }
		}

		/// <summary>
		/// Finds a control by its name (could be control id, like instanceid$id2) when
		/// we're not sure what naming container it's in
		/// </summary> 
		/// <param name="id">Id or postfix to the id of the control we want to find</param>
		/// <returns>The control or null if not found</returns>
		public T FindControl<T>(string id) where T:Control
		{
			// The search starts at the page, and ButtonName is matched as a suffix of each
			// ClientID, so a short name may match a control in another container.
			return FindControl<T>(this.Page as Control, id);
		}

		/// <summary>
		/// Finds a control by its name (could be control id, like instanceid$id2) when
		/// we're not sure what naming container it's in.  
		/// </summary>
		/// <param name="startingControl">The control in which to start looking.  Will search all sub controls.</param> 
		/// <param name="id">Id or postfix to the id of the control we want to find</param>
		/// <returns>The control or null if not found</returns>
		public static T FindControl<T>(Control startingControl, string id) where T:Control
		{

			// this is null by default
			T found = default(T);

			// Controls are searched depth-first, and the first match wins. A control of type T is
			// never descended into, so a matching child inside it is not found.
			int controlCount = startingControl.Controls.Count;

			if (controlCount > 0)
			{
				for (int i = 0; i < controlCount; i++)
				{
					Control ctrl = startingControl.Controls[i];
					if (ctrl is T)
					{
						found = startingControl.Controls[i] as T;
						// EndsWith with an empty id is always true, so an empty id is treated as
						// matching no control.
						if (id != "" && found.ClientID.EndsWith(id))
							break;
						else // If we found a control with the wrong ID, set back to null.
							found = default(T);
					}
					else
					{
						found = FindControl<T>(ctrl, id);
						if (found != null) break;
					}
				}
			}

			return found;
		}

		/// <summary>
		/// Overrides the Render method to include JavaScript that handles the KeyDown event and
		/// clicks the button named in ButtonName when the Enter key is pressed.
		/// </summary>
		/// <param name="writer">An HtmlTextWriter that writes HTML output to a stream to display in the user's browser.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Find the button named in ButtonName (if it exists);
			ButtonBarIcon icon = FindControl<ButtonBarIcon>(ButtonName);
			// ButtonBarIcon takes precedence. SimpleButton is used only when no icon matches.
			SimpleButton btn = FindControl<SimpleButton>(ButtonName);

			Control target = null;
			string beforePostback = null;
			if (icon != null)
			{
				target = icon;
				beforePostback = icon.JavascriptBeforePostback;
			}
			else if (btn != null)
			{
				target = btn;
				beforePostback = btn.JavascriptBeforePostback;
			}

			if (target != null)
			{
				// The handler name includes the ClientID, so several boxes on one page get
				// separate functions.
				this.Attributes["onkeydown"] = "return " + this.ClientID + "_KeyPressHandler(event);";

				// Enter is key code 13. The page's before-postback script runs first, then the
				// postback, and false is returned so the browser does not also submit the form its
				// own way.
				writer.WriteLine(
					@"
<script type='text/javascript'>
function {0}_KeyPressHandler(e)
{{
	if((document.all?window.event.keyCode:e.which) == 13) 
	{{
		{2};
		{1};
		return false;
	}}
}}
</script>
", this.ClientID, this.Page.ClientScript.GetPostBackEventReference(target, ""), beforePostback);

			}

			base.Render(writer);
		}

	}
}
