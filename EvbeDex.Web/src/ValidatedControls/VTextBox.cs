using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using EvbeDex.Common;
using EvbeDex.Web.Controls;

namespace EvbeDex.Web.ValidatedControls
{
  /// <summary>
  /// Customized validated TextBox.
  /// </summary>
  [ToolboxData("<{0}:VTextBox runat=\"server\" />")]
  [DefaultProperty("Text")]
  public class VTextBox : TextBox
  {
    private string _buttonName = "";
    private Control _button = null;
    private Modes _Mode = Modes.Text;
    private bool _ShowAsLabel = false;
    private string _RightLabelResourceIDs = "";

    /// <summary>
    /// The properties(and corresponding styles) that the VTextBox will use
    /// </summary>
    public enum Modes
    {
      /// <summary>
      /// Standard Text 35 character limit
      /// </summary>
      Text,
      /// <summary>
      /// Long Text 50 character limit
      /// </summary>
      LongText,
      /// <summary>
      /// Short Text 20 character limit
      /// </summary>
      ShortText,
      /// <summary>
      /// Password 20 character limit
      /// </summary>
      Password,
      /// <summary>
      /// Numeric only 4 character limit
      /// </summary>
      Number,
      /// <summary>
      /// IP address 12 character limit
      /// </summary>
      IPAddress,
      /// <summary>
      /// Ticket Number 20 character limit
      /// </summary>
      TicketNumber,
      /// <summary>
      /// Percentage 2 character limit
      /// </summary>
      Percentage
    }

    /// <summary>
    /// The name of the button to initiate the enter key click event
    /// </summary>
    [DefaultValue(""), Category("Behavior"), Bindable(true)]
    public string ButtonName
    {
      get
      {
        return this._buttonName;
      }
      set
      {
        // Setting a name clears any Button reference. An empty or null name leaves Button as it
        // was.
        if (!String.IsNullOrEmpty(value))
          this._button = null;
        this._buttonName = value;
      }
    }

    /// <summary>
    /// The button to use with an Enter key click event
    /// </summary>
    public Control Button
    {
      get
      {
        return this._button;
      }
      set
      {
        // Setting a button clears the name, so Render uses this reference. Only one of the two is
        // used at a time.
        if (value != null)
          this._buttonName = null;
        this._button = value;
      }
    }

    /// <summary>
    /// Gets or sets the mode from the available predefined modes.
    /// </summary>
    [Category("Appearance"), Bindable(true), DefaultValue(Modes.Text)]
    public Modes Mode
    {
      get
      {
        return this._Mode;
      }
      set
      {
        this._Mode = value;
      }
    }

    /// <summary>
    /// Gets or sets whether to show as text or normal html
    /// </summary>
    [Category("Appearance"), Bindable(true), DefaultValue(false)]
    public bool ShowAsLabel
    {
      get
      {
        return this._ShowAsLabel;
      }
      set
      {
        this._ShowAsLabel = value;
      }
    }

    /// <summary>
    /// Gets or sets what is shown to the right of the control
    /// </summary>
    [Category("Appearance"), Bindable(true), DefaultValue("")]
    public string RightLabelResourceIDs
    {
      get
      {
        return this._RightLabelResourceIDs;
      }
      set
      {
        this._RightLabelResourceIDs = value;
      }
    }
    /// <summary>
    /// Shared delimiter array for splitting RightLabelResourceIDs.
    /// </summary>
    static char[] resourceSplitters = new char[]
    {
      ','
    }
    ;
    private string RightLabelText
    {
      get
      {
        // if we didn't set it then just return
        if (String.IsNullOrEmpty(RightLabelResourceIDs))
          return null;
        // If the right label resource ids doesn't have a comma then it's one only one so we can return the single text
        if (RightLabelResourceIDs.IndexOf(',') == -1)
          return ResourceManager.GetGlobalResourceString(RightLabelResourceIDs);
        // make a new stringbuilder and iterate through all the items in the string and add them to the builder separated by a space.
        StringBuilder sb = new StringBuilder();
        // RemoveEmptyEntries drops blanks from ",," or a trailing comma, so no extra spaces
        // appear. For example, "A,B" gives the two resource strings joined by one space.
        foreach (string rid in RightLabelResourceIDs.Split(resourceSplitters, StringSplitOptions.RemoveEmptyEntries))
        {
          if (sb.Length > 0)
            sb.Append(' ');
          sb.Append(ResourceManager.GetGlobalResourceString(rid));
        }
        // return back the string
        return sb.ToString();
      }
    }

