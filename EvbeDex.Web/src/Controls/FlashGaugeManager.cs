/*
 * Loads a gateway script into the page and refreshes client-side gauges on a repeating AJAX timer.
 * Callers fill Data with named values and map each gauge control in Gauges to one of those names;
 * on every timer tick each gauge receives its current value through a startup script. Child
 * controls are built during OnInit, so the timer and script tag exist before the rest of the page
 * lifecycle runs.
 */
namespace EvbeDex.Web.Controls
{
    #region Imports

    using System;
    using System.ComponentModel;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Collections.Generic;

    #endregion

    [
    ToolboxData("<{0}:FlashGaugeManager runat=server></{0}:FlashGaugeManager>")
    ]
    public class FlashGaugeManager : WebControl, INamingContainer
    {
        /// <summary>
        /// The two tags differ only in the file they load, and CreateChildControls picks one by
        /// whether the request came over HTTPS.
        /// </summary>
        private string scriptStringHttp = "<script type=\"text/javascript\" src=\"JavaScriptFlashGateway.js\"></script>";
        private string scriptStringHttps = "<script type=\"text/javascript\" src=\"JavaScriptFlashGatewayHttps.js\"></script>";

        private Dictionary<string, long> _data;
        private Dictionary<WebControl, string> _gauges;

        private Timer _ajaxTimer;

        private int interval;

        public FlashGaugeManager()
        {
            _data = new Dictionary<string, long>();
            _gauges = new Dictionary<WebControl, string>();
            // Timer period in milliseconds, so the default refreshes every two seconds.
            interval = 2000;
        }

        [
        Browsable(false)
        ]
        public Dictionary<string, long> Data
        {
            get
            {
                return _data;
            }
        }

        [
        Browsable(false)
        ]
        public Dictionary<WebControl, string> Gauges
        {
            get
            {
                return _gauges;
            }
        }

        [
        Browsable(false)
        ]
        public int Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
            }
        }

        /// <summary>
        /// Runs from OnInit through EnsureChildControls, so Interval is copied into the timer only
        /// once; a change to Interval after OnInit does not reach the running timer.
        /// </summary>
        protected override void CreateChildControls()
        {
            if (Page.Request.IsSecureConnection)
            {
                Controls.Add(new LiteralControl(scriptStringHttps));
            }
            else
            {
                Controls.Add(new LiteralControl(scriptStringHttp));
            }

            _ajaxTimer = new Timer();
            _ajaxTimer.Tick += new EventHandler<EventArgs>(_ajaxTimer_Tick);
            _ajaxTimer.ID = "_ajaxTimer";
            _ajaxTimer.Enabled = true;
            _ajaxTimer.Interval = interval;
            Controls.Add(_ajaxTimer);

            ChildControlsCreated = true;
        }

        void _ajaxTimer_Tick(object sender, EventArgs e)
        {
            // Each gauge's value string is used as a key into Data, so a name missing from Data
            // throws KeyNotFoundException.
            foreach (KeyValuePair<WebControl, string> gauge in Gauges)
            {
                // The gauge ID is used in both the script key and the client function name, e.g. a
                // gauge with ID "g1" whose value maps to 42 emits sendData_g1("42"); two gauges
                // with the same ID would share one key.
                ScriptManager.RegisterStartupScript(Page, Page.GetType(), "sendData_" + gauge.Key.ID, "sendData_" + gauge.Key.ID + "(\"" + Data[gauge.Value] + "\");", true);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }
   }
}
