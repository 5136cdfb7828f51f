using System;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace EvbeDex.Web.HttpHandlers
{
    /// <summary>
    /// Serves the treeview images
    /// </summary>
    class TreeviewImageHandler : HttpHandlerBase, IReadOnlySessionState
    {
        /// <summary>
        /// Handles the actual request.
        /// </summary>
        /// <param name="context">Context to be processed.</param>
        public override void HandleRequest(HttpContext context)
        {
            string image = context.Request.QueryString["i"];
            // A file name containing a path separator or colon gets an empty response, which keeps
            // the lookup inside the theme's 16x16 image folder.
            if (image != null && image.IndexOfAny(new char[] { '\\', '/', ':' }) != -1)
                return;
            // The theme is read from the session. This is why the handler declares read-only
            // session access.
            string file = WebPath.PhysicalSkinPath + context.Session["Theme"] + "\\Images\\16x16\\" + image;
            if(File.Exists(file))
                context.Response.WriteFile(file);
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
            get
            {
                string fileName = HttpContext.Current.Request.QueryString["i"];
                // Only names ending in .gif are served as image/gif. Every other name is reported
                // as png.
                if (fileName.EndsWithInvariant(".gif"))
                    return "image/gif";
                else
                    return "image/png";
            }
        }

        /// <summary>
        /// Sets the response cache policy
        /// </summary>
        /// <param name="cache">The http cache object</param>
        public override void SetResponseCachePolicy(HttpCachePolicy cache)
        {
            cache.SetCacheability(HttpCacheability.Public);
            // Icons are cached publicly for one year from the time of the request.
            cache.SetExpires(DateTime.UtcNow.AddDays(365));
        }
    }
}
