/*
 * Static helpers used across the web app: joining values, rate-limited error mail, column totals,
 * input character checks, quote doubling for SQL text, loading a site's valid date range into the
 * session, adding line-break hints to long strings, and reading the largest configured row option.
 * Both SendErrorEmail overloads go through FloodDetection_ShouldSend. It keeps one process-wide
 * table, guarded by floodHTLock, that blocks a repeat of the same subject and body for an hour.
 */
using System;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Text.RegularExpressions;
using SmarterStats.Config;
using Abderaware.Net;
using Abderaware.Net.Mime;
using System.Collections;

namespace SSWeb.HelperClasses.Utility
{
    public class GEN_Functions
    {
        public GEN_Functions()
        {
        }

        private static object floodHTLock = new object();
        /// <summary>
        /// Maps subject plus body hash to the time after which that message may be sent again. It
        /// is created on first use under floodHTLock, and its entries are overwritten, never
        /// removed.
        /// </summary>
        private static Hashtable floodHT;
        /// <summary>
        /// Puts chr between items, so {1, "a", null} with "," gives "1,a,". A null item adds
        /// nothing after its separator, and an empty array gives "".
        /// </summary>
        public static string CsvMaker(object[] arr, string chr)
        {
            StringBuilder res = new StringBuilder();
            bool first = true;
            foreach(object obj in arr)
            {
                if(first)
                {
                    res.Append(obj);
                    first = false;
                }
                else
                    res.Append(chr + obj);
            }
            return res.ToString();
        }

