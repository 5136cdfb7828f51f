using System;
using System.IO;
using System.Web;
using System.Web.Caching;

namespace EvbeDex.Web.HttpHandlers
{
    /// <summary>
    /// Serves the visifire xap file
    /// </summary>
    public class VisifireMimeHandler : HttpHandlerBase
    {
        /// <summary>
        /// This path must be set before the first request, because HandleRequest reads it without
        /// checking.
        /// </summary>
        private static string _xapPath;

        /// <summary>
        /// The entire path to the xap file (ie. /var/www/html/Visifire.xap)
        /// </summary>
        public static string XapPath
        {
            get { return VisifireMimeHandler._xapPath; }
            set { VisifireMimeHandler._xapPath = value; }
        }

        /// <summary>
        /// Gets the handler URL
        /// </summary>
        /// <returns></returns>
        public static string GetHandlerURL()
        {
            return WebPath.VirtualAppPath + "Visifire.ashx";
        }

        /// <summary>
        /// Handles the actual request.
        /// </summary>
        /// <param name="context">Context to be processed.</param>
        public override void HandleRequest(HttpContext context)
        {
            context.Response.ContentType = "application/x-silverlight-2-b2"; 
            Stream stream = context.Response.OutputStream;
            string filePath = _xapPath;
            // The file bytes are cached under their path. The file dependency evicts the entry
            // when the file changes, so the next request reads it again.
            object cachedByteArray = context.Cache[filePath];
            if (cachedByteArray == null)
            {
                cachedByteArray = File.ReadAllBytes(filePath);
                context.Cache.Insert(filePath, cachedByteArray, new CacheDependency(filePath));
            }
            byte[] bytes = cachedByteArray as byte[];
            // Any cached value that is not a byte array produces an empty response.
            if (bytes == null)
            {
                return;
            }
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Validates against parameters. If the parameters are not valid a 404 will be served.
        /// </summary>
        /// <param name="context">The context to validate</param>
        /// <returns>true if valid, false otherwise</returns>
        public override bool ValidateParameters(HttpContext context)
        {
            return true;
        }

        /// <summary>
        /// Returns whether or not authentication is required to access this resource. If this returns true, the authentication for the user will be checked. If it is not authenticated he will be redirected to the login page.
        /// </summary>
        public override bool RequiresAuthentication
        {
            get { return false; }
        }

        /// <summary>
        /// Returns calculated mime type from the provided file extension.
        /// </summary>
        public override string ContentMimeType
        {
            get { return "application/x-silverlight-2-b2"; }
        }

        /// <summary>
        /// Sets the response cache policy
        /// </summary>
        /// <param name="cache">The http cache object</param>
        public override void SetResponseCachePolicy(HttpCachePolicy cache)
        {
            cache.SetCacheability(HttpCacheability.Public);
            // The component file is cached publicly for one year from the time of the request.
            cache.SetExpires(DateTime.UtcNow.AddDays(365));
        }
    }
}
