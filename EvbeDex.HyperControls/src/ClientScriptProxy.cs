using System;
using System.Web.UI;

namespace EvbeDex.HyperControls
{
	/// <summary>
	/// Registers scripts through the page's ScriptManager when there is one, so they also come
	/// back in partial (UpdatePanel) postbacks, and through Page.ClientScript otherwise.
	/// </summary>
	public class ClientScriptProxy
	{
		private static ClientScriptProxy _current = new ClientScriptProxy();

		public static ClientScriptProxy Current
		{
			get { return _current; }
		}

		public void RegisterStartupScript(Control control, Type type, string key, string script, bool addScriptTags)
		{
			if (ScriptManager.GetCurrent(control.Page) != null)
				ScriptManager.RegisterStartupScript(control, type, key, script, addScriptTags);
			else
				control.Page.ClientScript.RegisterStartupScript(type, key, script, addScriptTags);
		}

		public void RegisterClientScriptResource(Control control, Type type, string resourceName)
		{
			if (ScriptManager.GetCurrent(control.Page) != null)
				ScriptManager.RegisterClientScriptResource(control, type, resourceName);
			else
				control.Page.ClientScript.RegisterClientScriptResource(type, resourceName);
		}
	}
}