    /// <summary>
    /// set the column width for the current mode
    /// </summary>
    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      // Runs at PreRender, so a Mode set during load or events still applies. Any Columns value
      // from markup is overwritten for every listed mode.
      switch (this.Mode)
      {
        default:
          break;
        case Modes.Number:
          this.Columns = 4;
          break;
        case Modes.LongText:
          this.Columns = 50;
          break;
        case Modes.Password:
          this.Columns = 20;
          this.TextMode = TextBoxMode.Password;
          break;
        case Modes.Text:
          this.Columns = 35;
          break;
        case Modes.ShortText:
          this.Columns = 20;
          break;
        case Modes.IPAddress:
          this.Columns = 12;
          break;
        case Modes.TicketNumber:
          this.Columns = 20;
          break;
        case Modes.Percentage:
          this.Columns = 2;
          break;
      }
    }

    protected override void Render(HtmlTextWriter writer)
    {
      if (!this.ShowAsLabel)
      {
        ButtonBarIcon b = null;
        SimpleButton simpB = null;
        // A non-empty ButtonName wins over Button. ButtonBarIcon is tried first, and SimpleButton
        // only when no ButtonBarIcon matches.
        if (!String.IsNullOrEmpty(this.ButtonName))
        {
          b = this.FindControl<ButtonBarIcon>(this.ButtonName);
          if (b == null)
            simpB = this.FindControl<SimpleButton>(this.ButtonName);
        }
        else
        {
          b = this.Button as ButtonBarIcon;
          if (b == null)
            simpB = this.Button as SimpleButton;
        }

        if (b != null)
        {
          // Write script to react to key press and simulate button click client side.
          this.Attributes["onkeydown"] = "return " + this.ClientID + "_KeyPressHandler(event);";
          // Key 13 is Enter. document.all selects window.event.keyCode, otherwise e.which is used.
          // {2}, the button's client script, runs before the postback in {1}. Returning false
          // stops the browser's own submit for that key.
          writer.WriteLine("<script type='text/javascript'>" +
                            "function {0}_KeyPressHandler(e) " +
                            "{{" +
                            "if((document.all?window.event.keyCode:e.which) == 13) " +
                            "{{ " +
                            "{2}; " +
                            "{1}; " +
                            "return false; " +
                            "}} " +
                            "}}" +
                            "</script>", this.ClientID, this.Page.ClientScript.GetPostBackEventReference(b, ""), b.JavascriptBeforePostback);
        }
        else if (simpB != null)
        {
          // Write script to react to key press and simulate button click client side.
          this.Attributes["onkeydown"] = "return " + this.ClientID + "_KeyPressHandler(event);";
          writer.WriteLine("<script type='text/javascript'>" +
                            "function {0}_KeyPressHandler(e) " +
                            "{{" +
                            "if((document.all?window.event.keyCode:e.which) == 13) " +
                            "{{ " +
                            "{2}; " +
                            "{1}; " +
                            "return false; " +
                            "}} " +
                            "}}" +
                            "</script>", this.ClientID, this.Page.ClientScript.GetPostBackEventReference(simpB, ""), simpB.JavascriptBeforePostback);
        }

        // The onkeydown attribute is set before base.Render so that it is emitted on the input
        // tag.
        base.Render(writer);
      }
      else
      {
        // In label mode, only the HTML-encoded text is written: no input and no script.
        writer.Write(HttpUtility.HtmlEncode(this.Text));
      }
      // Right labels replace the " %" suffix. Percentage shows " %" only when no label IDs are
      // set.
      if (!String.IsNullOrEmpty(this.RightLabelResourceIDs))
      {
        writer.Write(" ");
        writer.Write(this.RightLabelText);
      }
      else if (this.Mode == Modes.Percentage)
      {
        writer.Write(" %");
      }
    }

    /// <summary>
    /// Finds a control based on the id passed in
    /// </summary>
    public T FindControl<T>(string id) where T : Control
    {
      // Searches from the page rather than the naming container, so any control on the page can
      // match.
      return FindControl<T>(this.Page, id);
    }

    /// <summary>
    /// Finds a control based on the id and the startingControl object passed in
    /// </summary>
    public static T FindControl<T>(Control startingControl, string id) where T : Control
    {
      // Depth-first search. A control of type T is tested but never searched into, while other
      // controls are searched recursively. Matching is by ClientID suffix, so the first control
      // whose ClientID ends with id wins.
      T found = null;
      int controlCount = startingControl.Controls.Count;

      if (controlCount > 0)
      {
        for (int i = 0; i < controlCount; i++)
        {
          Control curControl = startingControl.Controls[i];

          if (curControl is T)
          {
            found = startingControl.Controls[i] as T;
            if (found.ClientID.EndsWith(id))
            {
              break;
            }
            else
            {
              found = null;
            }
          }
          else
          {
            found = FindControl<T>(curControl, id);
            if (found != null)
            {
              break;
            }
          }
        }
      }
      return found;
    }

  }
}
