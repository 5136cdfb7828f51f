/*
 * Streams a file from App_Data/temp, named by the "file" query value, with a content type picked
 * from its extension. Requests with no file name get a not-found reply, and extensions outside a
 * fixed list get a forbidden reply. Responses need no authentication and may be cached publicly
 * for seven days.
 */
using System.Web;
using System;
using System.Collections.Generic;
using System.IO;

using EvbeDex.Common;

namespace EvbeDex.Web.HttpHandlers
{
  public class TempResourceHandler : HttpHandlerBase
  {   
    private static Dictionary<string, string> certs = new Dictionary<string, string>();

    public static void RegisterCert(string file, string cert, TimeSpan TTL)
    {
    }

    public override void HandleRequest(HttpContext context)
    {
      string file = context.Request.QueryString["file"];
      string cert = context.Request.QueryString["cert"];
      if(string.IsNullOrEmpty(file))
      {
        RespondFileNotFound(context);
        return;
      }
      // Keeps only the final name part, so "sub/x.png" becomes "x.png" and only files directly in
      // the temp folder are read.
      file = Path.GetFileName(file);
      
      string ext = Path.GetExtension(file).ToLowerInvariant();

      // Unlisted extensions leave _mimeText at "" and fall through to the forbidden reply.
      switch (ext)
      {
        case ".jpg":
        case ".jpeg":
          _mimeText = "image/jpeg";
          break;
        case ".gif":
          _mimeText = "image/gif";
          break;
        case ".png":
          _mimeText = "image/png";
          break;
        case ".txt":
          _mimeText = "text/plain";
          break;
        case ".csv":
          _mimeText = "text/csv";
          break;
      }

      if (string.IsNullOrEmpty(_mimeText))
      {
        RespondForbidden(context);
        return;
      }

      context.Response.ContentType = _mimeText;

      // Build path to App_Data/temp folder and stream file.      
      string physicalFile = WebPath.PhysicalAppPath;
      physicalFile += "App_Data/temp/" + file;

      FileStream fs = null;
      try
      {
        fs = new FileStream(physicalFile, FileMode.Open, FileAccess.Read, FileShare.Read);
        byte[] buffer = new byte[4096];
        int bytes = 0;
        // Copies in 4096-byte chunks; the final Read returns 0, writes nothing and ends the loop.
        do
        {
          bytes = fs.Read(buffer, 0, 4096);
          context.Response.OutputStream.Write(buffer, 0, bytes);
        } while (bytes > 0);
      }
      catch
      {
      }
      finally
      {
        if (fs != null)
        {
          fs.Close();
          fs.Dispose();
        }
      }
    }

    public override bool ValidateParameters(HttpContext context)
    {
      return true;
    }

    public override bool RequiresAuthentication
    {
      get { return false; }
    }

    public override string ContentMimeType
    {
      get { return _mimeText; }
    }

    /// <summary>
    /// Public caching for seven days from the current UTC time.
    /// </summary>
    public override void SetResponseCachePolicy(HttpCachePolicy cache)
    {
      cache.SetCacheability(HttpCacheability.Public);
      cache.SetExpires(DateTime.UtcNow.AddDays(7));
    }

    private string _mimeText = "";
  }
}
