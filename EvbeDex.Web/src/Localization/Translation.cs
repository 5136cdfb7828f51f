/*
 * Finds translation packs as XML files in App_Data/Translations, keeps the sorted list in the
 * shared HttpRuntime cache, and picks the translation for the current request. GetAll reads the
 * cache and falls back to LoadAll, which rebuilds the list under a lock. GetDictionary keys that
 * list by lowercased language code for the CurrentTranslation getter. That getter checks the
 * SelectedLanguage cookie, then the browser's languages, then English, then the first pack. The
 * setter writes the cookie that later requests read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Web;
using System.Web.Caching;

namespace EvbeDex.Web.Localization
{
	public class Translation : IComparable<Translation>
	{
		/// <summary>
		/// Key under which the translation list is stored in the application-wide HttpRuntime
		/// cache.
		/// </summary>
		private const string cachekey = "C0C8488B-BF0F-4e7a-A06E-7C0C0B9F6346";

		public string Filename;
		public string EnglishName;
		public string NativeName;
		public string LanguageCode;

		public string FullDisplayName
		{
			get
			{
				// Under a right-to-left UI culture the code comes first, so EnglishName "French"
				// with code "fr" gives "fr - French" instead of "French (fr)".
				if (System.Threading.Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft == true)
				{
					return string.Format("{1} - {0}", this.EnglishName, this.LanguageCode);
				}
				
				return string.Format("{0} ({1})", this.EnglishName, this.LanguageCode);
			}
		}


		/// <summary>
		/// Gets a dictionary of languages, where the Language Code is the key
		/// </summary>
		public static Dictionary<string, Translation> GetDictionary()
		{
			Dictionary<string, Translation> dictionary = new Dictionary<string, Translation>();
			foreach (Translation translation in GetAll())
			{
				// Codes are already lowercased by LoadAll, so a later pack with the same code
				// replaces an earlier one.
				dictionary[translation.LanguageCode.ToLowerInvariant()] = translation;
			}
			return dictionary;
		}


		/// <summary>
		/// Gets a list of available languages pack
		/// </summary>
		public static List<Translation> GetAll()
		{
			Cache theCache = HttpRuntime.Cache;
			List<Translation> languages = theCache[cachekey] as List<Translation>;
			// A miss happens on first use, after the sliding expiry, or after the directory
			// dependency drops the entry.
			if (languages == null)
			{
				languages = LoadAll(theCache);
			}
			return languages;
		}


		static object locker = new object();

		private static List<Translation> LoadAll(System.Web.Caching.Cache theCache)
		{
			List<Translation> languages = null;
			lock (locker)
			{
				// Checked again inside the lock so threads that waited do not rescan the directory
				// after another thread has filled the cache.
				languages = theCache[cachekey] as List<Translation>;
				if (languages != null)
				{
					return languages;
				}
				languages = new List<Translation>();

				DirectoryInfo di = new DirectoryInfo(WebPath.PhysicalAppPath + "App_Data/Translations");
				foreach (FileInfo fi in di.GetFiles("*.xml"))
				{
					Translation translation = new Translation();
					translation.Filename = fi.Name;
					// The code is the file name up to its first dot, so "pt-BR.xml" gives "pt-br".
					translation.LanguageCode = fi.Name.Split('.')[0].ToLowerInvariant();
					translation.NativeName = translation.LanguageCode;
					translation.EnglishName = translation.LanguageCode;
					// If CultureInfo rejects the code, the exception is swallowed and both names
					// stay equal to the code.
					try
					{
						CultureInfo info = new CultureInfo(translation.LanguageCode);
						translation.NativeName = info.NativeName;
						translation.EnglishName = info.EnglishName;
					}
					catch
					{
					}
					languages.Add(translation);
				}

				// Sorting by EnglishName happens before caching, so every caller gets the same
				// order. The entry expires after 15 minutes without use or when the directory
				// changes.
				languages.Sort();

				// Caching...
				theCache.Insert(cachekey,
					languages,
					new System.Web.Caching.CacheDependency(WebPath.PhysicalAppPath + "App_Data/Translations"),
					Cache.NoAbsoluteExpiration,
					new TimeSpan(0, 15, 0)
					);
			}
			return languages;
		}


		public string UICultureName
		{
			get
			{
				HttpCookie ck = null;
				if (HttpContext.Current != null && HttpContext.Current.Request != null)
				{
					try
					{
						ck = HttpContext.Current.Request.Cookies["SelectedLanguage"];
					}
					catch
					{
					}
				}
				// A non-empty cookie takes priority over the browser's Accept-Language list.
				if (ck != null && ck.Value.Trim() != "")
				{
					return ck.Value;
				}

				if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.UserLanguages != null)
				{
					string[] userLanguages = HttpContext.Current.Request.UserLanguages;
					foreach (string rawLang in userLanguages)
					{
						// The loop returns on its first pass, so only the first browser language
						// is used, with any ";q=" part removed.
						string l = rawLang.Split(';')[0].ToLowerInvariant().Trim();
						return l;
					}
				}

				return "en-US";
			}
		}

		/// <summary>
		/// Gets or sets the current translation based on the language cookie or the browser's preferred languages
		/// </summary>
		/// <returns>The matching translation, an English or first available one, or null when none exist</returns>
		public static Translation CurrentTranslation
		{
			get
			{
				Translation translation = null;
				HttpCookie ck = null;

				// Build the cache
				Dictionary<string, Translation> locales = GetDictionary();
				// With no XML files the getter returns null, and callers must handle it.
				if (locales.Count == 0)
				{
					// If we don't have any translations, no need to go any further.
					return null;
				}

				if (HttpContext.Current != null && HttpContext.Current.Request != null)
				{
					try
					{
						ck = HttpContext.Current.Request.Cookies["SelectedLanguage"];
					}
					catch
					{
					}
				}
				if (ck != null && ck.Value.Trim() != "")
				{
					// First, try by entire value
					if (locales.TryGetValue(ck.Value.ToLowerInvariant(), out translation) == true)
					{
						return translation;
					}
					// Secondly, try by first component (dash is used as a divider)
					if (ck.Value.IndexOf('-') > 0 && locales.TryGetValue(ck.Value.ToLowerInvariant().Substring(0, ck.Value.IndexOf('-')), out translation) == true)
					{
						return translation;
					}
				}

				if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.UserLanguages != null)
				{
					foreach (string rawLang in HttpContext.Current.Request.UserLanguages)
					{
						// Each browser language is tried in order, but only as an exact code, with
						// no prefix fallback.
						string l = rawLang.Split(';')[0].ToLowerInvariant().Trim();
						if (locales.TryGetValue(l, out translation) == true)
						{
							return translation;
						}
					}
				}

				// Finally, if everything is null, try "en".
				if (locales.TryGetValue("en", out translation) == true)
				{
					return translation;
				}
				// If neither English code matches, the first entry of the sorted list is returned.
				// The list is not empty because of the count check above.
				if (locales.TryGetValue("en-us", out translation) == true)
				{
					return translation;
				}

				// Otherwise return the first available translation
				return GetAll()[0];
			}

			set
			{
				if (HttpContext.Current != null && HttpContext.Current.Response != null)
				{
					// The path "/" and ten-year expiry make the stored code reach the getter on
					// later requests across the whole site.
					HttpCookie ck = new HttpCookie("SelectedLanguage", value.LanguageCode);
					ck.Path = "/";
					ck.Expires = DateTime.UtcNow.AddYears(10);
					HttpContext.Current.Response.Cookies.Add(ck);
				}
			}
		}


		#region IComparable<Translation> Members

		/// <summary>
		/// CompareTo
		/// </summary>
		/// <param name="other">Translation</param>
		/// <returns>Int</returns>
		public int CompareTo(Translation other)
		{
			// Comparison uses the current culture's string ordering of EnglishName.
			return this.EnglishName.CompareTo(other.EnglishName);
		}

		#endregion
	}
}
