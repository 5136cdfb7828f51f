/*
 * Reads two client cookies whose values are '|'-separated name=value pairs. ParseTreeToggle merges
 * the STTTState cookie into a per-session dictionary of tree toggle states. GetCookieHashValue
 * returns one named value from the STHashCookie cookie.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using EvbeDex.Common;

namespace EvbeDex.Web
{
    public class CookieParser
    {
        public static void ParseTreeToggle(HttpRequest request, HttpSessionState session)
        {
            // The dictionary is created once per session and kept across calls, so names missing
            // from the cookie keep their earlier state.
            Dictionary<string, bool> tregState = session["TreeToggleState"] as Dictionary<string, bool>;
            if (tregState == null)
            {
                tregState = new Dictionary<string, bool>();
                session["TreeToggleState"] = tregState;
            }
            HttpCookie cookie = request.Cookies["STTTState"];
            if (cookie != null && cookie.Value != null)
            {
                string incookiestate = cookie.Value;
                string[] states = incookiestate.Split('|');
                foreach (string sstate in states)
                {
                    try
                    {
                        if (sstate.Length < 1)
                            continue;
                        // Example: "node1=True|node2=no" sets node1 to true and node2 to false,
                        // since only "true" in any case counts. An entry without '=' throws on
                        // state[1] and is skipped, and in "a=b=c" only "b" is read.
                        string[] state = sstate.Split('=');
                        string name = state[0];
                        string val = state[1].ToLowerInvariant();
                        tregState[name] = val == "true";
                    }
                    catch { }
                }
            }
        }

        public static string GetCookieHashValue(HttpRequest Request, string name)
        {
            HttpCookie cookie = Request.Cookies["STHashCookie"];
            if (cookie != null && cookie.Value != null)
            {
                string[] states = cookie.Value.Split('|');
                foreach (string sstate in states)
                {
                    try
                    {
                        if (sstate.Length < 1)
                            continue;
                        string[] state = sstate.Split('=');
                        string hashName = state[0];
                        string val = state[1];
                        // The first matching entry wins, and its value is returned as written. No
                        // cookie or no match gives an empty string.
                        if (name.EqualsInvariant(hashName))
                            return val;
                    }
                    catch { }
                }
            }
            return "";
        }
    }
}
