using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// TextImageButton
	/// </summary>
	[DefaultProperty("Text"), 
	ToolboxData("<{0}:TextImageButton runat=server></{0}:TextImageButton>"),
	DefaultEvent("Click")]
	public class TextImageButton : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// Text displayed in button
		/// </summary>
		[Bindable(true), 
		 Category("Appearance"), 
		 DefaultValue("")]
		public string Text 
		{
			get 
			{
				return (string)ViewState["Text"];
			}
			set 
			{
				ViewState["Text"] = value;
			}
		}
		
		/// <summary>
		/// URL for image displayed to the left of any text
		/// </summary>
		[Bindable(true), 
		 Category("Appearance"),
		 DefaultValue("")]
		public string ImageURL 
		{
			get 
			{
				return (string)ViewState["ImageURL"];
			}
			set 
			{
				ViewState["ImageURL"] = value;
			}
		}

		/// <summary>
		/// standard overridden render function
		/// </summary>
		/// <param name="output"></param>
		protected override void Render(HtmlTextWriter output) 
		{
			// The link posts back to this control with an empty argument, which reaches
			// RaisePostBackEvent.
			output.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + Page.ClientScript.GetPostBackEventReference(this, ""));

			if (CssClass != null && CssClass.Length > 0)
				output.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);

			output.RenderBeginTag(HtmlTextWriterTag.A);

			if (ImageURL != null && ImageURL.Length > 0)
			{
				output.AddAttribute(HtmlTextWriterAttribute.Src, ImageURL);
				if (Text != null && Text.Length > 0)
				{
					// The text is reused as the image alt text only when it is not empty.
					output.AddAttribute(HtmlTextWriterAttribute.Alt, Text);
				}

				output.RenderBeginTag(HtmlTextWriterTag.Img);
				output.RenderEndTag();
			}
			if (Text != null && Text.Length > 0)
			{
				output.Write(Text);
			}
			else
			{
				// With no text the control ID is shown in brackets, for example "[btnSave]", so an
				// unlabeled button is still visible.
				output.Write("[{0}]", ID);
			}

			output.RenderEndTag();
		}

		/// <summary>
		/// used when we overide the postback handling to keep events firing nice
		/// </summary>
		/// <param name="eventArgument"></param>
		public void RaisePostBackEvent(string eventArgument)
		{
			// Raises Click directly with EventArgs.Empty and ignores the argument, so OnClick is
			// not called during postback.
			if (_ClickHandler != null)
				_ClickHandler(this, EventArgs.Empty);
		}

		private EventHandler _ClickHandler;

		/// <summary>
		/// Standard Click event
		/// </summary>
		public event EventHandler Click 
		{
			add
			{
				_ClickHandler += value;
			}
			remove
			{
				_ClickHandler -= value;
			}
		}

		/// <summary>
		/// standard OnClick call
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnClick(EventArgs e)
		{
			if (_ClickHandler != null)
				_ClickHandler(this, EventArgs.Empty);
		}
	}
}
