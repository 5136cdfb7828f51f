namespace EvbeDex.Web
{
    #region Imports

    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Web.SessionState;

    #endregion

    /// <summary>
    /// A section of the site navigation.
    /// </summary>
    public class NavigationSection
    {
        /// <summary>
        /// Static and shared by every session; lookups use lower-case keys, so sections must be
        /// added under lower-case names.
        /// </summary>
        public static Dictionary<string, NavigationSection> Navigation = new Dictionary<string, NavigationSection>();
        
        public delegate bool CheckRequirementsDelegate(string[] requirements);

        /// <summary>
        /// Replace this to return the current user's role; the default always returns "User".
        /// </summary>
        public static GetUserTypeDelegate GetUserType = GetUserDefault;
        public delegate string GetUserTypeDelegate();

        #region Properties
        /// <summary>
        /// The list of PanelBarItems that are
        /// available for this Navigation section.
        /// </summary>
        public List<string> PanelBarTemplates = new List<string>();

        /// <summary>
        /// The language code that corresponds to
        /// the language file this page is associated with
        /// </summary>
        public string LanguageEntry = "";

        /// <summary>
        /// The URL of this section
        /// </summary>
        public string PageURL = "";

        /// <summary>
        /// The authentication type associated with this section
        /// </summary>
        public string Type = "";

        /// <summary>
        /// The name of this section
        /// </summary>
        public string SectionName = "";

        /// <summary>
        /// If this user type (Admin, AtAccountMax) is in the default section, 
        /// then place it here for easy listing
        /// </summary>
        public string DefaultForRole = "";

        /// <summary>
        /// The requirements that must appear in the CheckRequirements delegate and return true
        /// </summary>
        public string[] Requirements = new string[0];

        #endregion

        /// <summary>
        /// Initializes a new instance of the Navigation class
        /// </summary>
        public NavigationSection(bool isSplitter, string type)
        {
            IsSplitter = isSplitter;
            Type = type;


        }

        /// <summary>
        /// Initializes a new instance of the Navigation class for a page in the site.
        /// </summary>
        /// <param name="lang">The language code that corresponds to the
        /// language file this page is associated with</param>
        /// <param name="name">The name that is associated with this object for display purposes</param>
        /// <param name="type">The authentication type string that corresponds to a type of account (Admin, Max, User, etc)</param>
        /// <param name="url">The URL of this section</param>
        /// <param name="panelBarTemplates">A comma delimited list of files that correspond to PanelBar ASCX files</param>
        public NavigationSection(string lang, string name, string type, string url, string panelBarTemplates)
        {
            // break down the PanelBarEntries, and place them in this list (send in only ONE id)
            foreach (string st in panelBarTemplates.Split(','))
            {
                // Only non-empty entries ending in ".ascx" are kept; anything else is dropped
                // without notice.
                string trimmedST = st.Trim();
                if (trimmedST.Length > 0 && trimmedST.EndsWith(".ascx"))
                    PanelBarTemplates.Add(trimmedST);
            }

            Type = type;
            LanguageEntry = lang;
            SectionName = name;
            PageURL = url;
        }

        #region Splitter Navbar

        public bool IsSplitter = false;

        private static string GetUserDefault()
        {
            return "User";
        }

        public event CheckRequirementsDelegate CheckRequirements;

        public bool FireCheckRequirements()
        {
            // A section with no handlers attached always passes its requirements.
            if (CheckRequirements == null)
                return true;
            else
                return CheckRequirements(Requirements);
        }

        #endregion


        /// <summary>
        /// Sets the current section in the session (for persitant navigation objects)
        /// </summary>
        /// <param name="Session">The session to save it to</param>
        /// <param name="sectionName">The name of the section object you want to set it to</param>
        public static void SetCurrentSection(HttpSessionState Session, string sectionName)
        {
            // if it's loading the first time, set it to the default page
            if (sectionName == "default")
            {
                // "default" sets the section only on first use and leaves an existing choice
                // untouched.
                if (Session["NavigationSessionCurrent"] != null)
                    return;
                else
                    Session["NavigationSessionCurrent"] = GetDefaultSection().SectionName;
            }
            else
                Session["NavigationSessionCurrent"] = sectionName;
        }

        /// <summary>
        /// Returns the default section based on what the account's user type is
        /// </summary>
        /// <returns>The navigation object for the default section</returns>
        public static NavigationSection GetDefaultSection()
        {
            string type = GetUserType().ToLowerInvariant();

            //check if there's a section that has THIS as a default (much faster)
            foreach (NavigationSection n in Navigation.Values)
            {
                // The role is lower-cased, so DefaultForRole matches through EqualsInvariant,
                // which is not shown here.
                if (!String.IsNullOrEmpty(n.DefaultForRole) && n.DefaultForRole.EqualsInvariant(type))
                    return n;
            }

            //go look through and find one that has it in the list (not specified, but good guess)
            foreach (NavigationSection n in Navigation.Values)
            {
                // Type is a "|"-separated role list; wrapping both sides in "|" matches whole
                // entries only, e.g. "Admin|User" contains "|user|" but not "|use|".
                if (("|" + n.Type + "|").IndexOfInvariant("|" + type + "|") != -1)
                    return n;
            }

            // Returns null when no section fits the role; callers that read a member from the
            // result then throw.
            return null;
        }

        /// <summary>
        /// Returns the current section based on the session variable
        /// </summary>
        /// <param name="Session">The session to grab the value from</param>
        /// <returns>A navigation object of the current section</returns>
        public static NavigationSection GetCurrentSection(HttpSessionState Session)
        {
            string sectionName = (string)Session["NavigationSessionCurrent"];

            // A stale or unknown section name falls back to the role's default section.
            if (sectionName == null || !Navigation.ContainsKey(sectionName.ToLower()))
                return GetDefaultSection();

            return Navigation[sectionName.ToLower()];
        }

        /// <summary>
        /// Gets the name of the current section being displayed
        /// </summary>
        /// <param name="Session">The session variable</param>
        /// <returns>A string value of the current section</returns>
        public static string GetCurrentSectionName(HttpSessionState Session)
        {
            // Throws when no current or default section exists.
            return GetCurrentSection(Session).SectionName;
        }

        /// <summary>
        /// Gets the current section's language code
        /// </summary>
        /// <param name="Session">The session variable to grab</param>
        /// <returns>A string value of the language code for the current section</returns>
        public static string GetCurrentSectionLanguage(HttpSessionState Session)
        {
            return GetCurrentSection(Session).LanguageEntry;
        }

        /// <summary>
        /// Gets the current section's page where we should redirect to 
        /// (i.e. to send them after sucessful login)
        /// </summary>
        /// <param name="Session">The session variable</param>
        /// <returns>The string value of the redirect url to use</returns>
        public static string GetRedirectURL(HttpSessionState Session)
        {
            return GetCurrentSection(Session).PageURL;
        }
    }
}
