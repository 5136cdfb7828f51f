/*
 * Renders an image control as two client scripts that show an embedded movie when the browser
 * reports a suitable plugin, and otherwise a linked image. Render fills both script templates with
 * the same seven values through string.Format. These are the client ID, width, height, fallback
 * image URL, movie URL, link URL and the http or https scheme. Any "~/" in the URLs is turned into
 * the application's virtual path. URL settings are kept in ViewState, so they survive postbacks.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
  public class FlashImage : Image
  {

    public FlashImage()
    {

    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
    }

    /// <summary>
    /// Kept in ViewState; an unset value reads as "" rather than null, so Render can call Replace
    /// on it.
    /// </summary>
    [Category("Appearance"), DefaultValue(""), Bindable(true)]
    public string FlashUrl
    {
      get
      {
        return (string)this.ViewState["FlashUrl"] ?? "";
      }
      set
      {
        this.ViewState["FlashUrl"] = value;
      }
    }

    /// <summary>
    /// The link target around the fallback image, filled into placeholder {5}.
    /// </summary>
    [Category("Functionality"), DefaultValue(""), Bindable(true)]
    public string AltImageNavigateUrl
    {
      get
      {
        return (string)this.ViewState["AltImageNavigateUrl"] ?? "";
      }
      set
      {
        this.ViewState["AltImageNavigateUrl"] = value;
      }
    }


    /// <summary>
    /// A VBScript template. "on error resume next" keeps a failed CreateObject from stopping the
    /// script, and IsObject then decides between writing the plugin object markup and writing the
    /// linked image. Doubled quotes inside the VBScript strings become single quotes in the written
    /// HTML. Placeholders: {0} id, {1} width, {2} height, {3} image, {4} movie, {5} link, {6}
    /// scheme.
    /// </summary>
    string baseHtml = "<script type=\"text/vbscript\"> \r\n" +
                      "<!-- \r\n" +
                      "on error resume next  \r\n" +
                      "Dim checkForFlash6 \r\n" +
                      "checkForFlash6 = (IsObject(CreateObject(\"ShockwaveFlash.ShockwaveFlash.8\")))  \r\n" +
                      "if checkForFlash6 = true then  \r\n" +
                      "   document.write(\"<object classid=\"\"clsid:d27cdb6e-ae6d-11cf-96b8-444553540000\"\" codebase=\"\"{6}://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=8,0,0,0\"\" width=\"\"{1}\"\" height=\"\"{2}\"\" id=\"\"{0}\"\" align=\"\"middle\"\"> <param name=\"\"movie\"\" value=\"\"{4}\"\" /> <param name=\"\"quality\"\" value=\"\"high\"\" /> <param name=\"\"bgcolor\"\" value=\"\"#ffffff\"\" /> <embed src=\"\"{4}\"\" quality=\"\"high\"\" bgcolor=\"\"#ffffff\"\" width=\"\"{1}\"\" height=\"\"{2}\"\" name=\"\"{0}\"\" align=\"\"middle\"\" type=\"\"application/x-shockwave-flash\"\" pluginspage=\"\"{6}://www.macromedia.com/go/getflashplayer\"\" /></object>\" )  \r\n" +
                      "else  \r\n" +
                      "   document.write(\"<a href=\"\"{5}\"\"><img src=\"\"{3}\"\"  alt=\"\"\"\" border=\"\"0\"\"/></a>\") \r\n" +
                      "end If  \r\n" +
                      "-->  \r\n" +
                      "</script>";
    /// <summary>
    /// A JavaScript template for browsers that list plugins. Each doubled brace becomes one brace
    /// after string.Format. The script splits each plugin description on spaces and looks for a
    /// match on the first two words. It reads the major version from the third word, so "Shockwave
    /// Flash 7.0 r14" gives 7, which is below 8 and writes the image. If no plugin matches,
    /// isSwfEnabled stays unset and the image is written.
    /// </summary>
    string otherPopularBrowsersHtml = "<script type=\"text/javascript\">  \r\n" +
                                      "<!--  \r\n" +
                                      "if(navigator.plugins.length)  \r\n" +
                                      "{{  \r\n" +
                                      "var i;  \r\n" +
                                      "var xhtmlContent = \"<object classid=\\\"clsid:d27cdb6e-ae6d-11cf-96b8-444553540000\\\" codebase=\\\"{6}://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=8,0,0,0\\\" width=\\\"{1}\\\" height=\\\"{2}\\\" id=\\\"{0}\\\" align=\\\"middle\\\"> <param name=\\\"movie\\\" value=\\\"{4}\\\" /> <param name=\\\"quality\\\" value=\\\"high\\\" /> <param name=\\\"bgcolor\\\" value=\\\"#ffffff\\\" /> <embed src=\\\"{4}\\\" quality=\\\"high\\\" bgcolor=\\\"#ffffff\\\" width=\\\"{1}\\\" height=\\\"{2}\\\" name=\\\"{0}\\\" align=\\\"middle\\\" type=\\\"application/x-shockwave-flash\\\" pluginspage=\\\"{6}://www.macromedia.com/go/getflashplayer\\\" /></object>\";  \r\n" +
                                      "var alternateContent = \"<a href=\\\"{5}\\\"><img src=\\\"{3}\\\"  alt=\\\"\\\" border=\\\"0\\\"/></a> \";  \r\n" +
                                      "for (i=0; i < navigator.plugins.length; i++)  \r\n" +
                                      "{{  \r\n" +
                                      "var pluginIdent = navigator.plugins[i].description.split(\" \");  \r\n" +
                                      "if(pluginIdent[0] == \"Shockwave\" && pluginIdent[1] == \"Flash\")  \r\n" +
                                      "{{  \r\n" +
                                      "var isSwfEnabled = true;  \r\n" +
                                      "var versionArray = pluginIdent[2].split(\".\");  \r\n" +
                                      "if(versionArray[0] < 8)  \r\n" +
                                      "{{  \r\n" +
                                      "document.write(alternateContent);  \r\n" +
                                      "}}  \r\n" +
                                      "else  \r\n" +
                                      "{{  \r\n" +
                                      "document.write(xhtmlContent);  \r\n" +
                                      "}}  \r\n" +
                                      "break;  \r\n" +
                                      "}} \r\n" +
                                      "}} \r\n" +
                                      "if(!isSwfEnabled)  \r\n" +
                                      "{{  \r\n" +
                                      "document.write(alternateContent);  \r\n" +
                                      "}} \r\n" +
                                      "}} \r\n" +
                                      "-->  \r\n" +
                                      "</script>";

    protected override void Render(HtmlTextWriter writer)
    {
      // Matches the scheme of the download and plugin-page links to the current request.
      string prefix = "http";
      if (this.Page.Request.IsSecureConnection)
        prefix = "https";

      // Width and Height are Unit values, so their string form (for example "300px") is what
      // appears in the markup.
      string flashHtml = string.Format(baseHtml, ClientID, base.Width, base.Height, base.ImageUrl.Replace("~/", WebPath.VirtualAppPath), FlashUrl.Replace("~/", WebPath.VirtualAppPath), AltImageNavigateUrl.Replace("~/", WebPath.VirtualAppPath), prefix);
      writer.Write(flashHtml);

      flashHtml = string.Format(otherPopularBrowsersHtml, ClientID, base.Width, base.Height, base.ImageUrl.Replace("~/", WebPath.VirtualAppPath), FlashUrl.Replace("~/", WebPath.VirtualAppPath), AltImageNavigateUrl.Replace("~/", WebPath.VirtualAppPath), prefix);
      writer.Write(flashHtml);

    }

  }
}
