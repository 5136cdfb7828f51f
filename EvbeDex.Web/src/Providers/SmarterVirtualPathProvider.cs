/*
 * Serves theme directories through a custom directory type, and all other paths through the
 * default provider. A theme directory maps its virtual path to a physical folder once. It lists
 * that folder's non-CSS files as virtual files whose paths are rebuilt from physical paths as
 * "~/..." paths. Those files are opened straight from disk.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;

using EvbeDex.Common;

namespace EvbeDex.Web.Providers
{
    #region Custom Virtual File Support Classes
      
  /// <summary>
  /// This will give us the ability to use embedded content in Theme sheets
  /// </summary>
  public class SmarterVirtualPathProvider : VirtualPathProvider
  {
    public override VirtualFile GetFile(string virtualPath)
    {
      return base.GetFile(virtualPath);
    }

    public override VirtualDirectory GetDirectory(string virtualDir)
    {
      // Any path containing "/App_Themes/" gets the custom directory; others keep the default
      // behaviour.
      if (virtualDir.Contains("/App_Themes/"))
        return new SmarterVirtualDirectory(virtualDir);
      else
        return base.GetDirectory(virtualDir);
    }

    /// <summary>
    /// Gets the Physical name from the virtual path.
    /// </summary>
    public string GetPhysicalName(string virtualDir)
    {
      // Strips leading slashes and turns "/" into "\" before joining, e.g. "/App_Themes/Blue"
      // becomes "App_Themes\Blue" under the application root.
      return Path.Combine(HostingEnvironment.ApplicationPhysicalPath, virtualDir.TrimStart('/').Replace('/', '\\'));
    }
  }

  public class SmarterVirtualFile : VirtualFile
  {
    public SmarterVirtualFile(string virtualPath)
      : base(virtualPath)
    {

    }

    public override Stream Open()
    {
      // Opens the mapped physical file read-only; other readers may share it.
      return File.Open(HttpContext.Current.Server.MapPath(VirtualPath), FileMode.Open, FileAccess.Read, FileShare.Read);
    }
  }

  public class SmarterVirtualDirectory : VirtualDirectory
  {
    private string _fullPath;

    public SmarterVirtualDirectory(string virtualPath)
      : base(virtualPath)
    {
      // Maps once at construction, which needs a current HttpContext.
      this._fullPath = HttpContext.Current.Server.MapPath(this.VirtualPath);
    }


    /// <summary>
    /// Replaces a pattern without regard to case. The buffer grows by the most growth the
    /// replacements could add, or not at all when the replacement is shorter. Example: "ABab" with
    /// pattern "ab" and replacement "x" gives inc = (4/2)*(1-2) = -2, so the buffer holds 4
    /// characters. The matches at 0 and 2 give "xx".
    /// </summary>
    private string ReplaceEx(string original, string pattern, string replacement)
    {
      int count, position0, position1;
      count = position0 = position1 = 0;
      string upperString = original.ToUpperInvariant();
      string upperPattern = pattern.ToUpperInvariant();
      int inc = (original.Length / pattern.Length) * (replacement.Length - pattern.Length);
      char[] chars = new char[original.Length + System.Math.Max(0, inc)];
      while ((position1 = upperString.IndexOf(upperPattern, position0)) != -1)
      {
        for (int i = position0; i < position1; ++i)
          chars[count++] = original[i];
        for (int i = 0; i < replacement.Length; ++i)
          chars[count++] = replacement[i];
        position0 = position1 + pattern.Length;
      }
      // Position0 is still 0 only when nothing matched, so the input comes back unchanged.
      if (position0 == 0) return original;
      for (int i = position0; i < original.Length; ++i)
        chars[count++] = original[i];
      return new string(chars, 0, count);
    }

    public string PhysToVirtual(string Phys)
    {
      // With root "D:\App\", "d:\app\App_Themes\x.png" becomes "~/App_Themes/x.png".
      return ReplaceEx(Phys, HttpContext.Current.Server.MapPath("~/"), "~/").Replace("\\", "/");
    }

    public override IEnumerable Children
    {
      get
      {
        ArrayList retVal = new ArrayList();
        string[] files = Directory.GetFiles(this._fullPath);
        foreach (string fil in files)
        {
          // CSS files are left out of the listing.
          if(!fil.EndsWithInvariant(".css"))
            retVal.Add(new SmarterVirtualFile(PhysToVirtual(fil)));
        }
        return retVal;
      }
    }

    /// <summary>
    /// Lists no subdirectories.
    /// </summary>
    public override IEnumerable Directories
    {
      get
      {
        ArrayList retVal = new ArrayList();

        return retVal;
      }
    }

    public bool Exists
    {
      get
      {
        return Directory.Exists(_fullPath);
      }
    }

    /// <summary>
    /// Gives the full physical path, not just the last folder name.
    /// </summary>
    public override string Name
    {
      get
      {
        return _fullPath;
      }
    }

    public override IEnumerable Files
    {
      get
      {
        ArrayList retVal = new ArrayList();
        string[] files = Directory.GetFiles(this._fullPath);
        foreach (string fil in files)
        {
          if (!fil.EndsWithInvariant(".css"))
            retVal.Add(new SmarterVirtualFile(PhysToVirtual(fil)));
        }
        return retVal;
      }
    }

  }
  #endregion

}
