/*
 * Edits a TimeSpan as a number in a text box plus a unit chosen from a drop-down of seconds,
 * minutes, hours and days. CreateChildControls builds the box, a spacer and the list. OnInit fills
 * the list with localized unit names and applies DefaultNumber and DefaultSelection. The Value
 * getter multiplies the typed whole number by the selected unit. The setter picks the smallest
 * unit with a nonzero component and shows the total in that unit.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.ComponentModel;
using EvbeDex.Common;

namespace EvbeDex.Web.ValidatedControls
{
    [DefaultProperty("Text")]
    [ToolboxData("<{0}:VTimeFrame runat='server' />")]
    public class VTimeFrame : WebControl
    {
        public enum TimeFrameTypes
        {
            Seconds,
            Minutes,
            Hours,
            Days,
            SecondsThruMinutes,
            SecondsThruHours,
            SecondsThruDays,
            MinutesThruHours,
            MinutesThruDays,
            HoursThruDays
        }

        protected VTextBox tb;
        protected Literal spacer;
        protected VDropDownList ddl;

        public TimeSpan Value
        {
            get
            {
                int i = 0;
                // Text that is not a whole number leaves i at 0 and gives a zero span; a selection
                // that matches no case also yields zero.
                int.TryParse(tb.Text, out i);

                switch (ddl.SelectedValue)
                {
                    case "seconds":
                        return new TimeSpan(0, 0, i);
                    case "minutes":
                        return new TimeSpan(0, i, 0);
                    case "hours":
                        return new TimeSpan(i, 0, 0);
                    case "days":
                        return new TimeSpan(i, 0, 0, 0);
                }
                return new TimeSpan();
            }
            set
            {
                // The child controls must exist before they are written, because Value can be set
                // before Init.
                this.EnsureChildControls();
                // Checks the smallest component first so the shown total is a whole number. For
                // example, 90 seconds has Seconds 30 and is shown as 90 seconds, while one day and
                // two hours has Hours 2 and is shown as 26 hours.
                if (value.Seconds != 0)
                {
                    ddl.SelectedValue = "seconds";
                    tb.Text = value.TotalSeconds.ToString();
                }
                else if (value.Minutes != 0)
                {
                    ddl.SelectedValue = "minutes";
                    tb.Text = value.TotalMinutes.ToString();
                }
                else if (value.Hours != 0)
                {
                    ddl.SelectedValue = "hours";
                    tb.Text = value.TotalHours.ToString();
                }
                else if (value.Days != 0)
                {
                    ddl.SelectedValue = "days";
                    tb.Text = value.TotalDays.ToString();
                }
                else
                {
                    // default to this.
                    ddl.SelectedValue = DefaultSelection;
                    tb.Text = "0";
                }
            }
        }

        [Bindable(true)]
        [DefaultValue("")]
        [Category("Appearance")]
        public int DefaultNumber
        {
            get;
            set;
        }

        [Bindable(true)]
        [DefaultValue("minutes")]
        [Category("Appearance")]
        public string DefaultSelection
        {
            get;
            set;
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("")]
        public TimeFrameTypes TimeFrameType
        {
            get
            {
                // Defaults to SecondsThruMinutes when nothing is stored; the value is kept in view
                // state, so it survives postbacks.
                return (this.ViewState["Text"] != null) ? (TimeFrameTypes)this.ViewState["Text"] : TimeFrameTypes.SecondsThruMinutes;
            }

            set
            {
                this.ViewState["Text"] = value;
            }
        }

        protected override void CreateChildControls()
        {
            tb = new VTextBox();
            tb.Mode = VTextBox.Modes.Number;
            this.Controls.Add(tb);

            spacer = new Literal();
            spacer.Text = " ";
            spacer.Mode = LiteralMode.PassThrough;
            this.Controls.Add(spacer);

            ddl = new VDropDownList();
            this.Controls.Add(ddl);
            base.CreateChildControls();
        }

        protected override void OnInit(EventArgs e)
        {
            // Builds the children early so the list can be filled during Init.
            this.EnsureChildControls();
            ddl.Items.Clear();
            ddl.Items.Add(ResourceManager.GetGlobalResourceString("@Seconds"), "seconds");
            ddl.Items.Add(ResourceManager.GetGlobalResourceString("@Minutes"), "minutes");
            ddl.Items.Add(ResourceManager.GetGlobalResourceString("@Hours"), "hours");
            ddl.Items.Add(ResourceManager.GetGlobalResourceString("@Days"), "days");

            // A DefaultNumber of 0 leaves the text box untouched.
            if (DefaultNumber != 0)
            {
                tb.Text = DefaultNumber.ToString();
            }

            if (DefaultSelection.HasValue())
            {
                ddl.SelectedValue = DefaultSelection;
            }

            base.OnInit(e);
        }
    }
}
