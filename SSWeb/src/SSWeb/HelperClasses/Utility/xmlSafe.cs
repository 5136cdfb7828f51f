/*
 * Escapes and unescapes the characters &, ', < and > for XML text with plain string replacement.
 */
using System;

namespace SSWeb.HelperClasses.Utility
{
    public class xmlSafe
    {
        private xmlSafe()
        { }

        #region public methods

        public static string toXML(string tmpString)
        {
            // & is replaced first, so the ampersands added by the later entities are not escaped a
            // second time.
            return tmpString.Replace("&", "&amp;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;");

        }

        public static string fromXML(string tmpString)
        {
            // &amp; is decoded last, so "&amp;lt;" becomes "&lt;" rather than "<", which reverses
            // toXML exactly.
            return tmpString.Replace("&apos;", "'").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
        }

        #endregion
    }
}
