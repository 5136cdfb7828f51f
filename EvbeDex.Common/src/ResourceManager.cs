using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;

namespace EvbeDex.Common
{
	/// <summary>
	/// Looks up the localized strings of the language pack chosen by the SelectedLanguage cookie,
	/// falling back to English. A pack is App_Data/Translations/&lt;language code&gt;.xml; the code,
	/// EnglishName and NativeName come from the file name alone (as EvbeDex.Web.Localization.Translation
	/// reads them), so the file holds nothing but the strings:
	/// <code>
	/// &lt;strings&gt;
	///   &lt;string key="@Seconds"&gt;Seconds&lt;/string&gt;
	///   &lt;string key="Admin.Settings_TITLE"&gt;Settings&lt;/string&gt;
	/// &lt;/strings&gt;
	/// </code>
	/// Each file is read once and cached.
	/// </summary>
	public static class ResourceManager
	{
		/// <summary>
		/// Folder of the packs, with a trailing separator; by default App_Data/Translations under the application root.
		/// </summary>
		public static string TranslationsPath = HttpRuntime.AppDomainAppPath + "App_Data/Translations/";

		static Dictionary<string, Dictionary<string, string>> packs = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Gets the string for the key, or the key in brackets when no pack has it.
		/// </summary>
		public static string GetGlobalResourceString(string key)
		{
			return GetGlobalResourceString(key, null);
		}

		/// <summary>
		/// Gets the string for a page key ("Page_ID"); when no pack has it, gives the ID (the key without the page prefix) in brackets.
		/// </summary>
		public static string GetGlobalResourceString(string key, string prefix)
		{
			string value = Lookup(key);
			if (value != null)
				return value;
			if (prefix != null && key.StartsWith(prefix))
				key = key.Substring(prefix.Length);
			return "[" + key + "]";
		}

		/// <summary>
		/// Gets the string for the key, or the key itself when no pack has it.
		/// </summary>
		public static string GetGlobalResourceStringNoReplaceIfNotPresent(string key)
		{
			return Lookup(key) ?? key;
		}

		static string Lookup(string key)
		{
			string language = null;
			try
			{
				if (HttpContext.Current != null && HttpContext.Current.Request.Cookies["SelectedLanguage"] != null)
					language = HttpContext.Current.Request.Cookies["SelectedLanguage"].Value.Trim();
			}
			catch
			{
			}
			string value;
			if (!string.IsNullOrEmpty(language))
			{
				if (GetPack(language).TryGetValue(key, out value) || (language.IndexOf('-') > 0 && GetPack(language.Substring(0, language.IndexOf('-'))).TryGetValue(key, out value)))
					return value;
			}
			if (GetPack("en").TryGetValue(key, out value) || GetPack("en-us").TryGetValue(key, out value))
				return value;
			return null;
		}

		static Dictionary<string, string> GetPack(string code)
		{
			lock (packs)
			{
				Dictionary<string, string> pack;
				if (packs.TryGetValue(TranslationsPath + code, out pack))
					return pack;
				pack = new Dictionary<string, string>();
				// File names are matched without regard to case, as Translation lowercases them.
				if (Directory.Exists(TranslationsPath))
				{
					foreach (string file in Directory.GetFiles(TranslationsPath, "*.xml"))
					{
						if (!Path.GetFileName(file).Split('.')[0].Equals(code, StringComparison.OrdinalIgnoreCase))
							continue;
						XmlDocument doc = new XmlDocument();
						doc.Load(file);
						foreach (XmlElement e in doc.DocumentElement.SelectNodes("string"))
							pack[e.GetAttribute("key")] = e.InnerText;
						break;
					}
				}
				packs[TranslationsPath + code] = pack;
				return pack;
			}
		}
	}
}
