using System;
using System.Xml;
using System.Web;
using System.Web.Caching;
using System.Collections;
using System.Globalization;

namespace SmarterStats.Config.V3
{
	/// <summary>
	/// Bubble Help file loader for SmarterStats.  The file is loaded the first time the items are requested.
	/// </summary>
	public class BubbleHelpFile
	{
		/// <summary>
		/// The file is read lazily on the first access to Items and never again, even if Load
		/// throws, because the flag is set only after a successful Load; a failed load is retried
		/// on the next access.
		/// </summary>
		private bool loaded;

		GetLocalizedStringDelegate GetLocalizedString;

		/// <summary>
		/// List of bubble help items
		/// </summary>
		public BubbleHelpItem[] Items
		{
			get
			{
				// No lock is held here, so concurrent first accesses may each load the file.
				if(!loaded) 
				{
					Load();
					loaded = true;
				}
				return items;
			}
		}

		private BubbleHelpItem[] items = new BubbleHelpItem[0];
		string filePath = "";
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filePath">File path to load</param>
		/// <param name="getLocalizedStringFunction">Delegate to use for localized strings</param>
		public BubbleHelpFile (string filePath, GetLocalizedStringDelegate getLocalizedStringFunction)
		{
			this.filePath = filePath;
			this.GetLocalizedString = getLocalizedStringFunction;
		}

		/// <summary>
		/// Loads the Bubble Help XML file
		/// </summary>
		public void Load()
		{
			ArrayList arrItems		= new ArrayList();
			XmlTextReader reader	= null;
			BubbleHelpItem curItem	= null;

			try
			{
				reader	= new XmlTextReader(filePath);
				// With a null resolver, external resources such as a DTD are not fetched.
				reader.XmlResolver	= null;

				while(reader.Read())
				{
					// The element name is matched without regard to case, using the invariant
					// culture so the result does not depend on the server locale.
					if(reader.NodeType == XmlNodeType.Element && reader.Name.ToLower(CultureInfo.InvariantCulture) == "bubblehelpitem")
					{
						string itemText		= reader.GetAttribute("Text");
						string itemNav		= reader.GetAttribute("NavigateUrl");

						// Items missing either attribute are silently skipped.
						if (itemText != null && itemNav != null)
						{
							// Only text starting with "@" is treated as a resource key to look up;
							// other text is used as written.
							if (GetLocalizedString != null && itemText.StartsWith("@"))
								itemText = GetLocalizedString(itemText);

							curItem				= new BubbleHelpItem(itemText, itemNav);

							arrItems.Add(curItem);
						}
					}
				}
				// An empty file leaves the previous array unchanged, which is empty on first load.
				if (arrItems.Count > 0)
					items = (BubbleHelpItem[])arrItems.ToArray(typeof(BubbleHelpItem));
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}
	}

	/// <summary>
	/// Data storage class for a bubble help item in SmarterStats
	/// </summary>
	public class BubbleHelpItem
	{
		/// <summary>
		/// Name of item to display
		/// </summary>
		public string name	= "";
		/// <summary>
		/// URL to go to when item is clicked
		/// </summary>
		public string url	= "";

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name">Name</param>
		/// <param name="url">URL</param>
		public BubbleHelpItem (string name, string url)
		{
			this.name = name;
			this.url = url;
		}
	}
}
