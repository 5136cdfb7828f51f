// Stand-in helper for the Telerik.WebControls library: registers the one client script
// (RadControls.js, an embedded resource) that the stand-in controls render calls to.
using System.IO;
using System.Web.UI;

namespace Telerik.WebControls
{
	internal static class ClientScripts
	{
		private static string script;

		public static void Register(Page page)
		{
			if (script == null)
			{
				using (Stream s = typeof(ClientScripts).Assembly.GetManifestResourceStream("Telerik.WebControls.RadControls.js"))
				using (StreamReader r = new StreamReader(s))
					script = r.ReadToEnd();
			}
			page.ClientScript.RegisterClientScriptBlock(typeof(ClientScripts), "RadControls", script, true);
		}
	}
}
