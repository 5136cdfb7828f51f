/*
 * Opens resources embedded in this assembly, resolving names within ResourceStream's namespace; an
 * unknown name yields null.
 */
using System.Reflection;
using System.IO;

namespace SmarterStats.Config.Resources
{
    public class ResourceStream
    {
        private ResourceStream()
        { }

        public static Stream GetResourceStream(string resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
               
            return asm.GetManifestResourceStream(typeof(ResourceStream), resourceName);
        }
        
    }
}
