using System.Web;
using System.Web.SessionState;

namespace EvbeDex.Web.HttpHandlers
{
    /// <summary>
    /// Base of the HTTP handlers: checks the request, then sets the content type and cache policy
    /// and lets the handler write the response.
    /// </summary>
    public abstract class HttpHandlerBase : IHttpHandler
    {
        #region About the handler

        /// <summary>
        /// Whether the user must be logged in to get the resource.
        /// </summary>
        public abstract bool RequiresAuthentication { get; }

        /// <summary>
        /// The MIME type of the response.
        /// </summary>
        public abstract string ContentMimeType { get; }

        /// <summary>
        /// Handlers keep per-request state, so an instance serves one request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        #endregion

        #region Handling

        /// <summary>
        /// Validates the request's parameters; an invalid request gets a 404.
        /// </summary>
        public abstract bool ValidateParameters(HttpContext context);

        /// <summary>
        /// Sets how clients and proxies may cache the response.
        /// </summary>
        public abstract void SetResponseCachePolicy(HttpCachePolicy cache);

        /// <summary>
        /// Writes the response.
        /// </summary>
        public abstract void HandleRequest(HttpContext context);

        /// <summary>
        /// Answers the request: 404 for invalid parameters, 403 when a login is required and the
        /// session holds no logged-in user, otherwise the handler's content.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            if (!ValidateParameters(context))
            {
                RespondFileNotFound(context);
                return;
            }

            if (RequiresAuthentication && !IsLoggedIn(context))
            {
                RespondForbidden(context);
                return;
            }

            context.Response.ContentType = ContentMimeType;
            SetResponseCachePolicy(context.Response.Cache);
            HandleRequest(context);
        }

        /// <summary>
        /// Whether the session holds an authenticated login (an AuthenticationBase); a handler that
        /// requires a login must also require the session.
        /// </summary>
        private static bool IsLoggedIn(HttpContext context)
        {
            HttpSessionState session = context.Session;
            if (session == null)
                return false;
            foreach (string key in session.Keys)
            {
                AuthenticationBase auth = session[key] as AuthenticationBase;
                if (auth != null && auth.Authenticated)
                    return true;
            }
            return false;
        }

        #endregion

        #region Responses

        /// <summary>
        /// Answers 404 Not Found, dropping any content written so far.
        /// </summary>
        protected void RespondFileNotFound(HttpContext context)
        {
            context.Response.ClearContent();
            context.Response.StatusCode = 404;
            context.Response.StatusDescription = "Not Found";
        }

        /// <summary>
        /// Answers 403 Forbidden, dropping any content written so far.
        /// </summary>
        protected void RespondForbidden(HttpContext context)
        {
            context.Response.ClearContent();
            context.Response.StatusCode = 403;
            context.Response.StatusDescription = "Forbidden";
        }

        #endregion
    }
}
