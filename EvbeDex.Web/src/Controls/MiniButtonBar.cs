/*
 * Renders a small bar of image buttons added through AddButton and written in insertion order
 * inside a div carrying the bar's client ID. Each button writes an enabled anchor and a hidden
 * disabled image, whose IDs are formed as barClientID_key_Enabled and barClientID_key_Disabled.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

namespace EvbeDex.Web.Controls
{
	public class MiniButtonBarButton
	{
		public string Render(string Theme, string ClientID)
		{
			string cmd = this.ClientSideCommand;
			// A semicolon is appended when missing so "return false;" runs as its own statement;
			// e.g. doSave() becomes doSave();.
			if(!cmd.EndsWith(";"))
				cmd += ";";
			
			
			
			// Both image URLs are the skin path, the page theme and the MiniButtonBar icon folder
			// plus the file name, and the disabled image starts hidden with display: none.
			return string.Format(
			"<a class=\"MiniButtonBarAnchor\" href=\"#\" onclick=\"{3} return false;\" id=\"{4}_Enabled\"><img src=\"{0}\" alt=\"{2}\" title=\"{2}\" /></a>" +
			"<img src=\"{1}\" id=\"{4}_Disabled\" style=\"display: none\" />",
			WebPath.VirtualSkinPath + Theme + "/Images/Icons/MiniButtonBar/" + this.ImageFile,
			WebPath.VirtualSkinPath + Theme + "/Images/Icons/MiniButtonBar/" + this.DisabledImageFile,
			this.Text,
			cmd,
			ClientID + "_" + this.Key);

		}
		
		public string ImageFile = "";
		public string DisabledImageFile = "";
		public string Key = "";
		public string Text = "";
		public string ClientSideCommand = "";
		
	}

	public class MiniButtonBar : WebControl
	{	
		private List<MiniButtonBarButton> buttonList = new List<MiniButtonBarButton>();
		public void AddButton(string key, string Image, string DisabledImage, string Text, string ClientSideCommand)
		{
			MiniButtonBarButton mbb = new MiniButtonBarButton();
			mbb.ImageFile = Image;
			mbb.DisabledImageFile = DisabledImage;
			mbb.Text = Text;
			mbb.Key = key;
			mbb.ClientSideCommand = ClientSideCommand;
			
			buttonList.Add(mbb);
		}
		
		protected override void Render(HtmlTextWriter output)
        {
			output.Write("<div class=\"MiniButtonBar\" id=\"" + this.ClientID + "\">");
			int idx = 0;
			foreach(MiniButtonBarButton mbb in this.buttonList)
			{ 
				output.Write(mbb.Render(this.Page.Theme, this.ClientID));
				idx++; 
			} 
			output.Write("</div>");
		}
	}
} // EvbeDex.Web.Controls
