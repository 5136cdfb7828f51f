// Stand-in helper for the Telerik.WebControls library: registers the one client script
// (RadControls.js, an embedded resource) and each control's start-up script, through the
// page's ScriptManager when it has one, so that they also reach the page after a partial
// (UpdatePanel) postback.
using System.IO;
using System.Web.UI;

namespace Telerik.WebControls
{
	internal static class ClientScripts
	{
		private static string script;

		public static void Register(Control control)
		{
			if (script == null)
			{
				using (Stream s = typeof(ClientScripts).Assembly.GetManifestResourceStream("Telerik.WebControls.RadControls.js"))
				using (StreamReader r = new StreamReader(s))
					script = r.ReadToEnd();
			}
			if (ScriptManager.GetCurrent(control.Page) == null)
				control.Page.ClientScript.RegisterClientScriptBlock(typeof(ClientScripts), "RadControls", script, true);
			else
				ScriptManager.RegisterClientScriptBlock(control, typeof(ClientScripts), "RadControls", script, true);
		}

		/// <summary>Registers the script and a start-up script for the control (runs once the page is built).</summary>
		public static void Register(Control control, string startup)
		{
			Register(control);
			if (ScriptManager.GetCurrent(control.Page) == null)
				control.Page.ClientScript.RegisterStartupScript(typeof(ClientScripts), control.ClientID, startup, true);
			else
				ScriptManager.RegisterStartupScript(control, typeof(ClientScripts), control.ClientID, startup, true);
		}
	}
}