        /// <summary>
        /// The key is the subject followed by the body's hash code, so two bodies with the same
        /// hash share an entry. A new or expired key records now plus 60 minutes and returns true;
        /// for example, a message sent at 10:00 is held back until 11:00. Any exception, such as a
        /// null body, returns true, so the method leans toward sending.
        /// </summary>
        public static bool FloodDetection_ShouldSend(string subject, string body)
        {
            try
            {
                lock (floodHTLock)
                {
                    if (floodHT == null)
                        floodHT = new Hashtable();
                    string key = subject + body.GetHashCode().ToString();
                    object val = floodHT[key];
                    if (val == null)
                    {
                        floodHT[key] = DateTime.Now.AddMinutes(60);
                        return true;
                    }
                    DateTime oldDate = (DateTime)floodHT[key];
                    if (oldDate < DateTime.Now)
                    {
                        floodHT[key] = DateTime.Now.AddMinutes(60);
                        return true;
                    }
                    return false;
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// This overload runs only when ProblemEmailAddress is not empty. It joins user info and
        /// message with a space and passes that same text as both HtmlMessage arguments. Sender and
        /// recipient are both the problem address.
        /// </summary>
        public static void SendErrorEmail(string subject, string errorMessage, string errorUserInfo)
        {
            try
            {
                ConfigSettings settings = AppConfigFile.Settings;
                string errorBody = errorUserInfo + " " + errorMessage;
                if (settings.ProblemEmailAddress != "")
                {
                    if (FloodDetection_ShouldSend(subject, errorBody))
                    {
                        HtmlMessage mail = new HtmlMessage(errorBody, errorBody);
                        MessageBase.LicenseKey = "XXXX-XXXX-XXXX-XXXX";

                        Smtp m = new Smtp();
                        Smtp.LicenseKey = "XXXX-XXXX-XXXX-XXXX";
                        mail.To = settings.ProblemEmailAddress;
                        mail.Subject = subject;
                        mail.From = settings.ProblemEmailAddress;
                        try
                        {
                            // DefaultSMTPServer can be host:port. For example, "mail.local:587"
                            // connects to port 587, while a bare host uses port 25. A value with
                            // more than one colon goes to the bare-host branch whole, and a
                            // non-numeric port throws and is logged below.
                            string[] connectParts = settings.DefaultSMTPServer.Split(':');
                            if (connectParts.Length == 2)
                                m.Connect(connectParts[0], int.Parse(connectParts[1]), 5);
                            else
                                m.Connect(settings.DefaultSMTPServer, 25, 5);

                            m.SendMessage(mail, 10);
                        }
                        catch (Exception eMail)
                        {
                            Log.Trace("Email failed to send to " + mail.To + ": " + subject + ": " + eMail.ToString());
                        }
                        finally
                        {
                            // Disconnect runs even when Connect failed. Anything it throws is
                            // absorbed by the outer catch.
                            m.Disconnect();
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// This overload is gated on the SendProblemEmails flag rather than on the address. The
        /// body goes in as the second HtmlMessage argument, with a fixed notice as the first.
        /// </summary>
        public static void SendErrorEmail(string subject, string errorBody)
        {
            try
            {
                ConfigSettings settings = AppConfigFile.Settings;
                if (settings.SendProblemEmails)
                {
                    if (FloodDetection_ShouldSend(subject, errorBody))
                    {
                        HtmlMessage mail = new HtmlMessage("You must enable html emails to see the email properly", errorBody);
                        MessageBase.LicenseKey = "XXXX-XXXX-XXXX-XXXX";

                        Smtp m = new Smtp();
                        Smtp.LicenseKey = "XXXX-XXXX-XXXX-XXXX";
                        mail.To = settings.ProblemEmailAddress;
                        mail.Subject = subject;
                        mail.From = settings.ProblemEmailAddress;
                        try
                        {
                            string[] connectParts = settings.DefaultSMTPServer.Split(':');
                            if (connectParts.Length == 2)
                                m.Connect(connectParts[0], int.Parse(connectParts[1]), 5);
                            else
                                m.Connect(settings.DefaultSMTPServer, 25, 5);

                            m.SendMessage(mail, 10);
                        }
                        catch (Exception eMail)
                        {
                            Log.Trace("Email failed to send to " + mail.To + ": " + subject + ": " + eMail.ToString());
                        }
                        finally
                        {
                            m.Disconnect();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds up the column as Int64. A DBNull cell makes Convert.ToInt64 throw, and the
        /// exception reaches the caller.
        /// </summary>
        public static long TotalColumns(System.Data.DataTable dt, string colName)
        {
            long c = 0; 
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                c += System.Convert.ToInt64(dr[colName]);
            }
            return c;
        }
        public static long TotalColumns(System.Data.DataRow[] drRow, string colName)
        {
            long c = 0;
            foreach (System.Data.DataRow dr in drRow)
            {
                c += System.Convert.ToInt64(dr[colName]);
            }
            return c;
        }
        public static bool ValidateEmail(String email)
        {
            Regex regExp = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
            return regExp.IsMatch(email);
        }
        /// <summary>
        /// Rejects any listed punctuation, apostrophe included. retError is written only on
        /// failure. Parse_ValidateName below uses the same set without the apostrophe.
        /// </summary>
        public static bool Parse_ValidateChar(string tmpStr, ref string retError)
        {
            if (tmpStr.IndexOfAny(@"~`!@#$%^&*()+={[}]:;""'<>?/\|".ToCharArray()) > -1)
            {
                retError = "invalid characters";
                return false;
            }
            return true;
        }
        public static bool Parse_ValidateName(string tmpStr)
        {
            if (tmpStr.IndexOfAny(@"~`!@#$%^&*()+={[}]:;""<>?/\|".ToCharArray()) > -1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Handles one quote kind. If any apostrophe is present, apostrophes are doubled and double
        /// quotes stay. Otherwise each double quote becomes two apostrophes.
        /// </summary>
        public static string SqlSafe(string tmpStr)
        {
            
            if (tmpStr.IndexOf("'") > -1)
            {
                tmpStr = tmpStr.Replace("'", "''");
            }
            else if (tmpStr.IndexOf("\"") > -1)
            {
                tmpStr = tmpStr.Replace("\"", "''");
            }
            return tmpStr;
        }
        /// <summary>
        /// Runs valid_dates for the site on its server. It stores the first row's DateStart and
        /// DateStop in the session, along with the load time and site ID. If the query throws, both
        /// dates are stored as 0. A result table with no rows throws on the row 0 access.
        /// </summary>
        public static void GetStatsDates(int siteID)
        {
            System.Data.DataTable dt = null;
            string sql = "Select * from valid_dates(" + siteID + ")";
            ConfigSite site = SmarterStats.Config.ConfigSite.GetOne(siteID);
            try
            {
                dt = ServiceCommunication.ExecuteQuery(site.GetServer().IP,sql,
                XmlAppSettings.QueryTimeoutSeconds * 1000).TableData;
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
                HttpContext.Current.Session["statsDatesLoaded"] = DateTime.Now;
                HttpContext.Current.Session["statsDatesSiteID"] = siteID;
                HttpContext.Current.Session["statsStartDate"] = 0;
                HttpContext.Current.Session["statsEndDate"] = 0;
            }

            if (dt != null)
            {
                HttpContext.Current.Session["statsDatesLoaded"] = DateTime.Now;
                HttpContext.Current.Session["statsDatesSiteID"] = siteID;
                HttpContext.Current.Session["statsStartDate"] = dt.Rows[0]["DateStart"];
                HttpContext.Current.Session["statsEndDate"] = dt.Rows[0]["DateStop"];
                long dateStart = (long)dt.Rows[0]["DateStart"];
                long dateEnd = (long)dt.Rows[0]["DateStop"];
            }
        }
        /// <summary>
        /// With encode set, a &lt;wbr /&gt; hint goes before each /, + and _, and the result is
        /// trimmed, so "a/b_c" becomes "a&lt;wbr /&gt;/b&lt;wbr /&gt;_c". A null s throws inside
        /// the try, and null is returned.
        /// </summary>
        public static string SplitString(string s, int len, bool encode)
        {
            try
            {
                if (encode)
                {
                    s = s.Replace("/", "<wbr />/").Replace("+", "<wbr />+").Replace("_", "<wbr />_").Trim();
                }
                // A leading "&nbsp;" is stripped only when more text follows it, so a bare
                // "&nbsp;" is kept. The len argument is not used.
                if (s.ToLower().StartsWith("&nbsp;") && s.Length > 6)
                {
                    s = s.Substring(6);
                }
                return s;
            }
            catch
            {
                return s;
            }
        }

        /// <summary>
        /// Returns the largest entry in the comma-separated RowOptionsList, so "25,100,50" gives
        /// 100. There is no catch, so an empty or non-numeric entry makes int.Parse throw to the
        /// caller.
        /// </summary>
        public static int GetMaxRowOption()
        {
            ConfigSettings settings = AppConfigFile.Settings;
            string[] options = settings.RowOptionsList.Split(',');
            int max = 0;
            bool first = true; 
            foreach (string option in options)
            {
                if (first)
                {
                    max = int.Parse(option);
                    first = false;
                }
                else if (int.Parse(option) > max)
                {
                    max = int.Parse(option);
                }
            }

            return max;
        }

    }
}
