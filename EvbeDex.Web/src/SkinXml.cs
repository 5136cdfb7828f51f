using System;
using System.IO;

namespace EvbeDex.Web
{
    /// <summary>
    /// Lists the skins installed with the web interface.
    /// </summary>
    public static class SkinXml
    {
        /// <summary>
        /// Gets the names of the V5 skins: the theme folders under the web root's App_Themes folder, in name order.
        /// </summary>
        /// <returns>The skin names.</returns>
        public static string[] GetV5Skins()
        {
            string[] skins = Directory.GetDirectories(WebPath.PhysicalSkinPath);
            for (int i = 0; i < skins.Length; i++)
                skins[i] = Path.GetFileName(skins[i]);
            Array.Sort(skins, StringComparer.OrdinalIgnoreCase);
            return skins;
        }
    }
}
