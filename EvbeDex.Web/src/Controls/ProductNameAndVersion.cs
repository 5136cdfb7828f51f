#region Using Statements

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

using EvbeDex.Common;

#endregion

namespace EvbeDex.Web.Controls
{
  /// <summary>
  /// A control that will render the product name and version
  /// </summary>
  [ToolboxData("<{0}:ProductNameAndVersion runat=server />"), Designer(typeof(ProductNameAndVersion.ProductNameAndVersionDesigner))]
  public class ProductNameAndVersion : Literal
  {
    /// <summary>
    /// Static, so these settings are shared by every instance and every request in the application.
    /// </summary>
    private static string _productNameResourceID = "EvbeDex Product";
    private static Version _productVersion = new Version(1, 0);
    private static bool _isBeta = false;

    public ProductNameAndVersion()
    {
    }

    /// <summary>
    /// Initialize the control
    /// </summary>
    /// <param name="e">EventArgs received as standard init parameter</param>
    protected override void OnInit(EventArgs e)
    {
      // Set before base.OnInit. The text is recomputed on every render, so nothing needs to
      // round-trip in view state.
      this.EnableViewState = false;
      base.OnInit(e);
    }

    /// <summary>
    /// Render the product name and version to the control as HTML
    /// </summary>
    /// <param name="writer">HTML Output Stream</param>
    protected override void Render(HtmlTextWriter writer)
    {
      // Two components, e.g. "1.0" for the default version.
      writer.Write(GetRenderedString(2));
    }
    /// <summary>
    /// Renders the name and version
    /// </summary>
    /// <param name="vercount">How many version numbers to show</param>
    /// <returns>string of the text to write</returns>
    public static string GetRenderedString(int vercount)
    {
      // vercount must not exceed the components set in ProductVersion, or Version.ToString throws
      // ArgumentException. The default 1.0 allows 0 to 2.
      return GetRenderedString(vercount, false);
    }
    /// <summary>
    /// Renders the name and version
    /// </summary>
    /// <param name="vercount">How many version numbers to show</param>
    /// <returns>string of the text to write</returns>
    public static string GetRenderedString(int vercount, bool longEdition)
    {
      string renderString = "";
      string betaString = "";
      if (IsBeta)
      {
        betaString = ResourceManager.GetGlobalResourceString("@Beta");
      }
      // Right-to-left cultures get the parts in reverse order. Trim removes the edge space left
      // when there is no beta label.
      if ((System.Globalization.CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft))
        renderString = string.Format("{2} {1} {0}", ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent(ProductNameResourceID), ProductVersion.ToString(vercount), betaString).Trim();
      else
        renderString = string.Format("{0} {1} {2}", ResourceManager.GetGlobalResourceStringNoReplaceIfNotPresent(ProductNameResourceID), ProductVersion.ToString(vercount), betaString).Trim();

      return renderString;
    }
    /// <summary>
    /// Gets or sets the Resource ID used to Render the Text of the project name
    /// </summary>
    public static string ProductNameResourceID
    {
      get { return _productNameResourceID; }
      set { _productNameResourceID = value; }
    }
    /// <summary>
    /// Gets or sets the version of the Product
    /// </summary>
    public static Version ProductVersion
    {
      get { return _productVersion; }
      set { _productVersion = value; }
    }
    /// <summary>
    /// Gets or sets whether the version is a beta version
    /// </summary>
    public static bool IsBeta
    {
      get { return _isBeta; }
      set { _isBeta = value; }
    }

    /// <summary>
    /// The Control Designer for this control
    /// </summary>
    public class ProductNameAndVersionDesigner : ControlDesigner
    {
      /// <summary>
      /// Returns a placeholder HTML representation of the product name and version
      /// </summary>
      public override string GetDesignTimeHtml()
      {
        // Fixed text, so the designer shows something without resolving resources.
        return "EvbeDex Product V.x";
      }
    }
  }
}
