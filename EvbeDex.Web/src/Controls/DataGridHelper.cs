/*
 * Sets CSS classes on DataGrid rows as they are created, and is meant to be wired to a grid's
 * ItemCreated event through one of the two wrappers, which differ only in the pager default. A
 * class already on the row wins. A fixed default for the row type is used only when the row has
 * none, and the class is then pushed down onto the row's cells and their web controls; for pager
 * rows, only onto the link buttons in the first cell.
 */
namespace EvbeDex.Web.Controls
{
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    /// <summary>
    /// Various helper routines for datagrids and repeaters
    /// </summary>
    public class DataGridHelper
    {
        /// <summary>
        /// Applies css classes to items in a datagrid, using the outer pager style
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        public static void ItemCreatedOuter(object sender, DataGridItemEventArgs e)
        {
            // Passes inner as false, so a pager row without a class gets pagerouter.
            ItemCreated(sender, e, false);
        }
        /// <summary>
        /// Applies css classes to items in a datagrid, using the inner pager style
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        public static void ItemCreatedInner(object sender, DataGridItemEventArgs e)
        {
            // Passes inner as true, so a pager row without a class gets pager.
            ItemCreated(sender, e, true);
        }

        /// <summary>
        /// Applies css classes to items in a datagrid
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments</param>
        /// <param name="inner">For item creation within a pager route</param>
        public static void ItemCreated(object sender, DataGridItemEventArgs e, bool inner)
        {
            // Only e is checked; sender is never read, so the method can also be called directly
            // with a null sender.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            // The first control of a grid item is its first cell. For pager rows this cell holds
            // the page links; for other rows it is used here only to reach the row through Parent.
            TableCell tc = (TableCell)e.Item.Controls[0];
            string style = string.Empty;
            // The class is read from the row control itself, so a class already set on the row is
            // kept and reused for its contents; an empty string means none was set.
            if (tc.Parent is WebControl)
            {
                style = ((WebControl)tc.Parent).CssClass;
            }
            // Row types without a case here, such as selected, edit or separator rows, are left
            // unchanged.
            switch (e.Item.ItemType)
            {
                case ListItemType.Pager:
                    if (style.Length == 0)
                    {
                        style = inner ? "pager" : "pagerouter";
                    }
                    // Only LinkButton children are restyled; text or other controls in the pager
                    // cell keep their classes.
                    foreach (object o in tc.Controls)
                    {
                        LinkButton lb = o as LinkButton;
                        if (lb != null)
                        {
                            lb.CssClass = style;
                        }
                    }
                    return;
                case ListItemType.Footer:
                    if (style.Length == 0)
                    {
                        style = "DataGridFooter";
                    }
                    // Each cell and each WebControl directly inside it get the same class. Deeper
                    // descendants and children that are not WebControls, such as literals, are not
                    // touched.
                    foreach (TableCell cell in e.Item.Controls)
                    {
                        cell.CssClass = style;
                        foreach (object o in cell.Controls)
                        {
                            WebControl wc = o as WebControl;
                            if (wc != null)
                            {
                                wc.CssClass = style;
                            }
                        }
                    }
                    return;
                case ListItemType.Header:
                    if (style.Length == 0)
                    {
                        style = "DataGridHeader";
                    }
                    foreach (TableCell cell in e.Item.Controls)
                    {
                        cell.CssClass = style;
                        foreach (object o in cell.Controls)
                        {
                            WebControl wc = o as WebControl;
                            if (wc != null)
                            {
                                wc.CssClass = style;
                            }
                        }
                    }
                    return;
                case ListItemType.AlternatingItem:
                    // With no class on the row, alternating rows get a different default from
                    // plain items, so the two render differently.
                    if (style.Length == 0)
                    {
                        style = "DataGridAltItem";
                    }
                    foreach (TableCell cell in e.Item.Controls)
                    {
                        cell.CssClass = style;
                        foreach (object o in cell.Controls)
                        {
                            WebControl wc = o as WebControl;
                            if (wc != null)
                            {
                                wc.CssClass = style;
                            }
                        }
                    }
                    return;
                case ListItemType.Item:
                    if (style.Length == 0)
                    {
                        style = "DataGridItem";
                    }
                    foreach (TableCell cell in e.Item.Controls)
                    {
                        cell.CssClass = style;
                        foreach (object o in cell.Controls)
                        {
                            WebControl wc = o as WebControl;
                            if (wc != null)
                            {
                                wc.CssClass = style;
                            }
                        }
                    }
                    return;
            }
        }
    }
}
