using System;
using System.IO;
using System.Web;

namespace EvbeDex.Web
{
    /// <summary>
    /// The physical and virtual paths of the web application, taken from the hosting environment the
    /// first time each is read and kept for the life of the application.
    /// Virtual* and Http* values end in "/", Physical* values end in the directory separator, and each
    /// *NS value is the same path with No trailing Slash.
    /// </summary>
    public static class WebPath
    {
        #region Members

        private static string _physicalAppPath;
        private static string _virtualAppPath;
        private static string _httpAbsoluteRootPath;
        private static string _machineName;

        #endregion

        #region Physical paths

        /// <summary>
        /// The folder the application runs from (e.g. C:\Web\SSWeb\).
        /// </summary>
        public static string PhysicalAppPath
        {
            get
            {
                if (_physicalAppPath == null)
                    _physicalAppPath = WithSeparator(HttpRuntime.AppDomainAppPath);
                return _physicalAppPath;
            }
        }

        public static string PhysicalAppPathNS
        {
            get { return NoSeparator(PhysicalAppPath); }
        }

        /// <summary>
        /// The folder that holds the application folder.
        /// </summary>
        public static string PhysicalRootPath
        {
            get { return WithSeparator(Path.GetDirectoryName(PhysicalAppPathNS)); }
        }

        public static string PhysicalRootPathNS
        {
            get { return NoSeparator(PhysicalRootPath); }
        }

        /// <summary>
        /// The themes folder (App_Themes); a theme's files are under PhysicalSkinPath + theme name.
        /// </summary>
        public static string PhysicalSkinPath
        {
            get { return PhysicalAppPath + "App_Themes" + Path.DirectorySeparatorChar; }
        }

        public static string PhysicalArchivesPath
        {
            get { return PhysicalAppPath + "App_Data" + Path.DirectorySeparatorChar + "Archives" + Path.DirectorySeparatorChar; }
        }

        public static string PhysicalArchivesPathNS
        {
            get { return NoSeparator(PhysicalArchivesPath); }
        }

        public static string PhysicalAttachmentsPath
        {
            get { return PhysicalAppPath + "Attachments" + Path.DirectorySeparatorChar; }
        }

        public static string PhysicalAttachmentsPathNS
        {
            get { return NoSeparator(PhysicalAttachmentsPath); }
        }

        #endregion

        #region Virtual paths

        /// <summary>
        /// The application's URL path, "/" at the site root or e.g. "/SSWeb/".
        /// </summary>
        public static string VirtualAppPath
        {
            get
            {
                if (_virtualAppPath == null)
                    _virtualAppPath = HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/";
                return _virtualAppPath;
            }
        }

        /// <summary>
        /// The application's URL path without the trailing slash: "" at the site root or e.g. "/SSWeb".
        /// </summary>
        public static string VirtualAppPathNS
        {
            get { return VirtualAppPath.TrimEnd('/'); }
        }

        /// <summary>
        /// The themes folder's URL path; a theme's files are under VirtualSkinPath + theme name.
        /// </summary>
        public static string VirtualSkinPath
        {
            get { return VirtualAppPath + "App_Themes/"; }
        }

        public static string VirtualAttachmentsPath
        {
            get { return VirtualAppPath + "Attachments/"; }
        }

        public static string VirtualAttachmentsPathNS
        {
            get { return VirtualAttachmentsPath.TrimEnd('/'); }
        }

        /// <summary>
        /// The application's absolute URL (e.g. http://host:8080/SSWeb/), as the current request reached it.
        /// </summary>
        public static string HttpAbsoluteRootPath
        {
            get
            {
                if (_httpAbsoluteRootPath == null)
                    _httpAbsoluteRootPath = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + VirtualAppPath;
                return _httpAbsoluteRootPath;
            }
        }

        public static string HttpAbsoluteRootPathNS
        {
            get { return HttpAbsoluteRootPath.TrimEnd('/'); }
        }

        #endregion

        /// <summary>
        /// The name of the machine the application runs on, or "NOMACHINENAMEAVAILABLE" when it can't be read.
        /// </summary>
        public static string MachineName
        {
            get
            {
                if (_machineName == null)
                {
                    try
                    {
                        _machineName = Environment.MachineName;
                    }
                    catch
                    {
                        _machineName = "NOMACHINENAMEAVAILABLE";
                    }
                }
                return _machineName;
            }
        }

        private static string WithSeparator(string path)
        {
            return NoSeparator(path) + Path.DirectorySeparatorChar;
        }

        private static string NoSeparator(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
