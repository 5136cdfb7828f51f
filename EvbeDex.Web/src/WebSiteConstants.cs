using System.IO;

namespace EvbeDex.Web
{
    /// <summary>
    /// Folders of the web application that the report pages read from and write to.
    /// </summary>
    public static class WebSiteConstants
    {
        /// <summary>
        /// The configuration folder (App_Data\Config\), which holds the map definitions under Maps\.
        /// </summary>
        public static string PhysicalConfigPath
        {
            get { return WebPath.PhysicalAppPath + "App_Data" + Path.DirectorySeparatorChar + "Config" + Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// The folder chart images are saved in (Temp\), served from WebPath.VirtualAppPath + "Temp/".
        /// </summary>
        public static string PhysicalChartImagesPath
        {
            get { return WebPath.PhysicalAppPath + "Temp" + Path.DirectorySeparatorChar; }
        }
    }
}
