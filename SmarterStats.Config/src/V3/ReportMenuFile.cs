/*
 * Reads a report menu XML file into sections of report links. Load goes through treeviewnode
 * elements in document order. A node with Text and no ReportID starts a new section, and a node
 * with ReportID adds an item to the current section. Texts that begin with "@" are passed to the
 * optional localization delegate. Sections that end up with no items are dropped, and so are any
 * items that appear before the first section header. ReportSections calls Load the first time it
 * is read.
 */
using System;
using System.Collections;
using System.Xml;
using System.Web.UI.WebControls;

namespace SmarterStats.Config.V3
{
    public delegate string GetLocalizedStringDelegate(string stringID);

    public class ReportMenuFile
    {
        /// <summary>
        /// Only the ReportSections getter sets this flag. If Load throws, it stays false, so the
        /// next read tries again.
        /// </summary>
        private bool loaded = false;
        private ReportMenuSection[] reportSections = new ReportMenuSection[0];
        public ReportMenuSection[] ReportSections
        {
            get
            {
                //lazy load the text nodes
                if (!loaded)
                {
                    Load();
                    loaded = true;
                }
                return reportSections;
            }
        }
        private string filePath = "";
        private GetLocalizedStringDelegate GetLocalizedString = null;

        public ReportMenuFile(string filePath, GetLocalizedStringDelegate getLocalizedStringFunction)
        {
            this.filePath = filePath;
            this.GetLocalizedString = getLocalizedStringFunction;
        }

        public void Load()
        {
            System.Xml.XmlTextReader r = null;
            ReportMenuSection sect = null;
            ArrayList items = new ArrayList();
            ArrayList sections = new ArrayList();

            try
            {
                r = new System.Xml.XmlTextReader(filePath);

                while (r.Read())
                {
                    // Element names are compared case-insensitively, but the ReportID and Text
                    // attribute lookups are case-sensitive.
                    if (r.NodeType == XmlNodeType.Element && r.Name.ToLower(System.Globalization.CultureInfo.InvariantCulture) == "treeviewnode")
                    {
                        string reportId = r["ReportID"];
                        string reportText = r.GetAttribute("Text");
                        if (reportId == null)
                        {
                            //either a new section or a text node
                            if (reportText != null)
                            {
                                //save the old section and item
                                if (sect != null)
                                {
                                    // The previous section is kept only if it collected items.
                                    // Items gathered while sect is still null are never saved.
                                    if (items.Count > 0)
                                    {
                                        sect.reportItems = (ReportMenuFileItem[])items.ToArray(typeof(ReportMenuFileItem));
                                        sections.Add(sect);
                                    }
                                }

                                if (GetLocalizedString != null)
                                {
                                    if (reportText.StartsWith("@"))
                                    {
                                        reportText = GetLocalizedString(reportText);
                                    }
                                }
                                // Clearing is safe because ToArray has already copied the items
                                // into the saved section.
                                items.Clear();
                                sect = new ReportMenuSection(reportText);
                            }
                        }
                        else
                        {
                            //either a report or a section(if no section or first section listed)
                            if (reportText == null)
                            {
                                // A report without Text gets a resource key built from its ID; for
                                // example, ID "SEO" gives "@ReportItem_SEO".
                                reportText = "@ReportItem_" + reportId;
                            }
                            if (GetLocalizedString != null)
                            {
                                if (reportText.StartsWith("@"))
                                {
                                    reportText = GetLocalizedString(reportText);
                                }
                            }
                            items.Add(new ReportMenuFileItem(reportText, reportId));
                        }
                    }
                }

                //save the remaining section and items
                if (sect != null)
                {
                    if (items.Count > 0)
                    {
                        sect.reportItems = (ReportMenuFileItem[])items.ToArray(typeof(ReportMenuFileItem));
                        sections.Add(sect);
                    }
                }

                // The section array is replaced only after the whole file is read. On an exception
                // the reader is closed, the old array stays, and the exception propagates.
                reportSections = (ReportMenuSection[])sections.ToArray(typeof(ReportMenuSection));
            }
            finally
            {
                if (r != null)
                {
                    r.Close();
                }
            }
        }
    }

    public class ReportMenuSection
    {
        public string name = "";
        /// <summary>
        /// Stays null until Load assigns it. Sections returned by ReportSections always have at
        /// least one item.
        /// </summary>
        public ReportMenuFileItem[] reportItems = null;
        public ReportMenuSection(string name)
        {
            this.name = name;
        }
    }

    public class ReportMenuFileItem
    {
        public string name = "";
        public string reportId = "";
        public ReportMenuFileItem(string name, string reportId)
        {
            this.name = name;
            this.reportId = reportId;
        }
    }
}
