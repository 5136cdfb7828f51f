/*
 * Builds an HTML diagnostic report of the web host's environment and shows it in the Results label
 * on every request. CheckAll appends sections to one StringBuilder, each opened by GetTableStart
 * and closed by GetTableEnd, with one GetRow call per check. The checks cover runtime and DirectX
 * versions, the product version, locale and date formats, the current Windows account,
 * read/write/delete rights on five application folders, and outbound HTTP reach. Each check runs
 * inside its own try block, so an error becomes a Failed or Skipped row instead of stopping the
 * report.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Xml.Schema;
using EvbeDex.Common;
using SmarterStats;
using SSWeb.HelperClasses;
using System.Text;
using System.Reflection;

namespace SSWeb.Admin
{
    public class frmSelfDiagnostic : CustomPage
    {
        protected System.Web.UI.HtmlControls.HtmlImage picAbout;
        protected System.Web.UI.WebControls.Label Results;

        #region Web Form Designer generated code

        /// <summary>
        /// Only the Load handler is attached here. Because Page_Load has no IsPostBack check, the
        /// report is rebuilt on postbacks too.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
		#endregion
        /// <summary>
        /// The master is cast to the V5 Inner master to hide its title bar, so this page must be
        /// hosted by that master or the cast throws. The about image path is built from the
        /// application root and the current theme name.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            ((EvbeDex.MasterPages.V5.Inner)Master).HideTitleBar = true;

            picAbout.Src = EvbeDex.Web.WebPath.HttpAbsoluteRootPath + "App_Themes/" + Page.Theme + "/Images/Stats/About.gif";
            // The report is generated synchronously, so slow network checks further down delay the
            // whole page.
            CheckAll();
        }

        public void CheckAll()
        {
            // filename and the three flags are reused by every folder check. Each folder's checks
            // assign all three flags on every path before testing them, as the definite-assignment
            // rule requires.
            string filename;
            bool read, write, delete;

            StringBuilder sb = new StringBuilder();
            sb.Append(GetTableStart("Version Checks"));
            #region Check for .Net Framework
            // This row is appended as passed unconditionally, before any version is read.
            sb.Append(GetRow("OK", "Microsoft .Net Framework Mapping Test", "", false));
            try
            {
                // GetSystemVersion returns a string with a leading v, such as v1.1.4322, and
                // Substring(1) drops it so Version can parse 1.1.4322. That value compares greater
                // than 1.1 because a defined build number ranks above an undefined one, so a 1.1
                // runtime passes.
                string versionInfo = System.Runtime.InteropServices.RuntimeEnvironment.GetSystemVersion();
                Version ParsedVersion = new Version(versionInfo.Substring(1));
                Version Need1_1 = new Version(1, 1);

                if (ParsedVersion > Need1_1)
                    sb.Append(GetRow("OK", "Microsoft .Net Framework Version - " + versionInfo, "", false));
                else
                    sb.Append(GetRow("Failed", "Microsoft.Net Framework Version", "This product requires Microsoft.Net 1.1 in order to run.  This site, however is mapped to version " + versionInfo + ".  You need to update the Framework version before this product will run correctly.", true));
            }
            catch (Exception ex)
            {
                // Any parse or lookup error lands here, with its message shown in the notes.
                sb.Append(GetRow("Failed", "Microsoft.Net Framework Version", "The Microsoft.Net Framework version could not be obtained.  The reason for this is " + ex.Message, true));
            }
            #endregion
            #region Check for DirectX
            try
            {
                // The key is opened read-only. A missing key yields null and a Failed row, while a
                // registry access error goes to the outer catch and produces a Skipped row.
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\DirectX", false);

                if (registryKey == null)
                {
                    sb.Append(GetRow("Failed", "DirectX Version - Undetected", "SmarterStats requires at least DirectX 8.0 in order to properly render charts.  You may update your version of DirectX by using Windows Update." , true));
                }
                else
                {
                    // A missing Version value comes back as the supplied default, which is
                    // reported as a plain list item rather than a table row.
                    string DXVersion = (string) registryKey.GetValue("Version", "Not Installed");
                    if (DXVersion == "Not Installed")
                    {
                        sb.AppendFormat("<li>DirectX UNDETECTED: <font color=red>**FAIL**</font></li>");
                    }
                    else
                    {
                        try
                        {
                            Version DXActual = new Version(DXVersion);
                            Version DXNeed = new Version(4, 8);
                            if (DXActual >= DXNeed)
                                sb.Append(GetRow("OK", string.Format("DirectX Version - {1}.{2} - v{0}", DXVersion, DXActual.Minor, DXActual.Build), "", false));
                            else
                                sb.Append(GetRow("Failed", string.Format("DirectX Version - {1}.{2} - v{0}", DXVersion, DXActual.Minor, DXActual.Build), "SmarterStats requires at least DirectX 8.0 in order to properly render charts.  You may update your version of DirectX by using Windows Update.", true));
                        }
                        catch
                        {
                            sb.Append(GetRow("Failed", string.Format("DirectX Version - v{0}", DXVersion), "The version of DirectX that you have installed was not recognized by SmarterStats.  SmarterStats requires at least DirectX 8.0 in order to properly render charts.  You may update your version of DirectX by using Windows Update.", true));
                        }
                    }
                    // This is reached only when nothing above threw, and it closes the key after
                    // the value is read.
                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors such as denied registry access are reported as Skipped, and the note
                // tells the user to ignore it if DirectX 8.0 or later is installed.
                sb.Append(GetRow("Skipped", "DirectX Version - Not detectable", "SmarterStats could not detect DirectX on your system because of an error.  The error is " + ex.Message + ".  Ensure that you have installed DirectX 8.0 or higher.  If you have, please ignore this message.", true));
            }
            #endregion
            #region Check for Product Version
            string version;
            try
            {
                version = Assembly.GetExecutingAssembly().GetName(false).Version.ToString(3);
                sb.Append(GetRow("OK", "SmarterStats Product Version - v" + version, "", false));
            }
            catch (Exception ex)
            {
                sb.Append(GetRow("Failed", "SmarterStats Product Version", "The SmarterStats version could not be obtained.  The reason for this is " + ex.Message, true));
            }
            #endregion
            sb.Append(GetTableEnd());
            sb.Append(GetTableStart("Locale Settings"));
            #region Check for Locale
            string osl, curl, curui;
            try
            {
                // InstalledUICulture is the operating system's UI language, while CurrentCulture
                // and CurrentUICulture belong to the request thread. Each row pairs the culture
                // name with its English name.
                osl = CultureInfo.InstalledUICulture.Name + " - " + CultureInfo.InstalledUICulture.EnglishName;
                curl = CultureInfo.CurrentCulture.Name + " - " + CultureInfo.CurrentCulture.EnglishName;
                curui = CultureInfo.CurrentUICulture.Name + " - " + CultureInfo.CurrentUICulture.EnglishName;
                sb.Append(GetRow("OK", "OS Locale - " + osl, "", false));
                sb.Append(GetRow("OK", "Current Locale - " + curl, "", false));
                sb.Append(GetRow("OK", "CurrentUI Locale - " + curui, "", false));
                // The current date and time are formatted with the thread culture, so the rows
                // show the formats in effect rather than fixed values.
                sb.Append(GetRow("OK", "Date Format - " + DateTime.Now.ToShortDateString(),  "", false));
                sb.Append(GetRow("OK", "Time Format - " + DateTime.Now.ToShortTimeString(),  "", false));
            }
            catch (Exception ex)
            {
                // A failure in any of these rows skips the rest of the block and appends one
                // Failed row; rows already appended stay in the report.
                sb.Append(GetRow("Failed", "Locale Settings", "The locale settings could not be obtained.  The reason for this is " + ex.Message, true));
            }
            #endregion
            sb.Append(GetTableEnd());
            sb.Append(GetTableStart("Folder Permissions"));
            #region Check for Username
            try
            {
                // The current Windows identity name, such as HOST\svc, is split on either slash,
                // and only the last part, svc, is shown.
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                string[] names = principal.Identity.Name.Split(new char[] { '\\', '/' });
                sb.Append(GetRow("OK", "NT Username - " + names[names.Length - 1], "", false));
            }
            catch(Exception ex)
            {
                sb.Append(GetRow("Failed", "NT Username", "The NT Username could not be obtained automatically.  The reason for this is " + ex.Message, true));
            }
            #endregion
            #region Folder Permissions Check
            // **********
            // Temp FOLDER
            // **********

            //  Check READ
            StreamReader sr;
            try
            {
                // Read access is tested by opening a file expected to exist in the folder, so a
                // missing file also counts as a read failure.
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "Temp\\AboutThisFolder.txt";
                sr = new StreamReader(filename);
                sr.Close();

                read = true;
            }
            catch
            {
                read = false;
            }

            //  Check WRITE
            StreamWriter sw;
            try
            {
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "Temp\\TestFile-DeleteMe.txt";
                // Write access is tested by creating or overwriting a test file; the false
                // argument means overwrite rather than append.
                sw = new StreamWriter(filename, false);
                sw.WriteLine("This is a test file.  Feel free to delete it.");
                sw.Close();

                write = true;

                // For this folder only, a failed read is retried on the file just written. As a
                // result, a missing AboutThisFolder.txt alone does not fail the read test here.
                if (!read)
                {
                    try
                    {
                        filename = EvbeDex.Web.WebPath.PhysicalAppPath + "Temp\\TestFile-DeleteMe.txt";
                        sr = new StreamReader(filename);
                        sr.Close();

                        read = true;
                    }
                    catch
                    {
                        // Ignore...Already noted a read failure
                    }
                }

                //  Check DELETE
                try
                {
                    filename = EvbeDex.Web.WebPath.PhysicalAppPath + "Temp\\TestFile-DeleteMe.txt";
                    // Delete is tried only after a successful write, because it removes that same
                    // test file. A failed write marks delete as failed without trying it.
                    File.Delete(filename);
                    delete = true;
                }
                catch
                {
                    delete = false;
                }
            }
            catch
            {
                write = false;
                delete = false;
            }
            // The folder passes only when all three rights hold. Otherwise each missing right adds
            // a sentence to the notes: read false and delete false give two problem sentences
            // followed by the NTFS advice.
            if ((read == true) && (write != false) && (delete != false))
            {
                sb.Append(GetRow("OK", "/Temp/ Folder Permissions Test", "", false));
            }
            else
            {
                string problemString = "";
                if (!read) problemString += "Cannot READ from the directory.  ";
                if (!write) problemString += "Cannot WRITE to the directory.  ";
                if (!delete) problemString += "Cannot DELETE from the directory.  ";
                problemString += "Please modify the permissions using NTFS.";
                sb.Append(GetRow("Failed", "/Temp/ Folder Permissions Test", problemString, true));
            }

            // **********
            //  Check Replacement "Temp" FOLDER
            // **********

            //  Check READ
            try
            {
                // This folder goes through the same read, write and delete sequence as Temp but
                // without the read retry, so it needs its AboutThisFolder.txt file to pass.
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\temp\\AboutThisFolder.txt";
                sr = new StreamReader(filename);
                sr.Close();

                read = true;
            }
            catch (Exception)
            {
                read = false;
            }

            //  Check WRITE
            try
            {
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\temp\\TestFile-DeleteMe.txt";
                sw = new StreamWriter(filename, false);
                sw.WriteLine("This is a test file.  Feel free to delete it.");
                sw.Close();

                write = true;

                //  Check DELETE
                try
                {
                    filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\temp\\TestFile-DeleteMe.txt";
                    File.Delete(filename);
                    delete = true;
                }
                catch
                {
                    delete = false;
                }
            }
            catch
            {
                write = false;
                delete = false;
            }
            if ((read == true) && (write != false) && (delete != false))
            {
                sb.Append(GetRow("OK", "/app_data/temp/ Folder Permissions Test", "", false));
            }
            else
            {
                string problemString = "";
                if (!read) problemString += "Cannot READ from the directory.  ";
                if (!write) problemString += "Cannot WRITE to the directory.  ";
                if (!delete) problemString += "Cannot DELETE from the directory.  ";
                problemString += "Please modify the permissions using NTFS.";
                sb.Append(GetRow("Failed", "/app_data/temp/ Folder Permissions Test", problemString, true));
            }

            // **********
            //  Check CONFIG FOLDER
            // **********

            //  Check READ
            try
            {
                // The config folder repeats the three tests with fresh results; nothing carries
                // over from the previous folder because read, write and delete are all reassigned.
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\AboutThisFolder.txt";
                sr = new StreamReader(filename);
                sr.Close();

                read = true;
            }
            catch
            {
                read = false;
            }

            //  Check WRITE
            try
            {
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\TestFile-DeleteMe.txt";
                sw = new StreamWriter(filename, false);
                sw.WriteLine("This is a test file.  Feel free to delete it.");
                sw.Close();

                write = true;

                //  Check DELETE
                try
                {
                    filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\TestFile-DeleteMe.txt";
                    File.Delete(filename);
                    delete = true;
                }
                catch
                {
                    delete = false;
                }
            }
            catch
            {
                write = false;
                delete = false;
            }
            if ((read == true) && (write != false) && (delete != false))
            {
                sb.Append(GetRow("OK", "/app_data/config/ Folder Permissions Test", "", false));
            }
            else
            {
                string problemString = "";
                if (!read) problemString += "Cannot READ from the directory.  ";
                if (!write) problemString += "Cannot WRITE to the directory.  ";
                if (!delete) problemString += "Cannot DELETE from the directory.  ";
                problemString += "Please modify the permissions using NTFS.";
                sb.Append(GetRow("Failed", "/app_data/config/ Folder Permissions Test", problemString, true));
            }

            // **********
            //  Check CONFIG\SITES FOLDER
            // **********

            //  Check READ
            try
            {
                // The sites subfolder of config is tested the same way.
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\Sites\\AboutThisFolder.txt";
                sr = new StreamReader(filename);
                sr.Close();

                read = true;
            }
            catch
            {
                read = false;
            }

            //  Check WRITE
            try
            {
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\Sites\\TestFile-DeleteMe.txt";
                sw = new StreamWriter(filename, false);
                sw.WriteLine("This is a test file.  Feel free to delete it.");
                sw.Close();

                write = true;

                //  Check DELETE
                try
                {
                    filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Config\\Sites\\TestFile-DeleteMe.txt";
                    File.Delete(filename);
                    delete = true;
                }
                catch
                {
                    delete = false;
                }
            }
            catch
            {
                write = false;
                delete = false;
            }
            if ((read == true) && (write != false) && (delete != false))
            {
                sb.Append(GetRow("OK", "/app_data/config/sites/ Folder Permissions Test", "", false));
            }
            else
            {
                string problemString = "";
                if (!read) problemString += "Cannot READ from the directory.  ";
                if (!write) problemString += "Cannot WRITE to the directory.  ";
                if (!delete) problemString += "Cannot DELETE from the directory.  ";
                problemString += "Please modify the permissions using NTFS.";
                sb.Append(GetRow("Failed", "/app_data/config/sites/ Folder Permissions Test", problemString, true));
            }

            // **********
            //  Check LOGS FOLDER
            // **********

            //  Check READ
            try
            {
                // The logs folder is tested the same way, and the permissions table is closed
                // after it.
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Logs\\AboutThisFolder.txt";
                sr = new StreamReader(filename);
                sr.Close();

                read = true;
            }
            catch
            {
                read = false;
            }

            //  Check WRITE
            try
            {
                filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Logs\\TestFile-DeleteMe.txt";
                sw = new StreamWriter(filename, false);
                sw.WriteLine("This is a test file.  Feel free to delete it.");
                sw.Close();

                write = true;

                //  Check DELETE
                try
                {
                    filename = EvbeDex.Web.WebPath.PhysicalAppPath + "App_Data\\Logs\\TestFile-DeleteMe.txt";
                    File.Delete(filename);
                    delete = true;
                }
                catch
                {
                    delete = false;
                }
            }
            catch
            {
                write = false;
                delete = false;
            }
            if ((read == true) && (write != false) && (delete != false))
            {
                sb.Append(GetRow("OK", "/app_data/logs/ Folder Permissions Test", "", false));
            }
            else
            {
                string problemString = "";
                if (!read) problemString += "Cannot READ from the directory.  ";
                if (!write) problemString += "Cannot WRITE to the directory.  ";
                if (!delete) problemString += "Cannot DELETE from the directory.  ";
                problemString += "Please modify the permissions using NTFS.";
                sb.Append(GetRow("Failed", "/app_data/logs/ Folder Permissions Test", problemString, true));
            }
            #endregion
            // Each section ends with GetTableEnd before the next GetTableStart, which keeps the
            // nested tables balanced.
            sb.Append(GetTableEnd());
            sb.Append(GetTableStart("Internet Connectivity"));
            // Each call adds one row, and a failure row carries the exception message as notes.
            TestSiteConnection("http://www.yahoo.com", ref sb);
            TestSiteConnection("http://www.google.com", ref sb);

            try
            {
                // The activation service check passes only when a response comes back. An error
                // status or network failure gives a Failed row with no notes.
                System.Net.WebRequest req = System.Net.WebRequest.Create("http://activation.example/Billing/Services/Activation.asmx");
                System.Net.WebResponse res = req.GetResponse();
                res.Close();

                sb.Append(GetRow("OK", "Connect to activation page", "", false));
            }
            catch
            {
                sb.Append(GetRow("Failed", "Connect to activation page", "", false));
            }
            sb.Append(GetTableEnd());
            
            // The label receives the whole report as HTML in a single assignment.
            Results.Text = sb.ToString();
        }

        /// <summary>
        /// Opens a bordered outer table holding an inner two-column table whose first row is a navy
        /// header showing categoryName. Every call must be matched by GetTableEnd, which closes
        /// both tables.
        /// </summary>
        public string GetTableStart(string categoryName)
        {
            return "<table cellpadding=\"0\" cellspacing=\"0\" border=\"1\" width=\"90%\" align=\"center\" bgcolor=\"white\"><tr><td><table cellpadding=\"5\" cellspacing=\"0\" border=\"0\" width=\"100%\" bgcolor=\"white\"><tr bgcolor=\"navy\"><td colspan=\"2\" bgcolor=\"navy\"><font color=\"white\"><b>" + categoryName + "</b></font></td></tr>\r\n";
        }

        public string GetTableEnd()
        {
            // Closes the inner table and the outer cell, row and table, then adds a line break to
            // space out the next section.
            return "</table></td></tr></table><br>\r\n";
        }

        /// <summary>
        /// successOrFail is compared case-insensitively: failed gives a red Failed, ok gives a
        /// green Passed, and any other text, such as Skipped, is shown as given. Test fills the
        /// second cell. Notes get their own row with an empty first cell only when ShowNotes is
        /// true, so notes passed with false are dropped.
        /// </summary>
        public string GetRow(string successOrFail, string Test, string Notes, bool ShowNotes)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<tr><td width=2% nowrap>");
            if (successOrFail.ToLower(CultureInfo.InvariantCulture) == "failed")
            {
                sb.Append("<font color=\"red\">Failed&nbsp;</font>");
            }
            else if (successOrFail.ToLower(CultureInfo.InvariantCulture) == "ok")
            {
                sb.Append("<font color=\"green\">Passed&nbsp;</font>");
            }
            else
            {
                sb.AppendFormat("{0}&nbsp;", successOrFail);
            }
            sb.AppendFormat("</td><td>{0}</td></tr>", Test);
            if (ShowNotes)
            {
                sb.AppendFormat("<tr><td></td><td>Notes: {0}</td></tr>", Notes);
            }

            return sb.ToString();
        }

        private void TestSiteConnection(string siteUrl, ref StringBuilder sb)
        {
            try
            {
                // Any failure, including DNS errors, timeouts and non-success HTTP statuses raised
                // by GetResponse, yields a Failed row.
                System.Net.WebRequest req = System.Net.WebRequest.Create(siteUrl);
                System.Net.WebResponse res = req.GetResponse();
                // The response is closed at once, since only reaching the server matters and the
                // body is never read.
                res.Close();

                // The label strips the scheme and www prefix, leaving the bare host name.
                sb.Append(GetRow("OK", "Connect to " + siteUrl.Replace("http://www.", ""), "", false));
            }
            catch (Exception ex)
            {
                sb.Append(GetRow("Failed", "Connect to " + siteUrl.Replace("http://www.", ""), ex.Message, true));
            }
        }

        /// <summary>
        /// Check write access of a file.
        /// </summary>
        /// <param name="filename">The file to check write access to.</param>
        /// <returns>True if file has write access</returns>
        public bool CheckWrite(string filename)
        {
            try
            {
                // Opening in append mode changes no content, so an existing file is only probed. A
                // file that does not exist returns true without any test, and any open failure
                // returns false.
                if (File.Exists(filename))
                {
                    StreamWriter sw = new StreamWriter(filename, true);
                    sw.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

}
