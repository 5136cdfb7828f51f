/*
 * Renders a button-bar icon that asks for confirmation before posting back a transfer of the rows
 * selected in a linked grid. The anchor's onclick calls a DoTransferQuery_ function unique to this
 * control, which reads the grid's client-side selected row count and only when it is above zero
 * opens a confirmation window in the parent window. That window is handed the name of a
 * DoTransfer_ function whose body is this control's postback reference. The grid is found by ID
 * anywhere on the page, and both the grid ID and the confirmation text are kept in view state.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using EvbeDex.HyperControls;

namespace EvbeDex.Web.Controls
{
    public class ButtonBarTransferIcon : ButtonBarIcon
    {
        public ButtonBarTransferIcon()
        {
            ResourceIDGlobal = "@Transfer";
        }

        protected override void Render( HtmlTextWriter output )
        {
            // Builds JavaScript text in which {1} becomes an expression such as
            // gridClientID.GetSelectedRows().length, so with zero selected rows nothing happens;
            // if no grid matches HyperGridControl, reading ClientID on the null result throws.
            string cmd = string.Format(
                @"if ({1} > 0) parent.ShowConfirmRadWindow('{0}',{1},'{2}',{3});",
                ConfirmResourceIDGlobal,
                FindControl<HyperGrid>(HyperGridControl).ClientID + ".GetSelectedRows().length",
                "",
                "DoTransfer_" + this.ClientID
                );

            base.Render( output );
            // Doubled braces emit literal braces in the script, and {0}, the client ID, keeps both
            // function names unique per control on the page.
            output.Write( @"
<script type='text/javascript'>
function DoTransferQuery_{0}()
{{
	{2};
}}
function DoTransfer_{0}() {{ {1}; }}
</script>",
this.ClientID,
this.Page.ClientScript.GetPostBackEventReference( this, "" ),
cmd );
        }

        [DefaultValue( "@GenericTransfer" ), Category( "Appearance" ), Bindable( true )]
        public string ConfirmResourceIDGlobal
        {
            get
            {
                // Nothing stored in view state reads as the declared default.
                string s = (string)ViewState[ "ConfirmResourceIDGlobal" ];
                if( s == null )
                    return "@GenericTransfer";
                return s;
            }
            set
            {
                ViewState[ "ConfirmResourceIDGlobal" ] = value;
            }
        }

        [Bindable( true ), Category( "Appearance" ), DefaultValue( "" ) ]
        public string HyperGridControl
        {
            get
            {
                return (string)ViewState["HyperGridControl"];
            }
            set
            {
                ViewState["HyperGridControl"] = value;
            }
        }

        /// <summary>
        /// Returns the bare function name without parentheses; GetBeginAnchorTag appends the call.
        /// </summary>
        public string GetJavascriptCommand()
        {
            return "DoTransferQuery_" + this.ClientID;
        }

        /// <summary>
        /// The click runs the confirmation query function, and return false stops the "#" link from
        /// navigating.
        /// </summary>
        protected override string GetBeginAnchorTag(int tabindex)
        {
		    return string.Format("<a class=\"ButtonBarAnchor\" href=\"#\" tabindex='{1}' onclick=\"{0}(); return false;\">", GetJavascriptCommand(), tabindex);
        }

        public  T FindControl<T>(string id) where T : Control
        {
            // The search starts from the page, not from this control's naming container.
            return FindControl<T>(this.Page, id);
        }

        /// <summary>
        /// Depth-first search: children of type T are tested but not descended into, any other
        /// child is searched recursively, the first match in control order wins, and null comes
        /// back when nothing matches.
        /// </summary>
        public static T FindControl<T>(Control startingControl, string id) where T : Control
        {
            T foundControl = default(T);

            int controlCount = startingControl.Controls.Count;
            if (controlCount > 0)
            {
                for (int i = 0; i < controlCount; i++)
                {
                    Control ctrl = startingControl.Controls[i];
                    if (ctrl is T)
                    {
                        // A control of the requested type; break if its id matches
                        foundControl = startingControl.Controls[i] as T;
                        // Matches the whole client ID ignoring case, or any client ID ending in
                        // "_" plus id, so a grid with ID Grid1 rendered as Content_Grid1 inside a
                        // naming container is still found by its short ID.
                        if (String.Compare(id, foundControl.ClientID, true) == 0 || foundControl.ClientID.EndsWith("_" + id) )
                            break;

                        // Cleared so a non-matching control of type T cannot be returned when it
                        // is the last child checked.
                        foundControl = default(T);
                    }
                    else
                    {
                        foundControl = FindControl<T>(ctrl, id);
                        if (foundControl != null)
                            break;
                    }
                }
            }

            return foundControl;
        }
    }
} // EvbeDex.Web.Controls
