/*
 * Stores menu item settings as strings in the control's Attributes, so every read returns
 * attribute text or parses it. Enabled and Visible are parsed with Convert.ToBoolean and default
 * to true when unset. Enabled also reads false when it is unset on the item but set to false on a
 * direct RadMenu or RadMenuItem parent.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using SSWeb.Library.HelperClasses;

namespace Telerik.WebControls {
    /// <summary>
    /// A menu item that keeps every property as a string in Attributes, so an unset property reads
    /// back as null (NavigateUrl as "").
    /// </summary>
    [ToolboxItem(false)]
    public partial class RadMenuItem : BasePageControl {

        #region Constructors

        public RadMenuItem() {
        }

        #endregion

        #region OnInit

        protected override void OnInit(EventArgs e) {

        }
        #endregion

        #region Element Rendering


        public string AccessKey {
            get { return Attributes["AccessKey"]; }
            set { Attributes["AccessKey"] = value; }
        }

        /// <summary>
        /// Overrides the base Text, so reads and writes go to Attributes.
        /// </summary>
        public override string Text {
            get { return Attributes["Text"]; }
            set { Attributes["Text"] = value; }
        }

        public string NavigateUrl {
            get { return Attributes["NavigateUrl"] ?? ""; }
            set { Attributes["NavigateUrl"] = value; }
        }

        public string Target {
            get { return Attributes["Target"]; }
            set { Attributes["Target"] = value; }
        }

        public string ImageUrl {
            get { return Attributes["ImageUrl"]; }
            set { Attributes["ImageUrl"] = value; }
        }

        public string PostBackUrl {
            get { return Attributes["PostBackUrl"]; }
            set { Attributes["PostBackUrl"] = value; }
        }


        public string OnClientClick {
            get { return Attributes["OnClientClick"]; }
            set { Attributes["OnClientClick"] = value; }
        }

        public string Value {
            get { return Attributes["Value"]; }
            set { Attributes["Value"] = value; }
        }

        /// <summary>
        /// Inheritance reaches one level only, because it reads the parent's raw attribute rather
        /// than the parent's Enabled property. An unset item under an unset item under a disabled
        /// menu therefore still reports true.
        /// </summary>
        public bool Enabled {
            get {
                // The setter writes "True" or "False", but other text placed directly in
                // Attributes, such as "yes", makes Convert.ToBoolean throw a FormatException.
                if (Attributes["Enabled"] != null)
                    return Convert.ToBoolean(Attributes["Enabled"]);
                else {
                    if (Parent is RadMenu || Parent is RadMenuItem) {
                        BasePageControl iParent = (BasePageControl)Parent;

                        if (iParent.Attributes["Enabled"] != null && !Convert.ToBoolean(iParent.Attributes["Enabled"]))
                            return false;
                    }

                    return true;
                }
            }
            set { Attributes["Enabled"] = value.ToString(); }
        }

        /// <summary>
        /// Unlike Enabled, Visible ignores the parent and is true unless set.
        /// </summary>
        public bool Visible {
            get {
                if (Attributes["Visible"] != null)
                    return Convert.ToBoolean(Attributes["Visible"]);
                else
                    return true;
            }
            set { Attributes["Visible"] = value.ToString(); }
        }
        #endregion
    }
}
